/*
 * Runs the connection panel. It finds USB serial ports through a WMI device query, restores each
 * port's saved default baud rate, and drives firmware connect, flash and reset through the shared
 * Core. It also builds one BoardCfgControl per board configuration and sends each board's button
 * actions through UpdateBoardCfgControlProc to delegates the owner assigns, opening the settings,
 * sensor-setup and threshold dialogs when needed. Connect must run before Init or any handler,
 * because almost every member reads _core. The public delegates are called without null checks, so
 * the owner must set each one before its button can be pressed.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Text;

namespace BrimeLor
{
    public partial class ConnectControl : UserControl
    {

        Core _core;
        public Action FWConnectPressed;
        public Func<string> GetCurrentContentId;
        public Action<BoardCfg> BoardStartPressed;
        public Action<BoardCfg> BoardResumePressed;
        public Action<BoardCfg> BoardConnectPressed;
        public Action<BoardCfg> BoardPowerPressed;
        /// <summary>
        /// Sensor descriptions keyed by ClassName, refilled by Set.
        /// </summary>
        Dictionary<string, SensorInfo> dictOfSensor = new Dictionary<string, SensorInfo>();

        /// <summary>
        /// One serial port entry in the combo box; ToString returns Name, so the list shows the
        /// port name and SerialPortName reads it back.
        /// </summary>
        private class DevString
        {
            public string Name;
            public int[] Baud;
            public int DefBaud;
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Holds the same DevString instances that Init adds to the combo box, so objects returned
        /// by Get can be matched against the list items.
        /// </summary>
        DevStringSet _devstr = new DevStringSet();

        /// <summary>
        /// Port entries keyed by name. Adding a name that already exists replaces the earlier
        /// entry.
        /// </summary>
        private class DevStringSet
        {
            Dictionary<string, DevString> _data = new Dictionary<string, DevString>();
            public DevStringSet()
            {

            }

            /// <summary>
            /// Returned by Get for unknown names. It is one shared instance and is never added to
            /// the combo box, so a lookup miss never matches a list item.
            /// </summary>
            static private DevString EMPTY = new DevString() { Name = "", Baud = new int[] { } };

            private const string SPLITDEV = ";";
            private const string SPLITBAUD = ",";
            /// <summary>
            /// Writes "name,defbaud;" for each entry, e.g. COM3 at 115200 gives "COM3,115200;".
            /// </summary>
            public string SaveToString()
            {
                var sb = new StringBuilder();
                foreach (var d in _data.Values)
                {
                    sb.Append(d.Name);
                    sb.Append(SPLITBAUD);
                    sb.Append(d.DefBaud.ToString());
                    sb.Append(SPLITDEV);
                }
                return sb.ToString();
            }
            /// <summary>
            /// Parses the SaveToString format. Only pieces that split into exactly two parts are
            /// used, so an empty string changes nothing. A known name only gets its DefBaud
            /// updated. An unknown name is added with an empty Baud array, but it is not put into
            /// the combo box.
            /// </summary>
            public void RestoreFromString(string s)
            {
                string[] devs = s.Trim(SPLITDEV.ToCharArray()).Split(SPLITDEV.ToCharArray());
                foreach (var dev in devs)
                {
                    var b = dev.Trim(SPLITBAUD.ToCharArray()).Split(SPLITBAUD.ToCharArray());
                    if (b.Length == 2)
                    {
                        int t;
                        // If parsing fails, t stays 0, so a malformed baud is stored as 0.
                        int.TryParse(b[1], out t);
                        if (_data.Keys.Contains(b[0]))
                        {
                            _data[b[0]].DefBaud = t;
                        }
                        else
                        {
                            _data[b[0]] = new DevString()
                            {
                                Name = b[0],
                                Baud = new int[] { },
                                DefBaud = t
                            };
                        }
                    }
                }
            }
            public void Add(DevString d)
            {
                _data[d.Name] = d;
            }
            public DevString Get(string name)
            {
                if (!_data.Keys.Contains(name))
                {
                    return EMPTY;
                }
                return _data[name];
            }
        }

        string _fwverprefix;

        public ConnectControl()
        {
            InitializeComponent();
            // Captures the header text once, so UpdateInterface can rebuild it as prefix plus
            // version instead of appending to it on each call.
            _fwverprefix = cFWBox.Header.ToString() + " ";
        }

        public void Connect(Core core)
        {
            _core = core;
            UpdateInterface();
        }


        private void cButtonConnectFW_Click(object sender, RoutedEventArgs e)
        {
            FWConnectPressed();
        }

        private void cComboBoxSerialPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the name under SelectedCom. Init reads LastSelectedCom when it picks the
            // initial port.
            Properties.Settings.Default.SelectedCom = SerialPortName;
            UpdateInterface();
        }

        public string SerialPortName
        {
            get
            {
                // With no items this returns null. With items it returns the selected entry's
                // Name.
                if (cComboBoxSerialPorts.Items.Count > 0)
                {
                    return cComboBoxSerialPorts.SelectedItem.ToString();
                }
                return null;
            }
        }

        public void Init()
        {
            //try to load all boards information - sensors and thinks
            if (!_core.LoadBoards())
            {
                // If the boards cannot be loaded, the sensor-setup button is enabled so the user
                // can run that setup.
                cButtonIint.IsEnabled = true;
            }

            UpdateCfgs(false);
            DevString ds;
            using (ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
            {
                // The OS port names are matched against device captions, so only ports whose
                // device caption starts with "USB" get listed.
                var ports = SerialPort.GetPortNames();

                foreach (ManagementObject queryObj in searcher.Get())
                {

                    var caption = queryObj["Caption"].ToString();
                    if (caption.StartsWith("USB"))
                    {

                        foreach (var port in ports)
                        {
                            // The closing parenthesis keeps a short name from matching a longer
                            // one. For example, "COM1)" does not occur in "USB Serial (COM12)".
                            if (caption.Contains(port + ")"))
                            {

                                // One entry per port; the list holds the same entries, so the
                                // saved port below is found in it.
                                ds = new DevString() { Name = port };
                                cComboBoxSerialPorts.Items.Add(ds);
                                _devstr.Add(ds);
                                break;
                            }
                        }

                    }
                }
            }
            _devstr.RestoreFromString(Properties.Settings.Default.DefStringBaud);

            if (cComboBoxSerialPorts.Items.Count > 0)
            {
                // Contains compares object references, so this is true only when the saved name
                // resolves to an instance that Init added above. A miss returns EMPTY, and a name
                // added only by RestoreFromString is not in the list; both fall back to the first
                // port.
                if (cComboBoxSerialPorts.Items.Contains(_devstr.Get(Properties.Settings.Default.LastSelectedCom)))
                {
                    cComboBoxSerialPorts.SelectedItem = _devstr.Get(Properties.Settings.Default.LastSelectedCom);
                }
                else
                {
                    cComboBoxSerialPorts.SelectedIndex = 0;
                }

                // Firmware connect is offered only when at least one USB port was found.
                _core.FW.CanBeOpened = true;
            }
            else
            {
                _core.FW.CanBeOpened = false;
            }

            UpdateInterface();
        }

        public void UpdateInterface()
        {
            cButtonConnectFW.Content = _core.FW.IsOpened ? "Disconnect" : "Connect";
            cButtonConnectFW.IsEnabled = _core.FW.CanBeOpened;

            cFWBox.Header = _fwverprefix + _core.FW.VersionStr;

            // The port can be changed only while the firmware link can be opened and is not open
            // yet.
            cComboBoxSerialPorts.IsEnabled = (_core.FW.CanBeOpened == true) && (_core.FW.IsOpened == false);
            // Passes false to Core on every interface refresh.
            _core.firmwareAlreadyLoaded(false);
        }

        /// <summary>
        /// Throws away all existing board controls and creates new ones sorted by Id, each calling
        /// back into UpdateBoardCfgControlProc. References to earlier controls no longer refer to
        /// the shown list.
        /// </summary>
        public void UpdateCfgs(bool issave)
        {
            cBoardsBox.Children.Clear();

            var view = from c in _core.Cfgs
                       orderby c.Id
                       select c;

            foreach (var cfg in view)
            {
                BoardCfgControl cc = new BoardCfgControl(_core.FW, cfg, UpdateBoardCfgControlProc);
                cBoardsBox.Children.Add(cc);
            }

            if (issave)
            {
                _core.Cfgs.Save();
            }
        }

        /// <summary>
        /// Dispatches an action as if it came from that board's control. The control is found by
        /// comparing its Cfg with == against the given configuration.
        /// </summary>
        public void BoardAction(BoardCfgControl.UpdateBoardCfgControlAction a, BoardCfg cfg)
        {
            BoardCfgControl c = null;
            foreach (BoardCfgControl bc in cBoardsBox.Children)
            {
                if (bc.Cfg == cfg)
                {
                    c = bc;
                    break;
                }
            }
            if (c == null)
            {
                _core.Log.WriteLine("Board '" + cfg.Id + "' not found in the list");
                return;
            }
            UpdateBoardCfgControlProc(c, a, cfg);
        }

        private void UpdateBoardCfgControlProc(BoardCfgControl sender, BoardCfgControl.UpdateBoardCfgControlAction a, BoardCfg cfg)
        {
            switch (a)
            {
                // When a driver is present, the start and connect delegates are called before
                // removal. The board list is then rebuilt and the configurations saved.
                case BoardCfgControl.UpdateBoardCfgControlAction.Delete:
                    if (cfg.Drv != null)
                    {
                        BoardStartPressed(cfg);
                        BoardConnectPressed(cfg);
                        sender.UpdateControls();
                    }
                    _core.Cfgs.Remove(cfg);
                    UpdateCfgs(true);

                    break;
                // The connect delegate runs first, so the Drv check afterwards sees the state
                // after the toggle.
                case BoardCfgControl.UpdateBoardCfgControlAction.OpenClose:
                    BoardConnectPressed(cfg);
                    if (cfg.Drv != null)
                    {
                        lblSelectedInfo.Content = "Operating Mode = " + cfg.Drv.GetSettings().ModeOfOperation.ToString() +
                                                  "\r\nSampling Rate = " + cfg.Drv.GetSettings().SamplingRateSelected +
                                                  " Samples/Sec\r\nRange = " + cfg.Drv.GetSettings().FSRSelected + " mm";
                        // With stationary-target rejection on, the selected range is passed to
                        // Core; otherwise 0 is passed.
                        if (cfg.Drv.GetSettings().StationaryTargetReject == true)
                        {
                            _core.setStationaryTarget(cfg.sensorNumber, cfg.Drv.GetSettings().FSRSelected);
                        }
                        else
                        {
                            _core.setStationaryTarget(cfg.sensorNumber, 0);
                        }
                        if (cfg.Drv.GetSettings().ThresholdSupported)
                        {
                            btnThreshold.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            btnThreshold.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        lblSelectedInfo.Content = "";
                        btnThreshold.Visibility = Visibility.Hidden;
                    }
                    sender.UpdateControls();
                    break;
                // Start and Stop both call BoardStartPressed, so the handler decides which
                // applies.
                case BoardCfgControl.UpdateBoardCfgControlAction.Start:
                    BoardStartPressed(cfg);
                    sender.UpdateControls();
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.Stop:
                    BoardStartPressed(cfg);
                    sender.UpdateControls();
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.Resume:
                    BoardResumePressed(cfg);
                    sender.UpdateControls();
                    break;
                case BoardCfgControl.UpdateBoardCfgControlAction.Power:
                    BoardPowerPressed(cfg);
                    sender.UpdateControls();
                    break;
                // The board list is rebuilt and saved only when the dialog returns true.
                case BoardCfgControl.UpdateBoardCfgControlAction.Settings:
                    ConnectControlCfgWindow cfgWindow = new ConnectControlCfgWindow();
                    cfgWindow.Set(cfg, _core.Cfgs, _core.Log);
                    if (cfgWindow.ShowDialog() == true)
                    {
                        UpdateCfgs(true);
                    }
                    sender.UpdateControls();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates no configuration itself; it rebuilds the board list from _core.Cfgs and saves
        /// it.
        /// </summary>
        private void cButtonAddConfiguration_Click(object sender, RoutedEventArgs e)
        {
            UpdateCfgs(true);
        }

        private void cButtonFlash_Click(object sender, RoutedEventArgs e)
        {
            // Flash firmwre !!!
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // The connect button is enabled only when Flash reports success; the wait cursor
            // covers the whole call.
            if (_core.Flash())
            {
                cButtonConnectFW.IsEnabled = true;
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void cButtonReset_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            _core.Reset();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Sensor setup runs in a modal dialog. Only an accepted dialog rebuilds and saves the
        /// board list.
        /// </summary>
        private void cButtonIint_Click(object sender, RoutedEventArgs e)
        {
            ConfigSensors csw = new ConfigSensors(_core);
            _core.firmwareAlreadyLoaded(false);
            if (csw.ShowDialog() == true)
            {
                UpdateCfgs(true);
            }
            else
            {
                return;
            }
        }

        private void Set(BoardInfoCollection boards, BoardCfgCollection cfgs, ILogger log)
        {
            dictOfSensor.Clear();
            foreach (SensorInfo sensor in boards)
            {
                // Dictionary.Add throws if two sensors share a ClassName.
                dictOfSensor.Add(sensor.ClassName, sensor);
            }
        }

        private void txtRangeMM_Leave(object sender, EventArgs e)
        {
            int sensorNum;
            int rangeMM;
            // Core is updated only when both the range and the sensor number parse as integers;
            // otherwise the edit is ignored.
            if (Int32.TryParse(txtRangeMM.Text, out rangeMM))
            {
                if (Int32.TryParse(txtSensorNumber.Text, out sensorNum))
                {
                    _core.setStationaryTarget(sensorNum, rangeMM);
                }
            }
        }

        private void btnThreshold_Click(object sender, RoutedEventArgs e)
        {

            // Only the character at index 7 of the content id is read, so ids above 9 cannot be
            // selected. For example, if that character is '4', the id is 4. A shorter string or a
            // non-digit there throws.
            int id = Convert.ToInt32(GetCurrentContentId()[7].ToString());
            var cfg = _core.Cfgs.Find(id);
            int sensorNumber = cfg.sensorNumber;
            ushort[] threshold = cfg.Drv.ThresholdSetting;

            int k = 0;
            // With no stored thresholds, 12 defaults are built as six pairs: the first of each
            // pair is 50, 100 … 300, and the second is always 100.
            if (threshold == null)
            {
                threshold = new ushort[12];
                for (int i = 0; i < 6; i++)
                {
                    threshold[k] = (ushort)((i + 1) * 50);
                    threshold[k + 1] = 100;
                    k += 2;
                }
            }

            ThresholdSetting tw = new ThresholdSetting();
            // The range comes from cfg.Settings, while the other values come from the driver's
            // settings.
            tw.setFSR(cfg.Settings.FSRSelected);
            tw.setIqSize(cfg.Drv.GetSettings().IQSize);
            tw.setFrequency(cfg.Drv.GetSettings().Frequency);
            tw.setSensorId(sensorNumber);
            tw.setThreshhold(threshold);
            tw.isSTR(cfg.Drv.GetSettings().StationaryTargetReject);
            tw.ShowDialog();
            // The dialog's result is read back whatever ShowDialog returns, then stored on the
            // driver and sent to Core.
            cfg.Drv.ThresholdSetting = tw.ThresholSelected;
            _core.setThresholdValues(sensorNumber, cfg.Drv.ThresholdSetting);
        }
    }
}
