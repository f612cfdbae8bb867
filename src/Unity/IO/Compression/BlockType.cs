/*
 * Internal enum of block kinds: uncompressed, static or dynamic.
 */
namespace Unity.IO.Compression
{
	internal enum BlockType
	{
		Uncompressed,
		Static,
		Dynamic
	}
}
