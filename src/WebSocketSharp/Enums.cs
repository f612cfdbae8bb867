/*
 * Byte-sized enums for WebSocket frame fields, plus a ushort connection state. The Opcode values
 * match the protocol's frame opcodes, and 3 to 7 are left unassigned.
 */
namespace WebSocketSharp
{
	public enum ByteOrder : byte
	{
		Little,
		Big
	}

	public enum CompressionMethod : byte
	{
		None,
		Deflate
	}

	internal enum Fin : byte
	{
		More,
		Final
	}

	internal enum Mask : byte
	{
		Unmask,
		Mask
	}

	public enum Opcode : byte
	{
		Cont = 0,
		Text = 1,
		Binary = 2,
		Close = 8,
		Ping = 9,
		Pong = 10
	}

	internal enum Rsv : byte
	{
		Off,
		On
	}

	public enum WebSocketState : ushort
	{
		Connecting,
		Open,
		Closing,
		Closed
	}
}
