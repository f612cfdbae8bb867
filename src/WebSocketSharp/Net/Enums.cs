/*
 * Flags enum of HTTP authentication schemes, plus internal parser states for chunked input,
 * request sections and CR/LF line ends.
 */
using System;

namespace WebSocketSharp.Net
{
	/// <summary>
	/// Each member is a separate bit, so Digest | Basic gives 9.
	/// </summary>
	[Flags]
	public enum AuthenticationSchemes
	{
		None = 0,
		Digest = 1,
		Basic = 8,
		Anonymous = 32768
	}

	internal enum InputChunkState
	{
		None,
		Body,
		BodyFinished,
		Trailer
	}

	internal enum InputState
	{
		RequestLine,
		Headers
	}

	internal enum LineState
	{
		None,
		CR,
		LF
	}
}
