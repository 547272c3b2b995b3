/*
 * Supplies int, long, float and double constants by index from four arrays that are read once from
 * an embedded resource. It also rebuilds typed arrays from byte buffers. A static constructor sets
 * up the resource-name delegate before creating the single instance. Load reads four sections in a
 * fixed order: ints, longs, floats, doubles. Each section starts with an XOR-masked count, and its
 * values are stored from the last index down to zero.
 */
using System;
using System.IO;
using System.Reflection;

internal class TableLoader
{
  public static int GetInt(int index)
  {
    // This throws if the index is out of range. If the section's count was zero or less, the array
    // is null and the call throws NullReferenceException.
    return TableLoader.DataTables.Instance.ints[index];
  }

  public static long GetLong(int index)
  {
    return TableLoader.DataTables.Instance.longs[index];
  }

  public static float GetFloat(int index)
  {
    return TableLoader.DataTables.Instance.floats[index];
  }

  public static double GetDouble(int index)
  {
    return TableLoader.DataTables.Instance.doubles[index];
  }

  /// <summary>
  /// The stream returned for the buffer is disposed in finally, even when parsing throws.
  /// </summary>
  public static Array ReadArray(byte[] data)
  {
    MemoryStream memoryStream = s.bg(new MemoryStream(data));
    try
    {
      return TableLoader.DataTables.ReadTypedArray((Stream) memoryStream);
    }
    finally
    {
      if (memoryStream != null)
        memoryStream.Dispose();
    }
  }

  public static string DecodeText()
  {
    char[] charArray = "*7;\u000F\u0013".ToCharArray();
    for (int index = charArray.Length; --index >= 0; )
      charArray[index] = (char) ((uint) charArray[index] ^ 127U);
    return new string(charArray);
  }

  private sealed class DataTables
  {
    private static readonly TableLoader.StringProvider resourceName;
    public static readonly TableLoader.DataTables Instance;
    internal int[] ints;
    internal long[] longs;
    internal float[] floats;
    internal double[] doubles;

    static DataTables()
    {
      // Assignment order matters here: the instance constructor calls resourceName, so it must be
      // set first.
      TableLoader.DataTables.resourceName = new TableLoader.StringProvider(TableLoader.DecodeText);
      TableLoader.DataTables.Instance = new TableLoader.DataTables();
    }

    private DataTables()
    {
      Stream stream = s.bg(Assembly.GetExecutingAssembly().GetManifestResourceStream(TableLoader.DataTables.resourceName()));
      this.Load(stream);
    }

    private void Load(Stream stream)
    {
      BinaryReader binaryReader = new BinaryReader(stream);
      // The stored count is XORed with a per-section constant. A result of zero or less leaves
      // that array null and goes on to the next section.
      int count = binaryReader.ReadInt32() ^ 984206945;
      if (count > 0)
      {
        this.ints = new int[count];
        while (--count >= 0)
          this.ints[count] = binaryReader.ReadInt32() ^ 529385493;
      }
      count = binaryReader.ReadInt32() ^ 1737167277;
      if (count > 0)
      {
        this.longs = new long[count];
        while (--count >= 0)
          this.longs[count] = binaryReader.ReadInt64() ^ 858379209L;
      }
      count = binaryReader.ReadInt32() ^ 1871731704;
      if (count > 0)
      {
        this.floats = new float[count];
        while (--count >= 0)
          this.floats[count] = binaryReader.ReadSingle();
      }
      count = binaryReader.ReadInt32() ^ 769364757;
      if (count > 0)
      {
        this.doubles = new double[count];
        while (--count >= 0)
          this.doubles[count] = binaryReader.ReadDouble();
      }
    }

    /// <summary>
    /// The layout is a type name, an XOR-masked length and a kind byte, followed by the data.
    /// Type.GetType with true throws if the name does not resolve, even for kinds 1 and 2, which do
    /// not use the type.
    /// </summary>
    internal static Array ReadTypedArray(Stream stream)
    {
      BinaryReader binaryReader = new BinaryReader(stream);
      string typeName = binaryReader.ReadString();
      int length = binaryReader.ReadInt32() ^ 915190164;
      byte kind = binaryReader.ReadByte();
      Type type = Type.GetType(typeName, true);
      if (kind == (byte) 1)
      {
        byte[] buffer = new byte[length];
        binaryReader.Read(buffer, 0, length);
        return (Array) buffer;
      }
      if (kind == (byte) 2)
        return (Array) binaryReader.ReadChars(length);
      // Kinds 3 to 13 fill an array of the named element type one value at a time.
      Array instance = Array.CreateInstance(type, length);
      TableLoader.DataTables.ReadValues(kind, instance, length, binaryReader);
      return instance;
    }

    private static void ReadValues(byte kind, Array array, int count, BinaryReader reader)
    {
      // With a count of zero the loop never runs, so an unknown kind goes unnoticed. Otherwise
      // SetValue throws unless the boxed value matches, or widens to, the array's element type.
      for (int index = 0; index < count; ++index)
      {
        object value;
        switch (kind)
        {
          case 3:
            value = (object) reader.ReadBoolean();
            break;
          case 4:
            value = (object) reader.ReadDouble();
            break;
          case 5:
            value = (object) reader.ReadInt16();
            break;
          case 6:
            value = (object) reader.ReadInt32();
            break;
          case 7:
            value = (object) reader.ReadInt64();
            break;
          case 8:
            value = (object) reader.ReadSByte();
            break;
          case 9:
            value = (object) reader.ReadSingle();
            break;
          case 10:
            value = (object) reader.ReadUInt16();
            break;
          case 11:
            value = (object) reader.ReadUInt32();
            break;
          case 12:
            value = (object) reader.ReadUInt64();
            break;
          case 13:
            value = (object) reader.ReadDecimal();
            break;
          default:
            // Any kind outside 3 to 13 reaching this point throws, on the first element.
            throw new InvalidOperationException();
        }
        array.SetValue(value, index);
      }
    }
  }

  private delegate string StringProvider();
}
