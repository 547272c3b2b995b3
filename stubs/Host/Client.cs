// Stand-in for the host program's client types that the timeline plug-ins' wizard pages call
// (the host is not part of this repository): only the members called.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Client.Views
{
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string HelpTopic { get; set; }

        public TState State { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract WizardModel<TState> GetNextPage();

        public abstract Task<bool> CanMoveToNextPage();

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void SetPropertyField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>The timeline editor's state: the timeline being edited, if any, and the timelines saved.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }

        public List<Timeline> Timelines { get; } = new List<Timeline>();

        public void AddTimeline(Timeline timeline) => Timelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline)
        {
            Timelines.Remove(timeline);
            Timelines.Add(timeline);
        }
    }
}

namespace Finkit.ManicTime.Plugins
{
    public class Timeline
    {
        public string DisplayName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
    }

    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string id);
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string DisplayName { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        public string DisplayName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Group Group { get; set; }
    }
}

namespace Finkit.ManicTime.Common
{
    public static class WebTopics
    {
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>The host's translations; the stand-in has none loaded and gives each key back.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new Translation();

        public string this[string key] => key;
    }

    public static class TranslationKeys
    {
        public const string plugins_outlookcalendar_wizard = nameof(plugins_outlookcalendar_wizard);
        public const string wizard_default_displayname_outlookcalendar = nameof(wizard_default_displayname_outlookcalendar);
        public const string new_timeline_name_outlookcalendar = nameof(new_timeline_name_outlookcalendar);
    }
}

namespace Finkit.ManicTime.Client.Shared.Wpf
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute) => _execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute { get; set; }

        bool System.Windows.Input.ICommand.CanExecute(object parameter) => CanExecute;

        public void Execute(object parameter) => _execute();
    }
}

namespace Finkit.ManicTime.Shared
{
    /// <summary>A host service that the Exchange page is handed; the page calls none of its members.</summary>
    public interface IPE
    {
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception);
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    public static class DayStartShiftExtensions
    {
        public static TimeSpan GetDayStartShiftAsTimeSpan(this IGlobalAppSettingsSnapshot settings)
            => settings.Get<TimeSpan?>("DayStartShift") ?? TimeSpan.Zero;
    }
}

#if NETFRAMEWORK
namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base class of the wizard pages' views.</summary>
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}
#endif
