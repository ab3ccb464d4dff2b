/*
 * Connects the application to the firmware DLL and to its sensor boards. It loads board
 * definitions from disk, opens and closes the firmware link through FirmwareInfo, and brings each
 * configured board up or down through its driver. FWOpen clears the firmware-loaded flag, so the
 * next BoardConnect downloads firmware and later boards on the same link skip it.
 * _isdllsupposetobeopened records that the link should be up, and CheckFWStatus compares it with
 * the DLL to tear everything down once the link has dropped. Close and FWClose disconnect every
 * board before closing the link. Flash and Reset run batch scripts kept beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Reflection;

namespace BrimeLor
{
    public class Core
    {
        private const string ATMELFWFILENAME = "BrimeLor_Firmware.elf";
        private const string NUCLEODRIVENAMEPREFIX = "NODE_F411";

        FirmwareInfo _fw;
        /// <summary>
        /// Board definitions found on disk; LoadBoards builds _cfgs from them.
        /// </summary>
        BoardInfoCollection _boards;
        BoardCfgCollection _cfgs;

        ILogger _log;
        ToolsDLL _dll;
        IAutoProcessor _ap;
        IDataVisualizer _viz;

        /// <summary>
        /// True from a successful FWOpen until FWClose; while it is set, CheckFWStatus treats a
        /// stopped DLL as a dropped link.
        /// </summary>
        bool _isdllsupposetobeopened;
        /// <summary>
        /// Set once firmware has gone down on the current link; BoardConnect skips the download
        /// while it is true.
        /// </summary>
        bool firmwareLoaded;
       
        /// <summary>
        /// FirmwareInfo gets the same DLL, logger and auto-processor, so opening or closing it acts
        /// on the ToolsDLL that the board methods use.
        /// </summary>
        public Core(ILogger log, IAutoProcessor ap, ToolsDLL dll, IDataVisualizer viz)
        {
            _log = log;
            _ap = ap;
            _dll = dll;
            _viz = viz;
            _fw = new FirmwareInfo(_dll, _log, _ap);

            _boards = new BoardInfoCollection();
            _cfgs = new BoardCfgCollection();
            
            firmwareLoaded = false;
            _isdllsupposetobeopened = false;
        }

        public BoardInfoCollection Boards
        {
            get { return _boards; }
        }

        public BoardCfgCollection Cfgs
        {
            get { return _cfgs; }
        }

        public ToolsDLL DLL
        {
            get { return _dll; }
        }

        public FirmwareInfo FW
        {
            get { return _fw; }
        }

        public ILogger Log
        {
            get { return _log; }
        }

        /// <summary>
        /// Yields the same collection as Cfgs, typed as a plain sequence of BoardCfg.
        /// </summary>
        public IEnumerable<BoardCfg> ActiveCfgs
        {
            get { return _cfgs; }
        }

        /// <summary>
        /// Every error is logged with an ERROR: prefix. A fatal one first shows a modal box, so its
        /// log line is written only after the user dismisses the box.
        /// </summary>
        public void Error(string text, bool isfatal = false)
        {
            if (isfatal)
            {
                MessageBox.Show(text, "Core error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            _log.WriteLine("ERROR: " + text);
        }

        public bool Init()
        {
            // Upgrade copies settings kept by a previous build of the app. Only when IsFirstTime
            // is still true after that are defaults applied and the flag saved as false, so this
            // block runs once.
            if (Properties.Settings.Default.IsFirstTime)
            {
                Properties.Settings.Default.Upgrade();
                if (Properties.Settings.Default.IsFirstTime)
                {
                    SetSettingsDefaults();
                    Properties.Settings.Default.IsFirstTime = false;
                    Properties.Settings.Default.Save();
                }
            }

            // Always reports success; exceptions from the settings calls are not caught here.
            return true;
        }

        private void SetSettingsDefaults()
        {
        }

        public bool LoadBoards()
        {
            bool result;
            try
            {
                // Cleared first so that repeated calls don't pile up duplicate definitions.
                _boards.Clear();
                // Definitions from all three relative locations end up in the one collection.
                _boards.LoadDir(string.Empty, _log);
                _boards.LoadDir("data", _log);
                _boards.LoadDir(Path.Combine("..", "data"), _log);

                // An empty result is turned into an exception so that it is logged and reported as
                // false, like any other load failure.
                if (_boards.IsEmpty)
                    throw new Exception("No sensor definition found");
                _log.WriteLine(string.Format("{0} sensor definitions found", _boards.Length));
                result = true;
            }
            catch (Exception e)
            {
                _log.WriteLine(e.Message);
                result = false;
            }
            // Runs on failure as well, so configurations are loaded against whatever definitions
            // were found, possibly none.
            _cfgs.Load(_boards, _log);
            return result;

        }

        public void Close()
        {
            // Boards are disconnected while the DLL is still open, so each sensor can be closed
            // through it.
            foreach (BoardCfg cfg in _cfgs)
            {
                BoardDisconnect(cfg);
            }

            Properties.Settings.Default.Save();
            _dll.Close();
        }

        public void Resume(BoardCfg cfg)
        {
            // The driver is called before the flags change; if it throws, IsRunning and IsPaused
            // keep their old values.
            cfg.Drv.Resume();
            cfg.IsRunning = true;
            cfg.IsPaused = false;

            _log.WriteLine("Logging '" + cfg.Id + "' resumed");
        }

        public void Start(BoardCfg cfg)
        {
            cfg.Drv.Start();
            cfg.IsRunning = true;

            _log.WriteLine("Logging '" + cfg.Id + "' started");

        }

        /// <summary>
        /// Stopping marks the board as paused rather than idle, and Resume clears that mark again.
        /// </summary>
        public  void Stop(BoardCfg cfg)
        {
            
            cfg.Drv.Stop();
            cfg.IsRunning = false;
            cfg.IsPaused = true;

            _log.WriteLine("Logging '" + cfg.Id + "' paused");

        }

        public void ReadPower(BoardCfg cfg)
        {
           
            // Five 4-byte buffers, one per power channel, each read back as an Int32 in the
            // platform byte order. On little-endian Windows the bytes 10 00 00 00 give 16.
            byte[][] data = new byte[5][];
            int[] Val=new int[5];

           for(int i=0;i<5;i++)
               data[i]=new byte[4];
            
            _log.WriteLine("Starting Power Measurement Tests...");
            // Channel 0 is always requested; the buffers map in order to IDDIO, PD, IDDCOMBO,
            // IDDXL and IDDG in the log line below.
            _dll.GetPowerData(0, data[0], data[1], data[2], data[3], data[4]);
            System.Threading.Thread.Sleep(50);
         
            for(int i=0;i<5;i++){
                Val[i] = BitConverter.ToInt32(data[i], 0);
            }
            _log.WriteLine(string.Format("Power: IDDIO={0} PD={1} IDDCOMBO={2} IDDXL={3} IDDG={4}", Val[0], Val[1], Val[2], Val[3], Val[4]));

            _log.WriteLine("Measuring '" + cfg.Id + "' power started");

        }

        /// <summary>
        /// BoardConnect downloads firmware only while this flag is false; FWOpen passes false so
        /// that each new link gets a download.
        /// </summary>
        public void firmwareAlreadyLoaded(bool fwl)
        {
            firmwareLoaded = fwl;
        }
        
        /// <summary>
        /// Order: create driver, clone properties, InitBase then Init, load firmware, open sensor,
        /// connect, run open script, start, send thresholds. On any failure a sensor already
        /// opened is closed with its driver, Drv is cleared, IsRunning is false and a fatal error
        /// box is shown.
        /// </summary>
        public bool BoardConnect(BoardCfg cfg)
        {
            
            bool opened = false;
            try
            {
                cfg.Drv = BoardPlugin.Create(cfg.Info.FullClassFiles, cfg.Info.ClassName, _log);
                if (cfg.Drv == null)
                    throw new Exception("'" + cfg.Id + "' sensor driver create error");

                cfg.CloneProperties();

                cfg.Drv.InitBase();
                cfg.Drv.Init();


                // The first board to connect on a link downloads the firmware and sets the flag;
                // later boards skip this block.
                if (!firmwareLoaded)
                {
                        bool isshortmode=false;
                        bool isstimgtmode=false;
                        
                        // Short-range and narrow-FOV short-range modes both set the short-mode
                        // flag. Stationary-target-reject sets its own flag, and both flags go to
                        // the detail load together with the A-scan setting.
                        if(cfg.Drv.GetSettings().ModeOfOperation==SensorMode.ShortRange || cfg.Drv.GetSettings().ModeOfOperation==SensorMode.Narrow_FOV_SR)
                        {
                            isshortmode=true;
                        }

                        if(cfg.Drv.GetSettings().ModeOfOperation == SensorMode.StatTgtReject)
                        {
                            isstimgtmode=true;
                        }
                       
                       // The init block is sent before the main firmware image.
                       _dll.loadFirmwareDetail(cfg.Drv.SFD.getfirmwareInit(),cfg.Drv.SFD.getfimrwareInitsize(),cfg.Drv.SFD.getfimrwareInitAddres(),isshortmode,cfg.Drv.GetSettings().GetAscan,isstimgtmode);

                       _dll.loadFirmware(cfg.Drv.SFD.getSensorFirmware(), cfg.Drv.SFD.getFirmwareSize());
                       firmwareLoaded = true;

                }

                int n;
                if(!_dll.OpenSensorEx(cfg.sensorNumber,cfg.Drv.GetSettings().SamplingRateSelected,cfg.Drv.GetSettings().FSRSelected,cfg.operatingType,cfg.Drv.GetSettings().SensorModel, out n))
                    throw new Exception("Open '" + cfg.Id + "' sensor error");

                // A call that succeeds can still put SENSORIDERROR in n, and that is treated as a
                // failure.
                if (n == ToolsDLL.SENSORIDERROR)
                    throw new Exception("FW reports Open '" + cfg.Id + "' sensor error");

                cfg.Drv.SensorId = n;
                // Set only after a valid sensor ID is stored, so the catch closes the sensor only
                // when it was opened. BoardDisconnect reads Drv.SensorId to close it.
                opened = true;
               
                cfg.Drv.Connect(_dll, _log, _viz);
               
                if (!cfg.Drv.Open())
                    throw new Exception("Open '" + cfg.Id + "' sensor script error");
                cfg.Drv.Start();
                cfg.IsRunning = true;
                _log.WriteLine("Logging '" + cfg.Id + "' started");
                // Thresholds go to firmware sensor ID n after Start, and only when the driver
                // holds some.
                if(cfg.Drv.ThresholdSetting!=null)
                    setThresholdValues(n, cfg.Drv.ThresholdSetting);

                return true;
            }
            catch (Exception e)
            {
                if (opened)
                    BoardDisconnect(cfg);
                // Cleared here as well, which covers failures that happen before the sensor was
                // opened.
                cfg.Drv = null;
                cfg.IsRunning = false;

                Error(e.Message, true);
                return false;
            }
        }

        public void BoardDisconnect(BoardCfg cfg)
        {
            // Returns early when the driver is already cleared, so repeated calls do nothing. With
            // the DLL stopped the sensor is not closed in it, but the driver is still closed.
            if (cfg.Drv == null)
                return;

            // The ID is copied before Drv is cleared so the log line can still report it.
            int n = cfg.Drv.SensorId;
            if (_dll.IsRunning)
                _dll.CloseSensorEx(cfg.Drv.SensorId);
            cfg.Drv.Close();

            cfg.IsRunning = false;
            cfg.Drv = null;

            ((ISimpleLogger)Log).WriteLine(string.Format("Sensor #{0} closed", n));
        }
             
        public bool FWOpen()
        {
            // FirmwareInfo.Open returns false when the link is already open, so a second FWOpen
            // also shows the fatal error.
            if (!_fw.Open())
            {
                Error("FW open error", true);
                return false;
            }

            // Firmware must be downloaded again on this new link.
            firmwareAlreadyLoaded(false);
            
            _isdllsupposetobeopened = true;
            return true;
        }

        public bool FWClose()
        {
            // Boards are disconnected while the DLL still runs, so their sensors are closed in it
            // before the link goes.
            foreach (BoardCfg cfg in _cfgs)
            {
                BoardDisconnect(cfg);
            }

            _fw.Close();
            _isdllsupposetobeopened = false;

            return true;
        }

        /// <summary>
        /// Returns false only when the link should be open but the DLL has stopped. It then closes
        /// everything and clears the expectation, so later calls return true until the next FWOpen.
        /// </summary>
        public bool CheckFWStatus()
        {
            if (!_isdllsupposetobeopened)
                return true;

            if (_dll.IsRunning)
                return true;

            FWClose();

            return false;
        }

        /// <summary>
        /// Returns the root of the first drive whose label starts with the prefix and that holds a
        /// DETAILS.TXT, and logs that file's text. Returns null when no drive matches.
        /// </summary>
        private string FindNucleoDrive()
        {
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                string vl;
                try
                {
                    // Reading the label throws for drives that aren't ready; such drives get a
                    // null label and are passed over.
                    vl = di.VolumeLabel;
                }
                catch
                {
                    vl = null;
                }
                if (vl != null && vl.StartsWith(NUCLEODRIVENAMEPREFIX))
                {
                    // The root directory text ends in a separator, so "E:\" becomes
                    // "E:\DETAILS.TXT".
                    string fn = di.RootDirectory + "DETAILS.TXT";
                    if (File.Exists(fn))
                    {
                        _log.WriteLine("Nucleo found at '" + di.Name + "' (" + di.VolumeLabel + ")");
                        _log.WriteLine(File.ReadAllText(fn).Trim(' ', '\r', '\n', '\t'));
                        return di.RootDirectory.ToString();
                    }
                }
            }
            return null;
        }

        public void setStationaryTarget(int sensorid, int range)
        {
            _dll.setStationaryTarget(sensorid, range);
        }

        public void setThresholdValues(int sensorid,UInt16[] Threshold)
        {
            _dll.setThresholdValues(sensorid, Threshold);
        }

        /// <summary>
        /// Runs the flash script from the executable's folder with no window and blocks until it
        /// exits. A missing script or a nonzero exit code is shown as a fatal error and returns
        /// false.
        /// </summary>
        public  bool Flash()
        {
            try
            {
                string ep = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                string fn = Path.Combine(ep, "SS_flash_atmel.bat");
                if (!File.Exists(fn))
                    throw new Exception("Firmware file 'BrimeLor_Firmware.elf' not found.");

                using (Process p = Process.Start(
                    new ProcessStartInfo(fn) {CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = ep }
                    ))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new Exception("Please check Troubleshooting page for Flash Atmel");
                }
                Log.WriteLine("BrimeLor firmware download to Atmel is complete!");

                return true;
            }
            catch (Exception e)
            {
                Error(e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as Flash with the reset script, but failures are only shown,
        /// not returned.
        /// </summary>
        public void Reset()
        {
            try
            {
                string ep = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                string fn = Path.Combine(ep, "SS_reset_atmel.bat");
                if (!File.Exists(fn))
                    throw new Exception("Script file 'SS_reset_atmel.bat' not found.");

                using (Process p = Process.Start(
                    new ProcessStartInfo(fn) {CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = ep }
                    ))
                {
                    p.WaitForExit();

                    if (p.ExitCode != 0)
                        throw new Exception("Please check Troubleshooting page for Reset Atmel");
                }

                Log.WriteLine("Atmel MCU reset is complete!");


            }
            catch (Exception e)
            {
                Error(e.Message, true);
            }
        }
    }
}
