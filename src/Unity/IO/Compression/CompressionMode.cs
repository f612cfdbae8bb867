/*
 * Enum choosing the direction of a stream: decompress or compress.
 */
namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress,
		Compress
	}
}
