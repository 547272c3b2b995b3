/*
 * Lets the user pick Outlook calendar folders, a title, an update interval in seconds and a
 * categories option, then creates a calendar timeline or updates an existing one. When the view
 * loads, OnViewLoaded lists the folders from OutlookCalendarImporter and checks those stored on
 * the edited timeline, if there is one. CanMoveToNextPage normalizes the interval on the UI
 * dispatcher and then calls SaveTimeline. SaveTimeline copies the form into the timeline, fetches
 * today's events, and only then hands the timeline to the wizard state. A failed save records
 * Error and shows the connection status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;
        /// <summary>
        /// Held as text because it is bound to an input box. It is only checked and corrected in
        /// CanMoveToNextPage.
        /// </summary>
        private string _updateInterval;
        private string _title;
        private List<OutlookCalendarModelItem> _outlookCalendars;
        /// <summary>
        /// 86400 seconds is one day. The string form fills the input box and the int form is the
        /// parse fallback.
        /// </summary>
        private const string DefaultUpdateInterval = "86400";
        private const int DefaultUpdateIntervalInt = 86400;

        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                if (_updateInterval == value) return;
                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => _outlookCalendars;
            set
            {
                // Compares references, so assigning the same list with changed items raises no
                // notification.
                if (ReferenceEquals(_outlookCalendars, value)) return;
                _outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        private bool _connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value) return;
                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        private Exception _error;
        public Exception Error
        {
            get => _error;
            set
            {
                if (_error == value) return;
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// A null list gives a null comparison, which counts as false.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars?.Count > 1;

        private bool _useCategories;

        public bool UseCategories
        {
            get => _useCategories;
            set
            {
                if (_useCategories == value) return;
                _useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        /// <summary>
        /// Name and Title start from the same translated text. The interval starts at one day and
        /// categories start switched on.
        /// </summary>
        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
            
            Name = Translation.Current[TranslationKeys.plugins_outlookcalendar_wizard];
            Title = Translation.Current[TranslationKeys.plugins_outlookcalendar_wizard];
            UpdateInterval = DefaultUpdateInterval;
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // The list is rebuilt on every load, so checks made before a reload are discarded.
            OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders().Select(folder => new OutlookCalendarModelItem {OutlookCalendarFolder = folder}).ToList();

            // With a single folder there is nothing to choose, so it is pre-checked and saving
            // cannot fail for lack of a selection.
            if (OutlookCalendars.Count == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                // Checks each listed folder whose Id matches a calendar stored on the timeline.
                // Stored calendars whose folder is no longer listed are not shown.
                OutlookCalendars.Where(c => ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any(x => x.OutlookCalendarId == c.OutlookCalendarFolder.Id)).Each(c => c.IsChecked = true);
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current[TranslationKeys.wizard_default_displayname_outlookcalendar] : State.EditedTimeline.DisplayName;
                // Converts the stored TimeSpan back to seconds text, so a one-hour interval shows
                // as "3600".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            // Raised explicitly because changing IsChecked on items of the same list instance does
            // not trigger the setter.
            OnPropertyChanged(nameof(OutlookCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run is used only to return a Task. Dispatcher.Invoke runs the body on the UI
            // thread because it writes bound properties.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // Empty or non-integer text falls back to the default, so "abc" becomes "86400"
                // while "3600" is kept. This lets SaveTimeline parse without failing.
                if (string.IsNullOrEmpty(UpdateInterval) == false)
                {
                    if (int.TryParse(UpdateInterval, out _) == false)
                    {
                        UpdateInterval = DefaultUpdateInterval;
                    }
                }
                else
                {
                    UpdateInterval = DefaultUpdateInterval;
                }
                // False covers both an empty selection and an exception, and both show the
                // connection status.
                if (SaveTimeline()) {
                    return true;
                }
                ConnectionStatusVisible = true;
                return false;
            }));
        }

        /// <summary>
        /// Keeps the color already saved for this calendar id and gives new calendars RGB 255, 0,
        /// 128. If the id is duplicated on the timeline, SingleOrDefault throws, which
        /// SaveTimeline's catch turns into a failed save.
        /// </summary>
        private int GetColor(string outlookCalendarId)
        {
            if (State.EditedTimeline != null)
            {
                var calendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(x => x.OutlookCalendarId == outlookCalendarId);
                
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }
            return ColorHelper.RgbValuesToColor(255, 0, 128);
        }

        private OutlookCalendar ToOutlookCalendar(OutlookCalendarModelItem item)
        {
            return new OutlookCalendar
            {
                Name = item.OutlookCalendarFolder.Name,
                OutlookCalendarId = item.OutlookCalendarFolder.Id,
                Color = GetColor(item.OutlookCalendarFolder.Id)
            };
        }
        
        private bool SaveTimeline()
        {
            try
            {
                // With nothing checked, the method returns false without setting Error.
                var calendars = OutlookCalendars.Where(calendar => calendar.IsChecked).Select(ToOutlookCalendar).ToList();
                if (calendars.Count == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (State.EditedTimeline == null)
                {
                    // The type id is passed for both factory arguments, and the timeline's source
                    // type is set to the same id.
                    timeline = (OutlookCalendarTimeline) _timelineFactory.Create(OutlookCalendarTimelineType.Id, OutlookCalendarTimelineType.Id);
                    timeline.SourceTypeName = OutlookCalendarTimelineType.Id;
                }
                else
                {
                    // An edited timeline is changed in place, so the assignments below are applied
                    // to the existing instance.
                    timeline = (OutlookCalendarTimeline) State.EditedTimeline;
                }

                timeline.DisplayName = string.IsNullOrEmpty(Title)
                    ? Translation.Current[TranslationKeys.new_timeline_name_outlookcalendar]
                    : Title;
                // The interval text has already been normalized, so "3600" becomes a one-hour
                // TimeSpan.
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? DefaultUpdateIntervalInt : int.Parse(UpdateInterval));
                timeline.OutlookCalendars = calendars;
                timeline.UseCategories = UseCategories;
                timeline.SourceAddress = "";

                // Reads events from today's midnight to tomorrow's midnight, shifted by the
                // configured day start. The group and activity factories are bound to this
                // timeline. The return value is not kept, and if the call throws, the catch
                // records Error and the state is neither added to nor updated.
                OutlookCalendarImporter.GetEvents(
                    calendars, 
                    UseCategories, 
                    () => _timelineEntityFactory.Create<Group>(timeline), 
                    () => _timelineEntityFactory.Create<Activity>(timeline), 
                    Clock.Now().Date, 
                    Clock.Now().AddDays(1).Date, 
                    _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan());

                // Whether the wizard opened an existing timeline decides between adding and
                // updating.
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(timeline);
                }
                else
                {
                    State.UpdateTimeline(timeline);
                }
                return true;
            }
            catch (Exception exception)
            {
                Error = exception;
                return false;
            }
        }

        /// <summary>
        /// This is the only page, so returning true from CanMoveToNextPage is what finishes the
        /// wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;
    }
}
