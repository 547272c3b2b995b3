using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Oblatix.ManicTime.Client;
using Oblatix.ManicTime.Client.Main.Views;
using Oblatix.ManicTime.Client.Shared.Utilities.Extensions;
using Oblatix.ManicTime.Client.Shared.Wpf.Controls.SystemErrorControls;
using Oblatix.ManicTime.Client.Shared.Wpf.Localizing;
using ClientPlugins.Timelines.ExchangeCalendar.Properties;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }

}
