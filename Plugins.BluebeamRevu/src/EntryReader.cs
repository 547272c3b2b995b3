/*
 * Reads the document entries of a binary session log with BinaryReader: a header, an entry count,
 * then each entry after its own prefix. Strings are read length-prefixed, as BinaryReader expects.
 */
using System;
using System.IO;
using System.Linq;

static class EntryReader
{
    public static DocumentEntry[] ReadEntries(BinaryReader reader)
    {
        // These header values are read only to move past them.
        reader.ReadUInt32();
        reader.ReadInt64();
        uint entryCount = reader.ReadUInt32();
        return Enumerable.Range(1, (int)entryCount).Select(_ =>
        {
            reader.ReadInt64();
            reader.ReadByte();
            return ReadEntry(reader);
        }).ToArray();

    }

    private static DocumentEntry ReadEntry(BinaryReader reader)
    {
        string fileName = reader.ReadString();
        string filePath = reader.ReadString();
        // The Int64 is taken as DateTime ticks.
        DateTime modifiedTime = new DateTime(reader.ReadInt64());
        int revision = reader.ReadInt32();
        string author = reader.ReadString();
        string description = reader.ReadString().Trim();

        return new DocumentEntry(fileName, filePath, modifiedTime, revision, author, description);
    }
}
