/*
 * A bindable list item carrying a check state, an identifier, summary text, a background brush and
 * a description. Each setter stores the new value and raises PropertyChanged with a name taken
 * from the string table, but only when the value actually differs, so a bound view refreshes once
 * per real change.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
  public class GoogleCalendarListItem : INotifyPropertyChanged
  {
    private bool isChecked;
    private string id;
    private string summary;
    private SolidColorBrush backgroundColor;
    private string description;

    public bool IsChecked
    {
      get
      {
        return this.isChecked;
      }
      set
      {
        // Returning early on an equal value keeps repeated assignments from firing change
        // notifications; for strings, == compares content.
        if (this.isChecked == value)
          return;
        this.isChecked = value;
        this.OnPropertyChanged(StringDecoder.GetString(38103));
      }
    }

    public string Id
    {
      get
      {
        return this.id;
      }
      set
      {
        if (this.id == value)
          return;
        this.id = value;
        this.OnPropertyChanged(StringDecoder.GetString(38109));
      }
    }

    public string Summary
    {
      get
      {
        return this.summary;
      }
      set
      {
        if (this.summary == value)
          return;
        this.summary = value;
        this.OnPropertyChanged(StringDecoder.GetString(38104));
      }
    }

    public SolidColorBrush BackgroundColor
    {
      get
      {
        return this.backgroundColor;
      }
      set
      {
        // SolidColorBrush does not overload ==, so this is a reference check: a new brush of the
        // same colour still counts as a change.
        if (this.backgroundColor == value)
          return;
        this.backgroundColor = value;
        this.OnPropertyChanged(StringDecoder.GetString(38080));
      }
    }

    public string Description
    {
      get
      {
        return this.description;
      }
      set
      {
        if (this.description == value)
          return;
        this.description = value;
        this.OnPropertyChanged(StringDecoder.GetString(37680));
      }
    }

    protected void OnPropertyChanged(string propertyName)
    {
      this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Starting with an empty delegate means OnPropertyChanged can invoke the event with no null
    /// check, even before anyone subscribes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
  }
}
