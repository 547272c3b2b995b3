/*
 * Wraps a found Outlook calendar folder for the wizard's list, raising PropertyChanged for
 * IsChecked so that a bound check box stays in step.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>A calendar folder as the page lists it, with its check box.</summary>
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public OutlookCalendarFolder OutlookCalendarFolder { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // An equal value returns early, so no event is raised.
                if (_isChecked == value) return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
