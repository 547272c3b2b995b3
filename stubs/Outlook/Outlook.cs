// Stand-in for Outlook's object model (Outlook is a host program and not rebuilt): one in-memory
// session of folders and items, filled through the same members the importer reads. Quit ends the
// session; the next Application starts an empty one with its default calendar.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Any folder type gives the default calendar in this stub, unlike Outlook, which returns the
    /// default folder of the type asked for.
    /// </summary>
    public enum OlDefaultFolders { olFolderCalendar = 9 }

    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1 }

    public class Application
    {
        private static NameSpace _session;

        public NameSpace GetNamespace(string type) => _session ?? (_session = new NameSpace());

        public void Quit() => _session = null;
    }

    public class NameSpace
    {
        private readonly MAPIFolder _calendar;

        internal NameSpace()
        {
            var store = Folders.Add("Outlook", OlItemType.olMailItem);
            _calendar = store.Folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
        }

        public Folders Folders { get; } = new Folders();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType) => _calendar;

        /// <summary>
        /// An unknown id throws ArgumentException in this stub, where Outlook raises a
        /// COMException.
        /// </summary>
        public MAPIFolder GetFolderFromID(string entryId) => Find(Folders, entryId) ?? throw new ArgumentException("No folder has the id " + entryId);

        private static MAPIFolder Find(Folders folders, string entryId)
        {
            foreach (MAPIFolder folder in folders)
                if ((folder.EntryID == entryId ? folder : Find(folder.Folders, entryId)) is MAPIFolder found)
                    return found;
            return null;
        }
    }

    public class MAPIFolder
    {
        private static int _lastId;

        internal MAPIFolder(string name, OlItemType defaultItemType)
        {
            Name = name;
            DefaultItemType = defaultItemType;
            EntryID = (++_lastId).ToString("X8");
        }

        public string Name { get; set; }
        public string EntryID { get; }
        public OlItemType DefaultItemType { get; }
        public Folders Folders { get; } = new Folders();
        public Items Items { get; } = new Items();
    }

    public class Folders : IEnumerable
    {
        private readonly List<MAPIFolder> _folders = new List<MAPIFolder>();

        public MAPIFolder Add(string name, object type)
        {
            // Only the calendar folder type makes an appointment folder in this stub, while
            // Outlook gives the new folder the default item type of whatever folder type is
            // passed.
            var folder = new MAPIFolder(name, type is OlDefaultFolders.olFolderCalendar ? OlItemType.olAppointmentItem : OlItemType.olMailItem);
            _folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator() => _folders.GetEnumerator();
    }

    public class Items : IEnumerable
    {
        private readonly List<object> _saved = new List<object>();

        /// <summary>A new item of this folder, which joins the folder when it is saved.</summary>
        public object Add(object type) => new AppointmentItem(this);

        internal void Save(object item)
        {
            if (!_saved.Contains(item))
                _saved.Add(item);
        }

        public IEnumerator GetEnumerator() => _saved.GetEnumerator();
    }

    public class AppointmentItem
    {
        private readonly Items _folderItems;

        internal AppointmentItem(Items folderItems) => _folderItems = folderItems;

        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        /// <summary>The item's categories, comma-separated.</summary>
        public string Categories { get; set; }

        public void Save() => _folderItems.Save(this);
    }
}
