/*
 * Backs the single wizard page that adds or edits an Exchange calendar timeline. The connection
 * test refreshes the token silently and fetches today's calendar items, and its outcome sets
 * IsAuthSuccess, Error and ConnectionStatusVisible for the view. The test runs from the
 * constructor when a token is already held, and again whenever TestConnectionCommand runs. When
 * the wizard tries to finish, CanMoveToNextPage repairs an unusable interval and saves only after
 * a successful test; otherwise it shows the connection status and keeps the page open. Saving
 * either creates a timeline or updates State.EditedTimeline, copying title, interval, color and
 * the shared credential tokens onto it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Client.Shared.Wpf;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using ClientPlugins.Timelines.ExchangeCalendar.Properties;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _authentication;
        /// <summary>
        /// Shared credentials: a non-null Token makes the constructor test at once, and both tokens
        /// are copied onto the timeline when saving.
        /// </summary>
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;
        private DelegateCommand _testConnectionCommand;
        /// <summary>
        /// Interval in seconds, kept as text because the view edits it directly.
        /// </summary>
        private string _updateInterval;
        private string _title;
        private bool _connectionStatusVisible;
        /// <summary>
        /// Set only by TestConnection; CanMoveToNextPage refuses to save while it is false.
        /// </summary>
        private bool _isAuthSuccess;
        private Exception _error;

        public DelegateCommand TestConnectionCommand
        {
            get => _testConnectionCommand;
            set => _testConnectionCommand = value;
        }
        
        public string UpdateInterval
        {
            get => _updateInterval;
            set => SetPropertyField(ref _updateInterval, value);
        }

        public string Title
        {
            get => _title;
            set => SetPropertyField(ref _title, value);
        }

        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set => SetPropertyField(ref _connectionStatusVisible, value);
        }

        public bool IsAuthSuccess
        {
            get => _isAuthSuccess;
            set => SetPropertyField(ref _isAuthSuccess, value);
        }

        public Exception Error
        {
            get => _error;
            set => SetPropertyField(ref _error, value);
        }

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalenderService,
            IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _authentication = authentication;
            _office365CalenderService = office365CalenderService;
            _ipe = iIpe;
            _globalAppSettings = globalAppSettings;

            Name = Translation.Current[TranslationKey.ExchangeCalendar];
            Title = Translation.Current[TranslationKey.ExchangeCalendar];
            // Default refresh interval of 86400 seconds, which is one day.
            UpdateInterval = "86400";
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;

            TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };

            // With no stored token there is nothing to test, so the page stays unauthenticated
            // until the user runs the command.
            if (_credentials.Token == null) return;
            // The constructor does not wait for this call: the test finishes later and updates the
            // bound properties when it does.
            TestConnection();
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Runs only when editing; the edited timeline is cast to ExchangeCalendarTimeline, and
            // the cast throws for any other type.
            if (State.EditedTimeline != null)
            {
                Title = !string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? State.EditedTimeline.DisplayName
                    : Translation.Current[TranslationKey.ExchangeCalendar];
                // Shown as whole seconds, e.g. a one-day interval appears as 86400.
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                // Copies the edited timeline's stored tokens into the shared credentials.
                if (((ExchangeCalendarTimeline)State.EditedTimeline).AccessToken != null)
                {
                    _credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline) State.EditedTimeline);
                }
            }
        }

        private async void TestConnection()
        {
            // Clears the previous result first, so a stale error is not shown while the new test
            // runs.
            Error = null;
            ConnectionStatusVisible = false;

            try
            {
                await _authentication.RefreshTokenSilentlyAsync().ConfigureAwait(false);
                // Fetches the range from today's midnight to today's midnight only to prove that
                // the token works; the returned items are discarded.
                await _office365CalenderService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);
                IsAuthSuccess = true;
            }
            catch (Exception e)
            {
                // A failure in either the token refresh or the fetch is shown to the user, logged,
                // and blocks saving.
                Error = e;
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;
                ApplicationLog.WriteError(e);
            }
        }

        private int GetColor()
        {
            // An edited timeline keeps its color; a new one gets the RGB color 100, 50, 190.
            return State.EditedTimeline != null
                ? ((ExchangeCalendarTimeline) State.EditedTimeline).Color
                : ColorHelper.RgbValuesToColor(100, 50, 190);
        }

        private void SaveTimeline()
        {
            // The factory receives the type id for both arguments, and the result is cast to
            // ExchangeCalendarTimeline.
            var timeline = State.EditedTimeline == null
                ? (ExchangeCalendarTimeline) _timelineFactory.Create(ExchangeCalendarTimelineType.Id, ExchangeCalendarTimelineType.Id)
                : (ExchangeCalendarTimeline) State.EditedTimeline;
            if (State.EditedTimeline == null)
            {
                timeline.SourceTypeName = ExchangeCalendarTimelineType.Id;
            }

            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[TranslationKey.ExchangeCalendar] : Title;
            // int.Parse relies on CanMoveToNextPage having already replaced non-integer text; e.g.
            // "abc" becomes 86400, so the timeline refreshes once a day.
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            timeline.Color = GetColor();
            // Tokens come from the shared credentials as they are at save time, not from the
            // edited timeline.
            timeline.AccessToken = _credentials.Token;
            timeline.RefreshToken = _credentials.RefreshToken;

            // A new timeline is added to the wizard state, while an edited one is updated.
            if (State.EditedTimeline == null)
            {
                State.AddTimeline(timeline);
            }
            else
            {
                State.UpdateTimeline(timeline);
            }
        }

        /// <summary>
        /// There is no following page; IsLastPage makes this page the finishing step.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;

        public override Task<bool> CanMoveToNextPage()
        {
            // The check runs on the UI dispatcher because it reads and writes bound properties and
            // saves through the wizard state; Task.Run keeps the caller from blocking on that
            // call.
            return Task.Run(() =>
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // An empty or non-integer interval is reset to one day instead of blocking the
                    // finish.
                    if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                    {
                        UpdateInterval = "86400";
                    }

                    // Saving happens inside this check, so a result of true means the timeline has
                    // already been added or updated.
                    if (IsAuthSuccess)
                    {
                        SaveTimeline();
                        return true;
                    }

                    // Without a successful test, the page stays open and the connection status is
                    // shown.
                    ConnectionStatusVisible = true;
                    return false;
                }));
        }
    }
}
