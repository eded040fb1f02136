/*
 * Shows a modal form for one new job event: time (now, or the given start), one of the types Info
 * to Alert, and text. OK builds a Normal-state event sent by the current Windows user and inserts
 * it through EventLogger. The window closes only after the write succeeded; otherwise the error is
 * logged and shown and the form stays open.
 */
using System;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Writes a new event of the job (time, type, text) through EventLogger.
    /// </summary>
    public partial class EventLogger_AddEvent : Window
    {
        EventLogger eventLogger;
        MainData mainData;

        public EventLogger_AddEvent(LngDictionary dictionary, MainData mainData, string identifier, string ip)
            : this(dictionary, mainData, identifier, DateTime.Now, ip) { }

        public EventLogger_AddEvent(LngDictionary dictionary, MainData mainData, string identifier, DateTime start, string ip)
        {
            InitializeComponent();
            this.mainData = mainData;
            eventLogger = new EventLogger(identifier, mainData, ip);
            dtpDateTime.Value = start;
            // The Tag keeps the enum, so OK does not depend on the translated text; None is not
            // offered.
            foreach (EventLogger.EventType.Types t in new[] { EventLogger.EventType.Types.Info, EventLogger.EventType.Types.Warning, EventLogger.EventType.Types.Alarm, EventLogger.EventType.Types.Alert })
                cbType.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = dictionary.Translate(t.ToString()), Tag = t });
            cbType.SelectedIndex = 0;
            Title = dictionary.Translate("AddEvent");
            btnCancel.Content = dictionary.Translate("Cancel");
            tbText.Focus();
        }

        public void AddEvent()
        {
            ShowDialog();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Blank text is ignored without a message.
            if (string.IsNullOrWhiteSpace(tbText.Text)) return;
            var ev = new EventLogger.EventType
            {
                Datetime = dtpDateTime.Value ?? DateTime.Now,
                Text = tbText.Text,
                SenderName = Environment.UserName,
                TypeOfEvent = (EventLogger.EventType.Types)((System.Windows.Controls.ComboBoxItem)cbType.SelectedItem).Tag,
                EventState = EventLogger.EventType.States.Normal
            };
            // databaseID is 0 here, so UpdateEvent inserts a new row.
            try { eventLogger.UpdateEvent(ev); }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "AddEvent: " + ex.Message);
                MessageBox.Show(this, ex.Message);
                return;
            }
            DialogResult = true;
        }
    }
}
