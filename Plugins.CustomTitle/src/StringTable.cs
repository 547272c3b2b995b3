/*
 * Supplies strings by numeric id from a table loaded once from an embedded assembly resource; an
 * id not in the table throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
	public static string GetString(int id)
	{
		return StringResources.Instance.GetEntry(id);
	}

	public static string XorDecode(int key)
	{
		var chars = "\u0017\u000B0\u001B".ToCharArray();

		for (var i = chars.Length - 1; i >= 0; i--)
			chars[i] = (char)(chars[i] ^ 99 ^ key);

		return new string(chars);
	}

	private sealed class StringResources
	{
		public static readonly StringResources Instance = new StringResources();

		private readonly Dictionary<int, string> _entries = new Dictionary<int, string>();

		private StringResources()
		{
			var stream = s.bn(Assembly
				.GetExecutingAssembly()
				.GetManifestResourceStream(XorDecode(0)));

			var reader = new BinaryReader(stream);
			var length = stream.Length;

			while (stream.Position < length)
			{
				// Each key comes from the stream position before the read; for example, the first
				// string, at position 0, gets (0 + 83) ^ 4923 = 4968.
				_entries.Add(((int)stream.Position + 83) ^ 4923, reader.ReadString());
			}
		}

		public string GetEntry(int id)
		{
			return _entries[id];
		}
	}
}
