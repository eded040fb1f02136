// Stand-in for the third-party WPF toolkit's DateTimePicker (assembly WpfToolkit; also reachable as
// Xceed.Wpf.Toolkit.DateTimePicker) and the toolkit namespaces the code only imports. Plain control:
// holds Value/Minimum/Maximum/Format, Text shows Value in the chosen format, ValueChanged fires on change.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace WpfToolkit
{
    /// <summary>
    /// Xceed's DateTimeFormat also has values such as ShortDate and LongDate; this stub has only
    /// these four.
    /// </summary>
    public enum DateTimeFormat { Custom, FullDateTime, LongTime, ShortTime }

    public class DateTimePicker : Control
    {
        private DateTime? _value;
        private DateTimeFormat _format = DateTimeFormat.FullDateTime;
        private string _formatString;

        public DateTime? Minimum { get; set; }
        public DateTime? Maximum { get; set; }
        public DateTimeFormat Format { get { return _format; } set { _format = value; UpdateText(); } }
        public string FormatString { get { return _formatString; } set { _formatString = value; UpdateText(); } }
        /// <summary>
        /// Text is read-only here and only follows Value. In Xceed's DateTimePicker, Text can also
        /// be set and is parsed into Value.
        /// </summary>
        public string Text { get; private set; } = "";

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public DateTime? Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                DateTime? old = _value;
                _value = value;
                UpdateText();
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(old, value));
            }
        }

        private void UpdateText()
        {
            if (!_value.HasValue) { Text = ""; return; }
            DateTimeFormatInfo f = CultureInfo.CurrentCulture.DateTimeFormat;
            string pattern;
            switch (_format)
            {
                case DateTimeFormat.Custom: pattern = string.IsNullOrEmpty(_formatString) ? f.FullDateTimePattern : _formatString; break;
                case DateTimeFormat.LongTime: pattern = f.LongTimePattern; break;
                case DateTimeFormat.ShortTime: pattern = f.ShortTimePattern; break;
                default: pattern = f.FullDateTimePattern; break;
            }
            Text = _value.Value.ToString(pattern, CultureInfo.CurrentCulture);
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : WpfToolkit.DateTimePicker { }
}

// Namespaces the code imports without using a type from them.
namespace WpfToolkit.Controls.Panels { public class PanelsPlaceholder { } }
namespace Xceed.Wpf.Toolkit.PropertyGrid { public class PropertyGridPlaceholder { } }
namespace Xceed.Wpf.Toolkit.PropertyGrid.Commands { public class PropertyGridCommandsPlaceholder { } }
namespace System.Windows.Controls.DataVisualization.Charting { public class DataVisualizationChartingPlaceholder { } }
