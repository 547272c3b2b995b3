using System.IO;

internal static class s
{
	/// <summary>The obfuscator's stream helper: it passes the stream through and decodes nothing.</summary>
	public static Stream bn(Stream stream) => stream;
}
