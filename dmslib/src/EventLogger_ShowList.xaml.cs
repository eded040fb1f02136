/*
 * Shows the job's events, read once in the constructor, as number, time, translated type and text.
 */
using System.Collections.Generic;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Lists the job's events that are not deleted.
    /// </summary>
    public partial class EventLogger_ShowList : Window
    {
        public EventLogger_ShowList(LngDictionary dictionary, MainData mainData, string identifier, string ip)
        {
            InitializeComponent();
            Title = dictionary.Translate("Events");
            gcTime.Header = dictionary.Translate("Time");
            gcType.Header = dictionary.Translate("Type");
            gcText.Header = dictionary.Translate("Text");
            btnClose.Content = dictionary.Translate("Close");
            List<EventLogger.EventType> events;
            // A failed read leaves the list empty without a message.
            if (!new EventLogger(identifier, mainData, ip).TryGetSavedEvents(out events, default, true)) return;
            // Deleted events are dropped before numbering, so the shown numbers run 1..n without
            // gaps.
            events.RemoveAll(ev => ev.Deleted);
            EventLogger.AssignEventIDs(events);
            foreach (EventLogger.EventType ev in events)
                lvEvents.Items.Add(new { Number = ev.eventID, Time = ev.Datetime.ToString("G"), Type = dictionary.Translate(ev.TypeOfEvent.ToString()), ev.Text });
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
