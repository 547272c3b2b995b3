using System.IO;

internal static class s
{
  /// <summary>The obfuscator's stream helper: it passes the stream through and decodes nothing.</summary>
  public static T bg<T>(T stream) where T : Stream
  {
    return stream;
  }
}
