/*
 * Serves strings by integer key from a table read once from an embedded resource stream. GetString
 * forwards to a singleton built in a static constructor, which reads every string up front. Each
 * key comes from the byte offset where that string starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringDecoder
{
  public static string GetString(int id)
  {
    return StringDecoder.ResourceStringTable.Instance.Lookup(id);
  }

  public static string DecodeString(int x)
  {
    char[] charArray = "úÃÊûë".ToCharArray();
    // Every character is XORed with both 141 and x.
    for (int index = charArray.Length; --index >= 0; )
      charArray[index] = (char) ((uint) charArray[index] ^ 141U ^ (uint) x);
    return new string(charArray);
  }

  private sealed class ResourceStringTable
  {
    private static readonly StringDecoder.StringLookup nameDecoder;
    public static readonly StringDecoder.ResourceStringTable Instance;
    private Dictionary<int, string> strings;

    static ResourceStringTable()
    {
      // nameDecoder must be assigned before Instance, because the instance constructor calls it.
      StringDecoder.ResourceStringTable.nameDecoder = new StringDecoder.StringLookup(StringDecoder.DecodeString);
      StringDecoder.ResourceStringTable.Instance = new StringDecoder.ResourceStringTable();
    }

    private ResourceStringTable()
    {
      Stream stream = s.bg(Assembly.GetExecutingAssembly().GetManifestResourceStream(StringDecoder.ResourceStringTable.nameDecoder(0)));
      BinaryReader binaryReader = new BinaryReader(stream);
      this.strings = new Dictionary<int, string>();
      long length = stream.Length;
      while (stream.Position < length)
        this.strings.Add((int) stream.Position + 14 ^ 38710, binaryReader.ReadString());
    }

    public string Lookup(int key)
    {
      // An unknown key throws KeyNotFoundException.
      return this.strings[key];
    }
  }

  private delegate string StringLookup(int aa);
}
