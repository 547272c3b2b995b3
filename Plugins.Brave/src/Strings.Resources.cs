/*
 * Serves strings by integer id from an embedded resource that is loaded once into a dictionary.
 * The resource name comes from Decode(0), and the stream, after StreamFactory.bn, is read as
 * consecutive length-prefixed strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class Strings
{
    public static string GetString(int n)
        => StringTable.Instance.Get(n);

    public static string Decode(int o)
    {
        var chars = "íÍäÌØ".ToCharArray();
        for (var i = chars.Length - 1; i >= 0; i--)
            chars[i] = (char)(chars[i] ^ 139 ^ o);
        return new string(chars);
    }

    private sealed class StringTable
    {
        /// <summary>
        /// Declared before Instance so it is already set when the constructor runs; swapping the
        /// two would leave it null.
        /// </summary>
        private static readonly KeyProvider decoder = new KeyProvider(Decode);

        public static readonly StringTable Instance = new StringTable();

        private readonly Dictionary<int, string> strings;

        private StringTable()
        {
            Stream stream = StreamFactory.bn(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
            strings = new Dictionary<int, string>();
            var reader = new BinaryReader(stream);
            long streamLength = stream.Length;

            while (stream.Position < streamLength)
                strings.Add(((int)stream.Position + 82) ^ 39056, reader.ReadString());
        }

        public string Get(int id) => strings[id];
    }

    private delegate string KeyProvider(int r);
}
