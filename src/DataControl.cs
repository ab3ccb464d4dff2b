/*
 * Shows records as a scrolling table. SetFormat rebuilds the columns: Timestamp first, then one
 * per format column. Add turns each record into a row of strings, and an indexer binding feeds
 * cell i to column i. Rows live in an observable collection, so the list view follows every
 * addition and trim.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrimeLor
{
    /// <summary>
    /// A table tab: a timestamp column and one column per format column, a row per record,
    /// keeping the last MAXROWS rows and showing the newest.
    /// </summary>
    public class DataControl : UserControl, ISensorDataReciver
    {
        /// <summary>
        /// Past this count the oldest rows are dropped, one for each row over the limit.
        /// </summary>
        private const int MAXROWS = 1000;

        private readonly GridView _grid = new GridView();
        private readonly ListView _list = new ListView();
        private readonly ObservableCollection<string[]> _rows = new ObservableCollection<string[]>();

        public DataControl()
        {
            _list.View = _grid;
            _list.ItemsSource = _rows;
            Content = _list;
            AddColumn("Timestamp");
        }

        public void SetFormat(SensorDataFormat format)
        {
            // Rows are cleared before columns because each old row holds one string per old
            // column.
            _rows.Clear();
            _grid.Columns.Clear();
            AddColumn("Timestamp");
            foreach (string name in format.ColNames)
            {
                AddColumn(name);
            }
        }

        public void Add(SensorData data)
        {
            // One cell per column. With two format columns a row has 3 cells, and a record with
            // one value gives the timestamp, that value and an empty cell.
            string[] row = new string[_grid.Columns.Count];
            row[0] = data.Timestamp.ToString();
            for (int i = 1; i < row.Length; i++)
            {
                row[i] = i <= data.Count ? data.GetAt(i - 1).ToString() : string.Empty;
            }
            _rows.Add(row);
            while (_rows.Count > MAXROWS)
            {
                _rows.RemoveAt(0);
            }
            _list.ScrollIntoView(row);
        }

        private void AddColumn(string header)
        {
            GridViewColumn column = new GridViewColumn();
            column.Header = header;
            // The index is read before the column is added, so it equals the column's position:
            // Timestamp binds to [0], the next column to [1].
            column.DisplayMemberBinding = new Binding("[" + _grid.Columns.Count + "]");
            _grid.Columns.Add(column);
        }
    }
}
