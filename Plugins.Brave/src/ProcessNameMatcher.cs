using System;
using System.IO;

internal static class ProcessNameMatcher
{
    public static bool IsBrave(string processExeName)
        => string.Equals(processExeName, "brave.exe", StringComparison.OrdinalIgnoreCase);
}

internal static class StreamFactory
{
    /// <summary>The obfuscator's stream helper: it passes the stream through and decodes nothing.</summary>
    public static Stream bn(Stream stream) => stream;
}
