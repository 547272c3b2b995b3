/*
 * Holds one document's file name, path, modification time, revision number, author and description
 * as values fixed at construction and exposed through read-only properties.
 */
using System;

class DocumentEntry
{
    private readonly string _fileName;
    private readonly string _filePath;
    private readonly DateTime _modifiedTime;
    private readonly int _revision;
    private readonly string _author;
    private readonly string _description;

    public string FileName => _fileName;

    public string FilePath => _filePath;

    public DateTime ModifiedTime => _modifiedTime;

    public int Revision => _revision;

    public string Author => _author;

    public string Description => _description;

    /// <summary>
    /// Stores each argument as given, with no checks, so null strings or any revision number,
    /// including negative ones, are kept and returned unchanged.
    /// </summary>
    public DocumentEntry(string fileName, string filePath, DateTime modifiedTime, int revision, string author, string description)
    {
        _fileName = fileName;
        _filePath = filePath;
        _modifiedTime = modifiedTime;
        _revision = revision;
        _author = author;
        _description = description;
    }
}
