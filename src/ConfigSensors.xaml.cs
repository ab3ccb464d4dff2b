/*
 * A WPF dialog where the user picks a board, edits that board's settings through controls built at
 * run time, and sets an operating type for each of four sensor slots. The constructor lists the
 * boards from Core and selects the last one used. That raises SelectionChanged, which runs
 * UpdateBoard: it gets a settings object and builds a bound control for each property it
 * recognises. The constructor then restores saved indices into those controls. The mode and AScan
 * handlers rebuild the FSR and sampling-rate lists. Done writes every index back to the
 * application settings and adds a BoardCfg to Core for each slot whose choice is past index 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Reflection;

namespace BrimeLor
{
    public partial class ConfigSensors : Window
    {
        /// <summary>
        /// Supplies the board list, the configuration collection and the logger; set only by the
        /// Core constructor.
        /// </summary>
        Core _core;
        /// <summary>
        /// These five controls stay null until UpdateBoard finds a settings property with the
        /// matching name and type, and they keep their last values when the board changes.
        /// </summary>
        System.Windows.Controls.ComboBox fsr_cb;
        System.Windows.Controls.ComboBox samplingrate_cb;
        System.Windows.Controls.ComboBox SensorMode_cb;
        System.Windows.Controls.CheckBox stationaryTargetReject_chkb;
        System.Windows.Controls.CheckBox aSCan_chkb;
        /// <summary>
        /// Driver that UpdateBoard creates for the selected board whenever _cfg is null; its
        /// GetSettings is the fallback source of settings.
        /// </summary>
        BoardBase _currentdrv;
        BoardCfgCollection _cfgs;
        /// <summary>
        /// When set with non-null Settings, these settings take priority over the driver's in
        /// GetSettings, UpdateBoard and the change handlers.
        /// </summary>
        BoardCfg _cfg;
        ILogger _log;
        BoardBase.SettingsBase s;
        /// <summary>
        /// The four slot combo boxes in order, so index i is sensor number i in CreateCfg and
        /// matches the Sensor0 to Sensor3 settings.
        /// </summary>
        private System.Windows.Controls.ComboBox[] SensorComboBoxes;

        /// <summary>
        /// Builds only the XAML controls; _core, _log and SensorComboBoxes stay unset, so the board
        /// list stays empty.
        /// </summary>
        public ConfigSensors()
        {
            InitializeComponent();
        }

        public ConfigSensors(Core core)
        {
            InitializeComponent();
            _core = core;
            _cfgs = _core.Cfgs;
            _log = _core.Log;
            Title = "Config Sensors";
            // The order here must stay in step with the save loop in BtnDone and the sensorId
            // given to CreateCfg.
            SensorComboBoxes = new System.Windows.Controls.ComboBox[] { cmbBoxTxRx0, cmbBoxTxRx1, cmbBoxTxRx2, cmbBoxTxRx3 };

            foreach (SensorInfo info in _core.Boards)
            {
                cComboBoxBoards.Items.Add(info);
            }
            if (cComboBoxBoards.Items.Count != 0)
            {
                // Looks up the board saved by name; a null result falls back to the saved index
                // below.
                SensorInfo sensorinfo = _core.Boards.Find(Properties.Settings.Default.LastSelectedBoard);
                if (sensorinfo != null)
                {
                    // Changing the selection raises SelectionChanged, which runs UpdateBoard. That
                    // is what creates SensorMode_cb, fsr_cb, samplingrate_cb and both check boxes
                    // used below. A board whose settings lack one of those properties, or whose
                    // panel failed to build, leaves that field null, and its saved value is skipped.
                    cComboBoxBoards.SelectedItem = sensorinfo;
                }
                else
                {
                    // Selecting index 0 first makes sure UpdateBoard runs even when the saved
                    // SensorName is also 0, because setting the same index again raises no
                    // SelectionChanged.
                    cComboBoxBoards.SelectedIndex = 0;
                    cComboBoxBoards.SelectedIndex = Properties.Settings.Default.SensorName;
                }
                // The mode is restored before the FSR because changing the mode runs
                // SensorMode_cb_SelectionChanged, which rebuilds the FSR list and resets it to
                // index 0.
                if (SensorMode_cb != null)
                    SensorMode_cb.SelectedIndex = Properties.Settings.Default.ModeOfOperation;
                if (fsr_cb != null)
                    fsr_cb.SelectedIndex = Properties.Settings.Default.FSR;
                if (samplingrate_cb != null)
                    samplingrate_cb.SelectedIndex = Properties.Settings.Default.SamplingRate;
                // The slot boxes are filled only when the board's settings expose OperatingType;
                // otherwise they keep whatever the XAML gave them.
                cmbBoxTxRx0.SelectedIndex = Properties.Settings.Default.Sensor0;
                cmbBoxTxRx1.SelectedIndex = Properties.Settings.Default.Sensor1;
                cmbBoxTxRx2.SelectedIndex = Properties.Settings.Default.Sensor2;
                cmbBoxTxRx3.SelectedIndex = Properties.Settings.Default.Sensor3;
                // AScan is restored after the sampling rate. If this changes the check state, the
                // Checked or Unchecked handler rebuilds the rate list and keeps the restored index
                // when it still fits.
                if (aSCan_chkb != null)
                    aSCan_chkb.IsChecked = Properties.Settings.Default.AScan;
                if (stationaryTargetReject_chkb != null)
                    stationaryTargetReject_chkb.IsChecked = Properties.Settings.Default.STR;
            }

        }

        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // A control the board's panel lacks keeps its saved value.
            if (samplingrate_cb != null)
                Properties.Settings.Default.SamplingRate = samplingrate_cb.SelectedIndex;
            if (fsr_cb != null)
                Properties.Settings.Default.FSR = fsr_cb.SelectedIndex;
            // Stores the board's list position, which the constructor uses only when
            // LastSelectedBoard cannot be found.
            Properties.Settings.Default.SensorName = cComboBoxBoards.SelectedIndex;
            if (SensorMode_cb != null)
                Properties.Settings.Default.ModeOfOperation = SensorMode_cb.SelectedIndex;
            Properties.Settings.Default.Sensor0 = cmbBoxTxRx0.SelectedIndex;
            Properties.Settings.Default.Sensor1 = cmbBoxTxRx1.SelectedIndex;
            Properties.Settings.Default.Sensor2 = cmbBoxTxRx2.SelectedIndex;
            Properties.Settings.Default.Sensor3 = cmbBoxTxRx3.SelectedIndex;
            if (aSCan_chkb != null)
                Properties.Settings.Default.AScan = aSCan_chkb.IsChecked.Value;
            if (stationaryTargetReject_chkb != null)
                Properties.Settings.Default.STR = stationaryTargetReject_chkb.IsChecked.Value;

             // Index 0 in a slot adds nothing. For example, slot 2 set to index 3 adds a cfg with
             // Id "<board text> 2" and operatingType (SensorOperationType)3. The list index is
             // cast directly, so it names the shown entry only when SensorOperating_Options lists
             // the enum values in order from 0.
             for (int i = 0; i < 4; i++)
            {
                if (SensorComboBoxes[i].SelectedIndex > 0)
                {
                    _core.Cfgs.Add(CreateCfg(i, SensorComboBoxes[i].SelectedIndex));
                }
            }
            this.Close();
        }

        /// <summary>
        /// Picks settings in this order: _cfg's settings, then the driver's, then null when neither
        /// exists.
        /// </summary>
        private BoardBase.SettingsBase GetSettings()
        {
            if (this._cfg != null && this._cfg.Settings != null)
            {
                return this._cfg.Settings;
            }
            if (this._currentdrv != null)
            {
                return this._currentdrv.GetSettings();
            }
            return null;
        }

        /// <summary>
        /// Builds a cfg for one slot of the selected board with no driver and auto-run off; its Id
        /// joins the board combo's text and the slot number with a space.
        /// </summary>
        public BoardCfg CreateCfg(int sensorId, int TxRx)
        {
            return new BoardCfg
            {
                Id = cComboBoxBoards.Text + " " + sensorId,
                displayId = "Sensor " + sensorId,
                Drv = null,
                Info = this.SelectedBoardInfo,
                IsAutoRun = false,
                Settings = this.GetSettings(),
                sensorNumber = sensorId,
                operatingType = (SensorOperationType)TxRx
            };
        }

        /// <summary>
        /// The button's Tag holds the slot number, which Convert.ToInt32 reads from the Tag's
        /// value.
        /// </summary>
        private void btnSensorConfig_Click(object sender, RoutedEventArgs e)
        {
            SensorConfig(Convert.ToInt32(((Button)sender).Tag));
        }

        /// <summary>
        /// Opens the connection window for slot i and adds its cfg only when that dialog returns
        /// true; a false or null result adds nothing.
        /// </summary>
        private void SensorConfig(int i)
        {
            ConnectControlCfgWindow cfg = new ConnectControlCfgWindow();
            
            cfg.Set(_core.Boards, _core.Cfgs,_core.Log, i);
            bool? r = cfg.ShowDialog();
            if (r != true)
                return;
            _core.Cfgs.Add(cfg.CreateCfg(i));
        }


        private void cComboBoxBoards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateBoard();
        }

        /// <summary>
        /// Chooses the settings source like GetSettings, but without the null fallback, so the
        /// driver must exist when _cfg is null.
        /// </summary>
        private void SensorMode_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BoardBase.SettingsBase settings;
            if (this._cfg != null)
            {
                settings = this._cfg.Settings;
            }
            else
            {
                settings = this._currentdrv.GetSettings();
            }
            if (fsr_cb != null)
            {
                // The list is cleared and then set to index 0, so a mode change always resets
                // FSRSelected, through the two-way binding, to the first option of the new list.
                fsr_cb.Items.Clear();
                // The items UpdateBoard adds to SensorMode_cb are SensorMode values, compared here
                // by name. Only the two short-range modes use FSRSR_Options.
                if (SensorMode_cb.SelectedItem.ToString() == "ShortRange" || SensorMode_cb.SelectedItem.ToString() == "Narrow_FOV_SR")
                {
                    foreach (int o in settings.FSRSR_Options)
                    {
                        fsr_cb.Items.Add(o);
                    }
                }
                else
                {
                    foreach (int ss in settings.FSR_Options)
                    {
                        fsr_cb.Items.Add(ss);
                    }
                }
                fsr_cb.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Swaps the sampling-rate list to the AScan options and keeps the previous index where it
        /// fits.
        /// </summary>
        private void aSCan_chkb_Checked(object sender, RoutedEventArgs e)
        {
            int saveselected = samplingrate_cb.SelectedIndex;
            BoardBase.SettingsBase settings;
            if (this._cfg != null)
            {
                settings = this._cfg.Settings;
            }
            else
            {
                settings = this._currentdrv.GetSettings();
            }
            if (samplingrate_cb != null)
            {
                samplingrate_cb.Items.Clear();
            }
            int k = 0;
            // k counts the new options. With a saved index of 4 and three options, 4 < 3 fails and
            // the last item, index 2, is chosen. A saved index of -1 passes the test and leaves
            // nothing selected.
            foreach (int o in settings.ASCAN_SamplingRate_Options)
            {
                samplingrate_cb.Items.Add(o);
                k++;
            }
            if (saveselected < k)
            {
                samplingrate_cb.SelectedIndex = saveselected;
            }
            else
            {
                samplingrate_cb.SelectedIndex = samplingrate_cb.Items.Count - 1;
            }
        }
        /// <summary>
        /// Mirror of aSCan_chkb_Checked that restores the normal SamplingRate_Options list, using
        /// the same rule for keeping the index.
        /// </summary>
        private void aSCan_chkb_UnChecked(object sender, RoutedEventArgs e)
        {
            int saveselected = samplingrate_cb.SelectedIndex;
            BoardBase.SettingsBase settings;
            if (this._cfg != null)
            {
                settings = this._cfg.Settings;
            }
            else
            {
                settings = this._currentdrv.GetSettings();
            }
            if (samplingrate_cb != null)
            {
                samplingrate_cb.Items.Clear();
            }
            int k = 0;
            foreach (int o in settings.SamplingRate_Options)
            {
                samplingrate_cb.Items.Add(o);
                k++;
            }
            if (saveselected < k)
            {
                samplingrate_cb.SelectedIndex = saveselected;
            }
            else
            {
                samplingrate_cb.SelectedIndex = samplingrate_cb.Items.Count - 1;
            }
        }

        /// <summary>
        /// Null when the board list is empty or nothing is selected; the items are the SensorInfo
        /// objects added by the constructor.
        /// </summary>
        public SensorInfo SelectedBoardInfo
        {
            get
            {
                if (cComboBoxBoards.Items.Count != 0)
                {
                    return (cComboBoxBoards.SelectedItem as SensorInfo);
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the settings panel for the selected board. An enum, int or bool property gets a
        /// control only under the names checked below, and a property of any other type gets a "not
        /// supported" label. An exception logs its message and adds an "Error" label, and any
        /// controls added before the failure stay on the panel.
        /// </summary>
        private void UpdateBoard()
        {
            SensorInfo info = this.SelectedBoardInfo;
            if (info == null)
            {
                return;
            }
            this.cSettingsBox.Children.Clear();
            try
            {
                BoardBase.SettingsBase settings;
                if (_cfg == null)
                {
                    // A new driver is created each time the board selection changes while _cfg is
                    // null.
                    this._currentdrv = BoardPlugin.Create(info.FullClassFiles, info.ClassName, this._log);
                    settings = this._currentdrv.GetSettings();
                }
                else
                {
                    settings = this._cfg.Settings;
                }
                // The panel shows the controls in the order the settings object returns its
                // property names.
                foreach (string propName in settings.GetProperties())
                {
                    if (settings.GetPropertyType(propName).IsEnum)
                    {
                        if (propName == "ModeOfOperation")
                        {
                            SensorMode_cb = new System.Windows.Controls.ComboBox();
                            foreach (SensorMode mode in settings.SensorMode_Options)
                            {
                                // ShortRange, Narrow_FOV and Narrow_FOV_SR are listed as themselves.
                                // Any other mode, Normal included, is listed as Normal. The items
                                // are SensorMode values, so the SelectedItem binding matches
                                // ModeOfOperation.
                                if (mode == SensorMode.ShortRange)
                                {
                                    SensorMode_cb.Items.Add(SensorMode.ShortRange);
                                }
                                else if (mode == SensorMode.Narrow_FOV)
                                {
                                    SensorMode_cb.Items.Add(SensorMode.Narrow_FOV);
                                }
                                else if(mode == SensorMode.Narrow_FOV_SR)
                                {
                                    SensorMode_cb.Items.Add(SensorMode.Narrow_FOV_SR);
                                }
                                else
                                {
                                    SensorMode_cb.Items.Add(SensorMode.Normal);
                                }
                            }
                            // The handler is attached after this default selection, so the default
                            // does not rebuild the FSR list; the binding set just below can still
                            // change the selection and raise it.
                            SensorMode_cb.SelectedIndex = 0;
                            SensorMode_cb.SelectionChanged += new SelectionChangedEventHandler(this.SensorMode_cb_SelectionChanged);
                            SensorMode_cb.Width = 120;
                            System.Windows.Data.Binding bind_cb_SensorMode = new System.Windows.Data.Binding();
                            bind_cb_SensorMode.Source = settings;
                            bind_cb_SensorMode.Path = new PropertyPath(propName);
                            bind_cb_SensorMode.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            bind_cb_SensorMode.Mode = BindingMode.TwoWay;
                            SensorMode_cb.SetBinding(ComboBox.SelectedItemProperty, bind_cb_SensorMode);
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            stackPanel.Margin = new System.Windows.Thickness(0);
                            Label label = new Label { Content = "Sensor Mode" };
                            label.Width = 120;
                            stackPanel.Children.Add(label);
                            stackPanel.Children.Add(SensorMode_cb);
                            this.cSettingsBox.Children.Add(stackPanel);
                        }
                        if (propName == "OperatingType")
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                SensorComboBoxes[i].Items.Clear();
                                foreach (SensorOperationType sensorType in settings.SensorOperating_Options)
                                {
                                    // Items are enum names as strings, while only the slot's index
                                    // is saved and turned into a cfg.
                                    SensorComboBoxes[i].Items.Add(Enum.GetName(typeof(SensorOperationType), sensorType));
                                }
                                // Every slot starts at index 0, which BtnDone treats as unused.
                                SensorComboBoxes[i].SelectedIndex = 0;
                            }
                        }
                    }
                    else if (settings.GetPropertyType(propName) == typeof(int))
                    {
                        if (propName == "FSRSelected")
                        { // FSR
                            fsr_cb = new System.Windows.Controls.ComboBox();
                            foreach (int fsr in settings.FSR_Options)
                            {
                                fsr_cb.Items.Add(fsr);
                            }
                            // Index 0 is only a default: once the two-way binding is set, it shows
                            // the current FSRSelected value when that value is among the items.
                            fsr_cb.SelectedIndex = 0;
                            fsr_cb.Width = 120;
                            System.Windows.Data.Binding bind_cb_fsr = new System.Windows.Data.Binding();
                            bind_cb_fsr.Source = settings;
                            bind_cb_fsr.Path = new PropertyPath(propName);
                            bind_cb_fsr.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            bind_cb_fsr.Mode = BindingMode.TwoWay;
                            fsr_cb.SetBinding(ComboBox.SelectedItemProperty, bind_cb_fsr);
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            stackPanel.Margin = new System.Windows.Thickness(0);
                            Label label = new Label { Content = "FSR (mm): " };
                            label.Width = 120;
                            stackPanel.Children.Add(label);
                            stackPanel.Children.Add(fsr_cb);
                            this.cSettingsBox.Children.Add(stackPanel);
                        }
                        else if (propName == "SamplingRateSelected")
                        {
                            // SamplingRate
                            samplingrate_cb = new System.Windows.Controls.ComboBox();
                            foreach (int samplingrate in settings.SamplingRate_Options)
                            {
                                samplingrate_cb.Items.Add(samplingrate);
                            }
                            // Like the FSR box, the first option is a default until the binding
                            // applies the current SamplingRateSelected value.
                            samplingrate_cb.SelectedIndex = 0;
                            samplingrate_cb.Width = 120;
                            

                            System.Windows.Data.Binding bind_cb_samplingrate = new System.Windows.Data.Binding();
                            bind_cb_samplingrate.Source = settings;
                            bind_cb_samplingrate.Path = new PropertyPath(propName);
                            bind_cb_samplingrate.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            bind_cb_samplingrate.Mode = BindingMode.TwoWay;
                            samplingrate_cb.SetBinding(ComboBox.SelectedItemProperty, bind_cb_samplingrate);
                            StackPanel stackPanel = new StackPanel();
                            stackPanel.Orientation = Orientation.Horizontal;
                            stackPanel.Margin = new System.Windows.Thickness(0);
                            Label label = new Label { Content = "Sampling Rate (hz): " };
                            label.Width = 120;
                            stackPanel.Children.Add(label);
                            stackPanel.Children.Add(samplingrate_cb);
                            this.cSettingsBox.Children.Add(stackPanel);
                        }
                    }
                    else if (settings.GetPropertyType(propName) == typeof(bool))
                    {
                        // The check box is created for every bool property, but it is kept and
                        // shown only for the two names below.
                        CheckBox cb = new System.Windows.Controls.CheckBox { Content = settings.GetPropertyDescription(propName) };
                        if (propName == "StationaryTargetReject")
                        {
                            this.stationaryTargetReject_chkb = cb;
                            Binding binding = new Binding
                            {
                                Source = settings,
                                Path = new PropertyPath(propName),
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                Mode = BindingMode.TwoWay
                            };
                            cb.SetBinding(ToggleButton.IsCheckedProperty, binding);
                            this.cSettingsBox.Children.Add(cb);
                            // Hidden keeps the check box's space in the panel, whereas Collapsed
                            // would remove it.
                            if (settings.STRSupported)
                            {
                                this.stationaryTargetReject_chkb.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                this.stationaryTargetReject_chkb.Visibility = System.Windows.Visibility.Hidden;
                            }

                        }
                        else if (propName.ToUpper() == "GETASCAN")
                        {
                            // AScan
                            this.aSCan_chkb = cb;
                            Binding binding = new Binding
                            {
                                Source = settings,
                                Path = new PropertyPath(propName)
                            };
                            // The handlers are attached before the binding, so a true GetAScan
                            // value raises Checked and swaps in the AScan rate list if
                            // samplingrate_cb already exists.
                            aSCan_chkb.Checked += new RoutedEventHandler(this.aSCan_chkb_Checked);
                            aSCan_chkb.Unchecked += new RoutedEventHandler(this.aSCan_chkb_UnChecked);
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            binding.Mode = BindingMode.TwoWay;
                            cb.SetBinding(ToggleButton.IsCheckedProperty, binding);
                            this.cSettingsBox.Children.Add(cb);
                        }
                    }
                    else
                    {
                        // For example, a property described as "Gain" of type double shows
                        // "Gain(System.Double) not supported".
                        this.cSettingsBox.Children.Add(new Label { Content = settings.GetPropertyDescription(propName) + "(" + settings.GetPropertyType(propName).ToString() + ") not supported" });
                    }
                }
            }
            catch (Exception exception)
            {
                // Blank lines on either side set the exception message apart in the log.
                this._log.WriteLine(string.Empty);
                this._log.WriteLine(exception.Message);
                this._log.WriteLine(string.Empty);
                this.cSettingsBox.Children.Add(new Label { Content = "Error" });
            }
        }

    }
}
