using System.Data;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace dmslib
{
    // Snapshot of a DataGrid (headers, widths, cell texts) kept in the settings for the Word report.
    public class ConvertDataGrid
    {
        // Same names and values as the WPF HorizontalAlignment; kept WPF-free so settings load without WPF.
        public enum HorizontalAlignment { Left, Center, Right, Stretch }

        public class ColumnProperties
        {
            public string Header;
            public string Tag;
            public double Width;
            public HorizontalAlignment CellsHorizontalAlignment;
        }

        public class DataGridProperties
        {
            public int nrOfRows;
            public int nrOfColumns;
            public ColumnProperties[] Columns;
            [XmlIgnore] public string[,] Cells;

            // Cells row by row, as the settings file stores them.
            [XmlArray("Cells")]
            public string[][] CellRows
            {
                get
                {
                    if (Cells == null) return null;
                    string[][] rows = new string[nrOfRows][];
                    for (int r = 0; r < nrOfRows; r++)
                    {
                        rows[r] = new string[nrOfColumns];
                        for (int c = 0; c < nrOfColumns; c++) rows[r][c] = Cells[r, c];
                    }
                    return rows;
                }
                set
                {
                    if (value == null) { Cells = null; return; }
                    Cells = new string[value.Length, value.Length > 0 ? value[0].Length : 0];
                    for (int r = 0; r < value.Length; r++)
                        for (int c = 0; c < value[r].Length; c++) Cells[r, c] = value[r][c];
                }
            }
        }

        // ask (0 = no) and gridLines (1 = shown) are the report's choices; the snapshot is the same.
        // Tag = bound column name in lower case ("id" for the id column).
        public static bool GetProperties(DataGrid grid, int ask, int gridLines, ref DataGridProperties props)
        {
            if (grid == null || grid.Columns.Count == 0) return false;
            if (props == null) props = new DataGridProperties();
            props.nrOfColumns = grid.Columns.Count;
            props.nrOfRows = grid.Items.Count;
            props.Columns = new ColumnProperties[props.nrOfColumns];
            props.Cells = new string[props.nrOfRows, props.nrOfColumns];
            for (int c = 0; c < props.nrOfColumns; c++)
            {
                DataGridColumn column = grid.Columns[c];
                props.Columns[c] = new ColumnProperties
                {
                    Header = column.Header?.ToString(),
                    Tag = column.SortMemberPath?.ToLowerInvariant(),
                    Width = column.ActualWidth,
                    CellsHorizontalAlignment = c < 2 ? HorizontalAlignment.Left : HorizontalAlignment.Right
                };
                for (int r = 0; r < props.nrOfRows; r++)
                {
                    DataRowView row = grid.Items[r] as DataRowView;
                    if (row != null && !string.IsNullOrEmpty(column.SortMemberPath) && row.Row.Table.Columns.Contains(column.SortMemberPath))
                        props.Cells[r, c] = row[column.SortMemberPath]?.ToString();
                }
            }
            return true;
        }
    }
}
