// Stand-in for the jump-list reading library, which no registry here serves: it opens an
// automatic destinations file as a compound file and reads its DestList stream in the layout
// Windows writes (version 1 before Windows 10, 3 and later since).
using System;
using System.IO;
using System.Text;
using OpenMcdf;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            SourceFile = sourceFile;
            using var root = RootStorage.OpenRead(sourceFile);
            using var reader = new BinaryReader(root.OpenStream("DestList"));
            var version = reader.ReadInt32();
            DestListEntries = new DestListEntry[reader.ReadInt32()];
            reader.ReadBytes(24);
            for (var i = 0; i < DestListEntries.Length; i++)
            {
                // Checksum, volume and object ids, NetBIOS name, entry number, counters.
                reader.ReadBytes(100);
                var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64()).ToUniversalTime();
                reader.ReadBytes(version >= 3 ? 20 : 4);
                var path = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                if (version >= 3)
                    reader.ReadInt32();
                DestListEntries[i] = new DestListEntry(path, lastModified);
            }
        }

        public string SourceFile { get; }

        public DestListEntry[] DestListEntries { get; }
    }

    public class DestListEntry
    {
        public DestListEntry(string path, DateTimeOffset lastModified)
        {
            Path = path;
            LastModified = lastModified;
        }

        public string Path { get; }

        public DateTimeOffset LastModified { get; }
    }
}
