/*
 * Tests the Outlook calendar plugin against an in-memory Outlook session. The wizard page lists
 * every calendar folder, including one nested under the default calendar, and checks the ones
 * named by an edited timeline. The importer turns appointments in a shifted day window into
 * activities, grouped by calendar or by category. Each test starts from a session holding only the
 * default calendar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.Office.Interop.Outlook;
using Xunit;

public class OutlookCalendarTests
{
    private readonly NameSpace _session;

    public OutlookCalendarTests()
    {
        // The session is static across Application instances, so quitting first drops folders and
        // appointments left by an earlier test before a fresh one is opened.
        new Application().Quit();
        _session = new Application().GetNamespace("MAPI");
    }

    /// <summary>
    /// Each appointment lasts one hour. Save is what adds it to the folder, because unsaved items
    /// are not enumerated.
    /// </summary>
    private static void Add(MAPIFolder calendar, string subject, DateTime start, string categories = null)
    {
        var appointment = (AppointmentItem)calendar.Items.Add(OlItemType.olAppointmentItem);
        appointment.Subject = subject;
        appointment.Start = start;
        appointment.End = start.AddHours(1);
        appointment.Categories = categories;
        appointment.Save();
    }

    private static AddOutlookCalendarSourceTimelineViewModel LoadPage(OutlookCalendarTimeline edited)
    {
        // Only the settings argument is given. The page's other dependencies are null, which these
        // tests show is enough for loading.
        var page = new AddOutlookCalendarSourceTimelineViewModel(null, null, new GlobalAppSettings(Path.GetTempPath()))
        {
            State = new TimelineEditorWizardState { EditedTimeline = edited },
        };
        page.OnViewLoaded(false);
        return page;
    }

    [Fact]
    public void PageListsTheCalendarsAndTakesTheEditedTimeline()
    {
        // With the default calendar as the only one and no edited timeline, that single calendar
        // comes up checked.
        Assert.True(LoadPage(null).OutlookCalendars.Single().IsChecked);

        var team = _session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Folders.Add("Team", OlDefaultFolders.olFolderCalendar);
        // Once a second calendar exists, a fresh page checks none of them.
        Assert.False(LoadPage(null).OutlookCalendars.Any(c => c.IsChecked));

        var page = LoadPage(new OutlookCalendarTimeline
        {
            DisplayName = "Team work",
            UpdateInterval = TimeSpan.FromMinutes(10),
            UseCategories = false,
            OutlookCalendars = { new OutlookCalendar { OutlookCalendarId = team.EntryID } },
        });
        // The nested Team folder is listed after the default calendar. Only Team is checked,
        // because the edited timeline names its EntryID.
        Assert.Equal(new[] { ("Calendar", false), ("Team", true) }, page.OutlookCalendars.Select(c => (c.OutlookCalendarFolder.Name, c.IsChecked)));
        // Ten minutes is shown as "600" seconds.
        Assert.Equal(("Team work", "600", false), (page.Title, page.UpdateInterval, page.UseCategories));
    }

    [Fact]
    public void ImporterGroupsTheAppointmentsInTheShiftedRangeByCalendarOrCategory()
    {
        // The date has no kind, so it is local time, like the appointment times built from it.
        var day = new DateTime(2026, 3, 2);
        var mine = _session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
        var team = mine.Folders.Add("Team", OlDefaultFolders.olFolderCalendar);
        Add(mine, "too early", day.AddHours(5));
        Add(mine, "review", day.AddHours(9), "Work, Urgent");
        Add(mine, "lunch", day.AddHours(12));
        // With the 6-hour shift, the window runs from 06:00 on the day to 06:00 the next day. The
        // 05:00 appointment ends exactly at the window's start and the 06:00 next-day one starts
        // exactly at its end, so both are left out, while 02:00 ("after midnight") is kept.
        Add(mine, "after midnight", day.AddHours(26));
        Add(mine, "next day", day.AddHours(30));
        Add(team, "standup", day.AddHours(10), "Work");
        // The color is the folder's index in the listing, so Calendar is 0 and Team is 1.
        var calendars = OutlookCalendarImporter.GetAllCalendarFolders()
            .Select((f, i) => new OutlookCalendar { Name = f.Name, OutlookCalendarId = f.Id, Color = i }).ToList();

        List<Activity> Import(bool useCategories) => OutlookCalendarImporter.GetEvents(calendars, useCategories, () => new Group(), () => new Activity(), day, day.AddDays(1), TimeSpan.FromHours(6));

        // With categories, the group is the first category ("Work" from "Work, Urgent"), and items
        // without one fall back to their calendar's name. The team standup still gets color 0
        // under Work.
        Assert.Equal(new[] { "review Work 0", "lunch Calendar 0", "after midnight Calendar 0", "standup Work 0" },
            Import(true).Select(a => $"{a.DisplayName} {a.Group.DisplayName} {a.Group.Color}"));
        // Without categories, each group is the calendar's name with that calendar's color.
        Assert.Equal(new[] { "review Calendar 0", "lunch Calendar 0", "after midnight Calendar 0", "standup Team 1" },
            Import(false).Select(a => $"{a.DisplayName} {a.Group.DisplayName} {a.Group.Color}"));
        // The shift only moves the window; the imported start stays at the appointment's own
        // 09:00.
        Assert.Equal(day.AddHours(9), Import(false)[0].StartTime);
    }
}
