/*
 * Reads calendars and appointments from the local Outlook through its COM interop MAPI namespace
 * and turns them into timeline activities. GetAllCalendarFolders walks every store's folder tree
 * for folders whose default item is an appointment, which gives the ids that become
 * OutlookCalendar entries. GetEvents opens each chosen folder by that id and keeps the
 * appointments inside the time window. Its groups are shared across all calendars, one per
 * calendar or category, and the caller supplies the factories for groups and activities.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Microsoft.Office.Interop.Outlook;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarTimelineType
    {
        public const string Id = "ClientPlugins.Timelines.OutlookCalendar";
    }

    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars { get; set; } = new List<OutlookCalendar>();
        public bool UseCategories { get; set; }
    }

    /// <summary>A calendar chosen for the timeline, with the colour of its group.</summary>
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public string OutlookCalendarId { get; set; }
        public int Color { get; set; }
    }

    /// <summary>A calendar folder of the Outlook session.</summary>
    public class OutlookCalendarFolder
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public static class OutlookCalendarImporter
    {
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            var calendars = new List<OutlookCalendarFolder>();
            // Each call starts from a new Application object.
            AddCalendarFolders(new Application().GetNamespace("MAPI").Folders, calendars);
            return calendars;
        }

        /// <summary>
        /// Depth-first: a folder is added before its subfolders, and subfolders are searched
        /// whether or not the parent is a calendar.
        /// </summary>
        private static void AddCalendarFolders(Folders folders, List<OutlookCalendarFolder> calendars)
        {
            foreach (MAPIFolder folder in folders)
            {
                if (folder.DefaultItemType == OlItemType.olAppointmentItem)
                    calendars.Add(new OutlookCalendarFolder { Id = folder.EntryID, Name = folder.Name });
                AddCalendarFolders(folder.Folders, calendars);
            }
        }

        /// <summary>
        /// One activity for each appointment of the calendars that starts between from and to, both
        /// shifted by the day start shift, in a group per calendar or, with useCategories, per the
        /// appointment's first category where it has one.
        /// </summary>
        public static List<Activity> GetEvents(IEnumerable<OutlookCalendar> calendars, bool useCategories, Func<Group> newGroup, Func<Activity> newActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var session = new Application().GetNamespace("MAPI");
            var groups = new Dictionary<string, Group>();
            var activities = new List<Activity>();
            foreach (var calendar in calendars)
            {
                // The folder's items are iterated without a date restriction, so every item is
                // checked against the window below.
                foreach (var item in session.GetFolderFromID(calendar.OutlookCalendarId).Items)
                {
                    // Items that are not appointments are skipped. Only the start time is tested,
                    // inclusive at the lower bound and exclusive at the upper. With from at 00:00,
                    // to at 00:00 the next day and a 4-hour shift, an appointment starting at
                    // 03:59 is skipped and one starting at 04:00 is kept.
                    if (!(item is AppointmentItem appointment) || appointment.Start < from + dayStartShift || appointment.Start >= to + dayStartShift)
                        continue;

                    // Categories is a comma-separated list, so "Work, Travel" gives "Work". A null
                    // Categories, or useCategories off, gives null and falls back to the calendar
                    // group.
                    var category = useCategories ? appointment.Categories?.Split(',')[0].Trim() : null;
                    // The prefixes keep a category whose name equals a calendar id apart from that
                    // calendar; the same category in two calendars shares one group.
                    var key = string.IsNullOrEmpty(category) ? "calendar " + calendar.OutlookCalendarId : "category " + category;
                    if (!groups.TryGetValue(key, out var group))
                    {
                        group = newGroup();
                        group.DisplayName = string.IsNullOrEmpty(category) ? calendar.Name : category;
                        // A category group takes the colour of the calendar whose appointment
                        // created it first.
                        group.Color = calendar.Color;
                        groups.Add(key, group);
                    }

                    var activity = newActivity();
                    activity.DisplayName = appointment.Subject;
                    activity.StartTime = appointment.Start;
                    // Start and end are copied without the day start shift.
                    activity.EndTime = appointment.End;
                    activity.Group = group;
                    activities.Add(activity);
                }
            }

            return activities;
        }
    }
}
