/*
 * Builds its layout once around a driver, then does nothing with registers until LoadRegsDatabase
 * hands it a pool. Read walks every readable register of that pool through the driver's GetOneReg
 * and stores the results in the RegInfo objects themselves. Selecting a row enables the value box
 * and Write only for a writable register. Write parses the box as hex, sends it with PutOneReg and
 * reads it back. Both buttons change RegInfo values in place and then refresh the list so the grid
 * shows them.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BrimeLor
{
    /// <summary>
    /// A registers tab: lists the board's registers (name, address, value, power-on reset value,
    /// and whether the value read meets it), reads the readable ones and writes the selected
    /// writable one, through the driver's RegTransportProvider.
    /// </summary>
    public class RegistersControl : UserControl
    {
        /// <summary>
        /// Carries every register access, both reads and writes; it is set once, in the
        /// constructor.
        /// </summary>
        private readonly BoardBase _drv;
        /// <summary>
        /// Null until LoadRegsDatabase runs; until then Read returns without doing anything.
        /// </summary>
        private RegsPool _pool;

        private readonly ListView _list = new ListView();
        private readonly Button _read = new Button();
        private readonly Button _write = new Button();
        private readonly TextBox _value = new TextBox();
        private readonly TextBlock _status = new TextBlock();

        public RegistersControl(BoardBase drv)
        {
            _drv = drv;

            // Columns bind to RegInfo properties by name: Value shows ValueHEX and PORV shows
            // ValuePORV, while the check column uses the template from CreateCheckTemplate.
            GridView grid = new GridView();
            grid.Columns.Add(new GridViewColumn() { Header = "Name", DisplayMemberBinding = new Binding("Name") });
            grid.Columns.Add(new GridViewColumn() { Header = "Address", DisplayMemberBinding = new Binding("Address") });
            grid.Columns.Add(new GridViewColumn() { Header = "Value", DisplayMemberBinding = new Binding("ValueHEX") });
            grid.Columns.Add(new GridViewColumn() { Header = "PORV", DisplayMemberBinding = new Binding("ValuePORV") });
            grid.Columns.Add(new GridViewColumn() { Header = "PORV check", CellTemplate = CreateCheckTemplate() });
            _list.View = grid;
            _list.SelectionChanged += List_SelectionChanged;

            _read.Content = "Read";
            _read.Margin = new Thickness(4);
            _read.Padding = new Thickness(8, 2, 8, 2);
            _read.Click += Read_Click;
            _value.Width = 100;
            _value.Margin = new Thickness(4);
            _value.VerticalContentAlignment = VerticalAlignment.Center;
            _write.Content = "Write";
            _write.Margin = new Thickness(4);
            _write.Padding = new Thickness(8, 2, 8, 2);
            // Both start disabled; List_SelectionChanged enables them only while a writable
            // register is selected.
            _write.IsEnabled = false;
            _value.IsEnabled = false;
            _write.Click += Write_Click;
            _status.Margin = new Thickness(4);
            _status.VerticalAlignment = VerticalAlignment.Center;

            StackPanel bar = new StackPanel() { Orientation = Orientation.Horizontal };
            bar.Children.Add(_read);
            bar.Children.Add(new TextBlock() { Text = "Value (hex):", Margin = new Thickness(12, 4, 0, 4), VerticalAlignment = VerticalAlignment.Center });
            bar.Children.Add(_value);
            bar.Children.Add(_write);
            bar.Children.Add(_status);

            // The bar is docked on top; the list, added last, fills the rest of the panel.
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(_list);
            Content = panel;
        }

        public string Title
        {
            get
            {
                return "Registers";
            }
        }

        /// <summary>
        /// Loads the registers file into a new pool, lists its registers and returns the pool.
        /// </summary>
        public RegsPool LoadRegsDatabase(string file)
        {
            // Each call builds a new pool, replacing the previous one and rebinding the list. The
            // status shows 0 registers when Regs is null.
            RegsPool pool = new RegsPool();
            pool.Load(file);
            _pool = pool;
            _list.ItemsSource = pool.Regs;
            _status.Text = (pool.Regs == null ? 0 : pool.Regs.Length) + " registers";
            return pool;
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            if (_pool == null || _pool.Regs == null)
            {
                return;
            }
            int read = 0;
            int failed = 0;
            try
            {
                // Registers that cannot be read are skipped and counted neither as read nor as
                // failed. A null result counts as failed and leaves the old Value. For example,
                // with 10 registers, 8 of them readable and one returning null, the status reads
                // "Read 7 registers, 1 failed".
                foreach (RegInfo reg in _pool.Regs)
                {
                    if (!reg.canread)
                    {
                        continue;
                    }
                    int? value = _drv.GetOneReg(reg.BankAndAddress);
                    if (value.HasValue)
                    {
                        reg.Value = value.Value;
                        read++;
                    }
                    else
                    {
                        failed++;
                    }
                }
                _status.Text = "Read " + read + " registers" + (failed > 0 ? ", " + failed + " failed" : "");
            }
            catch (Exception ex)
            {
                // An exception ends the loop; registers read before it keep their new values.
                _status.Text = "Read error: " + ex.Message;
            }
            // Runs after both success and error, so values changed in place are shown.
            _list.Items.Refresh();
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            RegInfo reg = _list.SelectedItem as RegInfo;
            if (reg == null || !reg.canwrite)
            {
                return;
            }
            // An optional 0x or 0X prefix is stripped, because HexNumber accepts no prefix or
            // sign. For example, "0x1F" becomes "1F", which gives 31, and "FFFFFFFF" parses to -1.
            string text = _value.Text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            int value;
            if (!int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                _status.Text = "Not a hex value: '" + _value.Text + "'";
                return;
            }
            try
            {
                // A refused write returns before the refresh and leaves Value unchanged.
                if (!_drv.PutOneReg(reg.BankAndAddress, value))
                {
                    _status.Text = "Write " + reg.Name + " failed";
                    return;
                }
                // A readable register is read back; otherwise it shows what was written.
                int? back = reg.canread ? _drv.GetOneReg(reg.BankAndAddress) : value;
                if (back.HasValue)
                {
                    reg.Value = back.Value;
                }
                // Reports the read-back value, or the previous Value when the read-back gave null.
                _status.Text = "Wrote " + reg.Name + " = " + reg.ValueHEX;
            }
            catch (Exception ex)
            {
                _status.Text = "Write error: " + ex.Message;
            }
            _list.Items.Refresh();
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RegInfo reg = _list.SelectedItem as RegInfo;
            _write.IsEnabled = reg != null && reg.canwrite;
            // The value box is prefilled with the current value in the register's own hex format;
            // clearing the selection leaves its text as it was.
            _value.IsEnabled = _write.IsEnabled;
            if (reg != null)
            {
                _value.Text = reg.Value.ToString(reg.HexFormat);
            }
        }

        /// <summary>
        /// The PORV check cell: "met" in green or "not met" in red once a value has been read,
        /// empty before.
        /// </summary>
        private static DataTemplate CreateCheckTemplate()
        {
            // The name lets each trigger's setters target this TextBlock. While neither trigger
            // holds, no text is set, so the cell stays empty.
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.Name = "check";

            DataTrigger met = new DataTrigger() { Binding = new Binding("IsPORVMet"), Value = true };
            met.Setters.Add(new Setter(TextBlock.TextProperty, "met", "check"));
            met.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Green, "check"));
            DataTrigger notMet = new DataTrigger() { Binding = new Binding("IsPORVNotMet"), Value = true };
            notMet.Setters.Add(new Setter(TextBlock.TextProperty, "not met", "check"));
            notMet.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Red, "check"));

            DataTemplate template = new DataTemplate();
            template.VisualTree = text;
            template.Triggers.Add(met);
            template.Triggers.Add(notMet);
            return template;
        }
    }
}
