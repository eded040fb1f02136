/*
 * Shows one job property as a name and value, using a text box for ordinary properties and a date
 * picker for job start and end. PropertyValue hides this choice: date values go in and out as
 * SQL-format text. IsChanged compares the current value with PreviousPropertyValue, so callers set
 * that after loading. CanEdit and DefaultText together decide whether the default button is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace dmslib
{
    /// <summary>
    /// Name/value row of a job property. Job start and end are edited with the date picker; the value
    /// is then the SQL-format text of DateTimeFunction. The button sets the value back to DefaultText.
    /// </summary>
    public partial class ucPropertyField : UserControl
    {
        public delegate void DateTimeChanged(ucPropertyField sender);
        public event DateTimeChanged dateTimeChanged;

        bool isDate, isChanged, canEdit = true;
        string defaultText;

        public string PropertyName { get; private set; }
        public string PreviousPropertyValue { get; set; }
        public string PropertyKey { get; set; }
        public int PropertyID { get; set; }
        public bool PropertyFromDatabase { get; set; }
        public bool PropertyFromFile { get; set; }
        public bool PropertyFromTemplate { get; set; }

        public ucPropertyField(LngDictionary dictionary, string propertyName, int propertyId)
        {
            InitializeComponent();
            PropertyName = propertyName;
            PropertyID = propertyId;
            tbName.Text = propertyName;
            // Date mode is decided once here, from the property name alone.
            isDate = propertyName == SpecialBookmarks.JOB_START || propertyName == SpecialBookmarks.JOB_END;
            if (isDate)
            {
                tbValue.Visibility = Visibility.Collapsed;
                DtpDateTime.Visibility = Visibility.Visible;
            }
            btnDefault.ToolTip = dictionary.Translate("Default");
        }

        public string PropertyValue
        {
            get
            {
                if (!isDate) return tbValue.Text;
                // An empty date picker gives "".
                return DtpDateTime.Value.HasValue ? DateTimeFunction.ConvertToSqlFormat(DtpDateTime.Value.Value) : "";
            }
            set
            {
                // Null becomes "" in the text box; for dates, text that does not parse clears the
                // picker.
                if (!isDate) tbValue.Text = value ?? "";
                else if (DateTimeFunction.ParseFromSQLFormat(value, out DateTime dt)) DtpDateTime.Value = dt;
                else DtpDateTime.Value = null;
            }
        }

        public string DefaultText
        {
            get => defaultText;
            set
            {
                defaultText = value;
                // The button is hidden when there is no default or the field cannot be edited.
                btnDefault.Visibility = string.IsNullOrEmpty(value) || !canEdit ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool CanEdit
        {
            get => canEdit;
            set
            {
                canEdit = value;
                tbValue.IsReadOnly = !value;
                DtpDateTime.IsEnabled = value;
                // Running the DefaultText setter again updates the button's visibility for the new
                // canEdit.
                DefaultText = defaultText;
            }
        }

        // Changed by the user or the caller, or differing from the value read from the database.
        public bool IsChanged
        {
            // A null previous value counts as "", so a new empty field is not reported as changed.
            get => isChanged || PropertyValue != (PreviousPropertyValue ?? "");
            set => isChanged = value;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // Goes through PropertyValue, so for dates the default text is parsed, and unparsable
            // text clears the picker.
            PropertyValue = defaultText;
        }

        private void DtpDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Raised on every picker change, including ones made through the PropertyValue setter.
            dateTimeChanged?.Invoke(this);
        }
    }
}
