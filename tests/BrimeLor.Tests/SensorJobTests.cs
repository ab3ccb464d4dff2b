/*
 * Runs the Ultrasonic Range Board driver end to end through Core, the shared ToolsDLL link and a
 * TestVisualizer that keeps every record a driver sends. xUnit builds a fresh instance for each
 * test, so each test gets its own Core, and Dispose closes the link afterwards. Connect opens the
 * link if needed, then adds and connects a configuration. Tick stands in for the UI timer, and
 * Records reads what arrived in a named plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BrimeLor.Tests
{
    /// <summary>
    /// Shares the serial ToolsDLL collection with FirmwareLinkTests because both drive the same
    /// singleton link.
    /// </summary>
    [Collection("ToolsDLL")]
    public class SensorJobTests : IDisposable
    {
        readonly TestLogger _log = new TestLogger();
        readonly TestVisualizer _viz = new TestVisualizer();
        readonly Core _core;

        public SensorJobTests()
        {
            Properties.Settings.Default.SelectedCom = "COM3";
            _core = NewCore();
        }

        public void Dispose()
        {
            _core.FWClose();
        }

        Core NewCore()
        {
            var core = new Core(_log, _log, ToolsDLL.Instance, _viz);
            // A Core built here sees the configurations an earlier Core saved, which is how the
            // save test checks a restore.
            Assert.True(core.LoadBoards());
            return core;
        }

        /// <summary>
        /// A configuration as ConfigSensors.CreateCfg makes it, with the board driver's settings.
        /// </summary>
        BoardCfg CreateCfg(int sensor)
        {
            var info = _core.Boards.Find("Ultrasonic Range Board");
            return new BoardCfg
            {
                Id = info.Name + " " + sensor,
                displayId = "Sensor " + sensor,
                Info = info,
                Settings = BoardPlugin.Create(info.FullClassFiles, info.ClassName, _log).GetSettings(),
                sensorNumber = sensor,
                operatingType = SensorOperationType.TxRx
            };
        }

        BoardCfg Connect(int sensor, int fsr, bool ascan = false)
        {
            if (!_core.FW.IsOpened)
                Assert.True(_core.FWOpen());
            var cfg = CreateCfg(sensor);
            cfg.Settings.FSRSelected = fsr;
            cfg.Settings.GetAscan = ascan;
            // Adding the configuration to Cfgs is what makes Tick loop its driver.
            _core.Cfgs.Add(cfg);
            Assert.True(_core.BoardConnect(cfg));
            return cfg;
        }

        /// <summary>
        /// What MainWindow's timer does every 100 ms.
        /// </summary>
        void Tick(int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                // The link is checked before any driver loops, so a dead link has already closed
                // the sensors when the loop runs.
                Assert.True(_core.CheckFWStatus());
                foreach (var cfg in _core.Cfgs)
                    if (cfg.Drv != null && cfg.IsRunning)
                        Assert.True(cfg.Drv.Loop());
            }
        }

        List<SensorData> Records(BoardCfg cfg, string plot)
        {
            // The key matches TestVisualizer's sensor id plus format name. It works only while the
            // driver's SensorId equals the configured sensor number, as it does in these tests.
            return _viz.Tabs[cfg.sensorNumber + " " + plot].Records;
        }

        [Fact]
        public void ConfigureSensorsIsSavedAndRestored()
        {
            var cfg = CreateCfg(2);
            cfg.Settings.FSRSelected = 4000;
            cfg.Settings.ModeOfOperation = SensorMode.ShortRange;
            cfg.operatingType = SensorOperationType.Rx;
            _core.Cfgs.Add(cfg);
            // A configuration naming a board that was not loaded is saved as well, and on load it
            // must be dropped with a log line.
            _core.Cfgs.Add(new BoardCfg { Id = "Old", Info = new SensorInfo { Name = "Gone board" }, sensorNumber = 3 });
            _core.Cfgs.Save();

            var loaded = NewCore().Cfgs.Single();
            Assert.Equal(cfg.Id, loaded.Id);
            Assert.Equal("Ultrasonic Range Board", loaded.Info.Name);
            Assert.Equal(4000, loaded.Settings.FSRSelected);
            Assert.Equal(SensorMode.ShortRange, loaded.Settings.ModeOfOperation);
            Assert.Equal(SensorOperationType.Rx, loaded.operatingType);
            Assert.True(_log.Has("'Old' dropped"));

            // Removing both and saving again leaves no saved configurations for a Core built in
            // any other test.
            _core.Cfgs.Remove(cfg);
            _core.Cfgs.Remove(_core.Cfgs.Find(3));
            _core.Cfgs.Save();
            Assert.Empty(NewCore().Cfgs);
        }

        [Fact]
        public void OpenSensorsOnOneFirmwareLink()
        {
            int n;
            Assert.True(_core.FWOpen());
            // Called with no sensor connected, OpenSensorEx still returns true but gives back
            // SENSORIDERROR instead of an id; the same happens later for an Inactive sensor.
            Assert.True(ToolsDLL.Instance.OpenSensorEx(0, 50, 2000, SensorOperationType.TxRx, 1, out n));
            Assert.Equal(ToolsDLL.SENSORIDERROR, n);

            var first = Connect(0, 2000);
            var second = Connect(1, 1000);
            Assert.True(first.IsRunning && second.IsRunning);
            Assert.Equal(1, second.Drv.SensorId);
            Assert.Equal(1000, second.Drv.GetSettings().FSRSelected);
            Assert.True(_log.Has("Logging 'Ultrasonic Range Board 1' started"));

            Assert.True(ToolsDLL.Instance.OpenSensorEx(2, 50, 2000, SensorOperationType.Inactive, 1, out n));
            Assert.Equal(ToolsDLL.SENSORIDERROR, n);
        }

        [Fact]
        public void LiveDataFollowsFsrThresholdsAndStationaryTarget()
        {
            var cfg = Connect(0, 1000);
            Tick(12);
            var range = Records(cfg, "range");
            // Each Tick adds five records to each plot, so 12 ticks give 60.
            Assert.Equal(60, range.Count);
            Assert.Equal(60, Records(cfg, "amplitude").Count);
            var table = Records(cfg, "table");
            // Table rows carry the range reading in F0 and the amplitude in F1, with the same
            // timestamps as the range plot.
            Assert.Equal(range.Select(r => r.Timestamp + " " + r.F0), table.Select(r => r.Timestamp + " " + r.F0));
            Assert.Equal(Records(cfg, "amplitude").Select(r => r.F0), table.Select(r => r.F1));
            Assert.False(_viz.Tabs.ContainsKey("0 ascan"));
            Assert.All(range, r => Assert.InRange(r.F0, 1, 1000));
            // The stationary target at 300 mm hides the moving one behind it.
            Assert.Equal(300, range.Max(r => r.F0));

            // Moving the stationary target to 1000 mm, the FSR, uncovers the moving target, so
            // readings above 300 appear.
            _core.setStationaryTarget(cfg.Drv.SensorId, 1000);
            // Records returns the receiver's own list, so clearing it keeps new records collecting
            // in the same list.
            range.Clear();
            Tick(12);
            Assert.True(range.Max(r => r.F0) > 300);

            // With all twelve thresholds at the ushort maximum, 4 ticks give 20 records that all
            // read 0.
            _core.setThresholdValues(cfg.Drv.SensorId, Enumerable.Repeat((ushort)65535, 12).ToArray());
            range.Clear();
            Tick(4);
            Assert.Equal(20, range.Count);
            Assert.All(range, r => Assert.Equal(0, r.F0));
        }

        [Fact]
        public void AScanPlotWhenSet()
        {
            var cfg = Connect(0, 2000, true);
            Tick();
            // GetAscan adds an ascan plot, and one Tick gives 5 records of 64 values each.
            Assert.Equal(5, Records(cfg, "ascan").Count);
            Assert.All(Records(cfg, "ascan"), r => Assert.Equal(64, r.Count));
        }

        [Fact]
        public void StopAndResume()
        {
            var cfg = Connect(0, 2000);
            Tick();
            var range = Records(cfg, "range");
            int before = range.Count;

            _core.Stop(cfg);
            Assert.False(cfg.IsRunning);
            // A stopped sensor keeps its driver, and Loop still succeeds but sends nothing.
            Assert.True(cfg.Drv.Loop());
            Assert.Equal(before, range.Count);

            _core.Resume(cfg);
            Tick();
            Assert.True(range.Count > before);
        }

        [Fact]
        public void CloseSensor()
        {
            var cfg = Connect(0, 2000);
            _core.BoardDisconnect(cfg);
            Assert.Null(cfg.Drv);
            Assert.False(cfg.IsRunning);
            // The second disconnect finds nothing to close, so the close is logged once.
            _core.BoardDisconnect(cfg);
            Assert.Equal(1, _log.Count("Sensor #0 closed"));

            int n;
            Assert.True(ToolsDLL.Instance.OpenSensorEx(2, 50, 2000, SensorOperationType.TxRx, 1, out n));
            Assert.True(ToolsDLL.Instance.CloseSensorEx(n));
            Assert.False(ToolsDLL.Instance.CloseSensorEx(n));
        }

        [Fact]
        public void DeadLinkClosesEverySensor()
        {
            var cfg = Connect(0, 2000);
            // A failing ReadReg brings the link down, and the next status check closes every
            // connected sensor and clears its driver.
            ToolsDLL.Instance.Run("ReadReg", 0).WaitTillFinished();
            Assert.False(_core.CheckFWStatus());
            Assert.Null(cfg.Drv);
            Assert.False(cfg.IsRunning);
            Assert.True(_log.Has("Sensor #0 closed"));
        }

        [Fact]
        public void DriverThatCompilesWithAWarningIsUsed()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WarningDriver.cs");
            // The compiler warns about the unused local but still builds the source, and Create
            // must return the driver instead of treating the warning as a failure.
            System.IO.File.WriteAllText(file, "namespace T { public class W : BrimeLor.BoardBase { public W() : base(new SettingsBase(\"W\")) { int unused; } } }");
            try
            {
                Assert.NotNull(BoardPlugin.Create(new[] { file }, "T.W", _log));
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void QuickRunAndRegisters()
        {
            var cfg = Connect(0, 2000);
            var procs = cfg.Drv.QuickRunData.Get().ToList();
            // Names are sorted because the order in which the procedures come back is not checked.
            Assert.Equal(new[] { "Read_Power", "Sensor_Info" }, procs.Select(p => p.Name).OrderBy(s => s));
            procs.Single(p => p.Name == "Sensor_Info").Proc();
            Assert.True(_log.Has("Sensor #0 info: sensor=0"));

            var regs = new RegsPool();
            regs.Load(cfg.Info.GetFullFileName(cfg.Info.RegsFile));
            // Put and Get look up registers by name in the RegsDB handed over here, so it must be
            // set before either is used.
            cfg.Drv.SetRegsDB(regs.DB);
            Assert.True(cfg.Drv.Put("CTRL", 0xFF));
            // GAIN is 3 bits at bit 1, so writing 5 gives 5 << 1 = 0x0A, the CTRL value expected
            // below; the 0xFF written to CTRL does not survive.
            Assert.True(cfg.Drv.Put("GAIN", 5));
            Assert.Equal(5, cfg.Drv.Get("GAIN"));
            // A bit field is written into a zeroed byte.
            Assert.Equal(0x0A, cfg.Drv.Get("CTRL"));
            Assert.True(cfg.Drv.Put("TX_FREQ", 16000));
            Assert.Equal(16000, cfg.Drv.Get("TX_FREQ"));
            Assert.Equal(16000, cfg.Drv.GetPORV(0x120));
            Assert.False(cfg.Drv.Put("NO_SUCH", 1));
        }

        [Fact]
        public void ReadPowerRunsOnTheBoard()
        {
            var cfg = Connect(0, 2000);
            _core.ReadPower(cfg);
            // ReadPower runs the measurement as a job on the board, logs its start and the five
            // power readings, and leaves the link up.
            Assert.True(_log.Has("Power: IDDIO=155 PD=40 IDDCOMBO=195 IDDXL=40 IDDG=8"));
            Assert.True(_log.Has("Measuring 'Ultrasonic Range Board 0' power started"));
            Assert.True(_core.CheckFWStatus());
        }
    }
}
