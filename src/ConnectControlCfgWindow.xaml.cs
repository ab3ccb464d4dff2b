/*
 * Provides a dialog for creating or editing a sensor board configuration. A caller first calls one
 * Set overload. The new-board form lists the available boards and reselects the last used one. The
 * edit form shows only the stored board, locks the board list and keeps a text copy of the
 * settings, so closing without OK restores them. UpdateBoard takes a settings object, either from
 * a driver built for the chosen board or from the stored configuration, and generates labelled
 * controls bound two-way to a few recognised properties. CreateCfg then packs the chosen board,
 * those settings and a unique id into a new BoardCfg.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Diagnostics;
using System.IO;

using BrimeLor.Properties;

namespace BrimeLor
{
    /// <summary>
    /// Interaction logic for ConnectControlCfgWindow.xaml
    /// </summary>
    public partial class ConnectControlCfgWindow : Window
    {
        /// <summary>
        /// Driver built by UpdateBoard in new-board mode; both Set overloads reset it to null, and
        /// in edit mode it stays null.
        /// </summary>
        private BoardBase _currentdrv;
        private BoardCfgCollection _cfgs;
        /// <summary>
        /// Assigned only by the edit overload of Set; a non-null value switches UpdateBoard,
        /// GetSettings and the button handlers into edit mode.
        /// </summary>
        private BoardCfg _cfg;
        private ILogger _log;
        ComboBox interface_cb;
        ComboBox fsr_cb;
        ComboBox samplingrate_cb;
        TextBox sensor_loc_cb;
        /// <summary>
        /// Board location written into the settings: taken from the caller in new mode, from the
        /// stored settings in edit mode.
        /// </summary>
        int m_intLocation;

        /// <summary>
        /// Settings object that the controls generated by UpdateBoard are bound to.
        /// </summary>
        BoardBase.SettingsBase s;

        public ConnectControlCfgWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Prefers the stored configuration's settings, then the current driver's, and returns null
        /// when neither exists.
        /// </summary>
        BoardBase.SettingsBase GetSettings()
        {
            if (_cfg != null && _cfg.Settings != null)
            {
                return _cfg.Settings;
            }
            if (_currentdrv != null)
            {
                return _currentdrv.GetSettings();
            }
            return null;
        }
        /// <summary>
        /// The driver's version wins over the stored script version; with neither, an empty string
        /// is returned.
        /// </summary>
        string GetScriptVersion()
        {
            if (_currentdrv != null)
            {
                return _currentdrv.Version;
            }
            else
            {
                if (_cfg != null)
                {
                    return _cfg.ScriptVersion;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public BoardCfg CreateCfg(int sensorId)
        {
            // The id typed in cTextCfgId goes through CreateUniqueId again, so an edited id is
            // still made unique. Info comes from the board list, which in edit mode holds only the
            // stored board. For sensorId 3, displayId becomes "Sensor 3".
            return new BoardCfg()
            {
                Id = _cfgs.CreateUniqueId(cTextCfgId.Text),
                Drv = null,
                Info = SelectedBoardInfo,
                IsAutoRun = false,
                Settings = this.GetSettings(),
                sensorNumber = sensorId,
                displayId = "Sensor " + sensorId,
                operatingType = this.GetSettings().OperatingType
            };
        }
        public void Set(BoardInfoCollection boards, BoardCfgCollection cfgs, ILogger log, int location)
        {
            cComboBoxBoards.IsEnabled = true;


            // Cleared so that no driver from an earlier board is used before UpdateBoard builds a
            // new one.
            _currentdrv = null;

            _cfgs = cfgs;
            _log = log;
            m_intLocation = location;

            this.Title = "New Sensor Board Settings";
            // Each element of boards is cast to SensorInfo as it is added.
            foreach (SensorInfo boardInfo in boards)
            {
                cComboBoxBoards.Items.Add(boardInfo);
            }
            // With an empty list nothing is selected, so SelectedBoardInfo stays null and
            // UpdateBoard returns at once.
            if (cComboBoxBoards.Items.Count > 0)
            {
                // Reselects the board saved in the user setting LastSelectedBoard; if Find returns
                // null, the first entry is used.
                SensorInfo info = boards.Find(Settings.Default.LastSelectedBoard);
                if (info != null)
                {
                    cComboBoxBoards.SelectedItem = info;
                }
                else
                {
                    cComboBoxBoards.SelectedIndex = 0;
                }
            }
        }
        public void Set(BoardCfg cfg, BoardCfgCollection cfgs, ILogger log)
        {
            _currentdrv = null;
            _cfgs = cfgs;
            _cfg = cfg;
            _log = log;
            // Read before UpdateBoard runs, because UpdateBoard writes m_intLocation back into the
            // settings.
            m_intLocation = cfg.Settings.sensorLocationOnBoard;
            // The bindings write into the stored settings, so any close but OK puts them back.
            string saved = cfg.Settings.ToString();
            Closed += (sender, e) => { if (DialogResult != true) cfg.Settings.FromString(saved); };
            this.Title = "Edit Sensor Board Settings";
            // The list holds only the stored board and is disabled, so the board cannot be changed
            // while editing.
            cComboBoxBoards.Items.Add(_cfg.Info);
            cComboBoxBoards.SelectedIndex = 0;
            cComboBoxBoards.IsEnabled = false;
            // Builds the settings controls against the stored settings object itself.
            this.UpdateBoard();
        }



        private void filter_mode_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }

        private void sensor_loc_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
          
        }

        private void interface_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_cfg != null)
            {
                BoardBase.SettingsBase settingsBase = _cfg.Settings;
            }
            else
            {
                BoardBase.SettingsBase settingsBase = this._currentdrv.GetSettings();
            }
        }


        private void cComboBoxBoards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateBoard();
        }
        private void cButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        private void cButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Opens the board's base directory through the shell; any exception, including a null
        /// board, is swallowed.
        /// </summary>
        private void cShowFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SensorInfo info = (_cfg != null) ? _cfg.Info : SelectedBoardInfo;
                Process.Start(info.BaseDir);
            }
            catch { }
        }
        /// <summary>
        /// Opens each class file of the board through the shell; an exception stops the loop, so
        /// later files are not opened, and it is swallowed.
        /// </summary>
        private void cEditScriptButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SensorInfo info = (_cfg != null) ? _cfg.Info : SelectedBoardInfo;
                foreach (string s in info.FullClassFiles)
                {
                    Process.Start(s);
                }
            }
            catch { }
        }
        void SetScriptVersion(string versiontext)
        {
        }

        /// <summary>
        /// Null when the list is empty or when the selected item is not a SensorInfo.
        /// </summary>
        public SensorInfo SelectedBoardInfo
        {
            get
            {
                if (cComboBoxBoards.Items.Count > 0)
                {
                    return cComboBoxBoards.SelectedItem as SensorInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        // METHODS
        private void UpdateBoard()
        {
            // Every caller reaches this with a possibly null selection, so the early return keeps
            // an empty list from building anything.
            SensorInfo info = this.SelectedBoardInfo;
            if (info == null)
            {
                return;
            }
            this.cInfoText.Text = info.Description;
            // Cleared first so that changing board replaces the rows instead of stacking them.
            this.cSettingsBox.Children.Clear();
            try
            {
                if (_cfg == null)
                {
                    // New mode: a driver is built from the board's class files and class name, and
                    // its settings become the bound object.
                    _currentdrv = BoardPlugin.Create(info.FullClassFiles, info.ClassName, _log);
                    s = _currentdrv.GetSettings();
                    // The proposed id joins the settings Id and the location; for Id "Board" and
                    // location 2, "Board 2" is passed to CreateUniqueId.
                    cTextCfgId.Text = _cfgs.CreateUniqueId(s.Id + " " + m_intLocation.ToString());
                    s.sensorLocationOnBoard = m_intLocation; 
                    this.SetScriptVersion(this._currentdrv.Version);
                }
                else
                {
                    s = _cfg.Settings;
                    // The edit overload of Set takes m_intLocation from these settings, so the
                    // stored location is written back unchanged.
                    s.sensorLocationOnBoard = m_intLocation;
                    // Proposes an id derived from the stored id through the collection's
                    // CreateUniqueId.
                    cTextCfgId.Text = _cfgs.CreateUniqueId(_cfg.Id);
                    this.SetScriptVersion(_cfg.ScriptVersion);
                }
                // Bool properties get no row. Among enums only SensorLocationSelected gets a
                // control, and among ints only FSRSelected and SamplingRateSelected. Other enums
                // and ints are skipped without a row, and any other type gets a "not supported"
                // label.
                foreach (string str in s.GetProperties())
                {
                    if (s.GetPropertyType(str) != typeof(bool))
                    {
                        if (s.GetPropertyType(str).IsEnum)
                        {
                            if (str == "SensorLocationSelected")
                            {
                                this.sensor_loc_cb = new TextBox();
                                
                                // Location is written again right before the text box is created
                                // and bound to SensorLocationSelected.
                                s.sensorLocationOnBoard = m_intLocation;
                                this.sensor_loc_cb.Text = m_intLocation.ToString();

                                this.sensor_loc_cb.Width = 150.0;
                                Binding binding = new Binding();
                                binding.Source = s;
                                binding.Path = new PropertyPath(str);
                                // Every keystroke is written straight into s. In edit mode a
                                // cancelled dialog puts the stored settings back.
                                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                binding.Mode = BindingMode.TwoWay;
                                BindingOperations.SetBinding(sensor_loc_cb, TextBox.TextProperty, binding);
                                StackPanel panel = new StackPanel();
                                panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                                panel.Margin = new System.Windows.Thickness(0.0);
                                Label label = new Label();
                                label.Content = "Sensor Location: ";
                                label.Width = 100.0;
                                panel.Children.Add(label);
                                panel.Children.Add(sensor_loc_cb);
                                cSettingsBox.Children.Add(panel);
                            }
                        }
                        else if (s.GetPropertyType(str) == typeof(int))
                        {
                            if (str == "FSRSelected")
                            {
                                this.fsr_cb = new ComboBox();
                                // The list offers only the driver's FSR_Options values.
                                foreach (int i in s.FSR_Options)
                                {
                                    this.fsr_cb.Items.Add(i);
                                }
                                // Index 0 is chosen before the binding exists. The binding
                                // attached next sets the selection from the value in s, and every
                                // later pick is written straight back into s.
                                this.fsr_cb.SelectedIndex = 0;
                                this.fsr_cb.Width = 150.0;
                                Binding binding = new Binding();
                                binding.Source = s;
                                binding.Path = new PropertyPath(str);
                                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                binding.Mode = BindingMode.TwoWay;
                                BindingOperations.SetBinding(fsr_cb, Selector.SelectedItemProperty, binding);
                                StackPanel panel = new StackPanel();
                                panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                                panel.Margin = new System.Windows.Thickness(0.0);
                                Label label = new Label();
                                label.Content = "FSR: ";
                                label.Width = 100.0;
                                panel.Children.Add(label);
                                panel.Children.Add(fsr_cb);
                                cSettingsBox.Children.Add(panel);

                            }
                            else if (str == "SamplingRateSelected")
                            {                            
                                // Same pattern as the FSR row, filled from SamplingRate_Options
                                // and bound to SamplingRateSelected.
                                this.samplingrate_cb = new ComboBox();
                                foreach (int i in s.SamplingRate_Options)
                                {
                                    samplingrate_cb.Items.Add(i);
                                }
                                samplingrate_cb.SelectedIndex = 0;
                                this.samplingrate_cb.Width = 150.0;
                                Binding binding = new Binding();
                                binding.Source = s;
                                binding.Path = new PropertyPath(str);
                                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                binding.Mode = BindingMode.TwoWay;
                                BindingOperations.SetBinding(samplingrate_cb, Selector.SelectedItemProperty, binding);
                                StackPanel panel = new StackPanel();
                                panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                                panel.Margin = new System.Windows.Thickness(0.0);
                                Label label = new Label();
                                label.Content = "Sampling Rate: ";
                                label.Width = 100.0;
                                panel.Children.Add(label);
                                panel.Children.Add(samplingrate_cb);
                                cSettingsBox.Children.Add(panel);

                            }

                        }
                        else
                        {
                            // For a property described as "Gain" of type System.Double, the label
                            // reads "Gain(System.Double) not supported".
                            cSettingsBox.Children.Add(new Label { Content = s.GetPropertyDescription(str) + "(" + s.GetPropertyType(str).ToString() + ") not supported" });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while building the driver or the rows is logged between blank lines.
                // Rows added before the failure stay in place, followed by an "Error" label.
                this._log.WriteLine(string.Empty);
                this._log.WriteLine(ex.Message);
                this._log.WriteLine(string.Empty);
                this.cSettingsBox.Children.Add(new Label { Content = "Error" });
            }
        }
    }
}
