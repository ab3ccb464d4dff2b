/*
 * Drives the firmware link through Core and the ToolsDLL singleton: opening on the selected port,
 * closing, and reporting a failed call. Every test shares ToolsDLL.Instance and the saved
 * settings, so these tests run serially. Each test that opens the link closes it again, and the
 * next test starts with the link down.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace BrimeLor.Tests
{
    /// <summary>
    /// With parallel runs turned off, two test classes cannot open and close the one ToolsDLL
    /// instance at the same time.
    /// </summary>
    [CollectionDefinition("ToolsDLL", DisableParallelization = true)]
    public class ToolsDLLCollection
    {
    }

    [Collection("ToolsDLL")]
    public class FirmwareLinkTests
    {
        readonly TestLogger _log = new TestLogger();

        Core OpenCore()
        {
            // The port to open comes from the SelectedCom setting, so it is set before the Core is
            // built.
            Properties.Settings.Default.SelectedCom = "COM3";
            var core = new Core(_log, _log, ToolsDLL.Instance, new TestVisualizer());
            Assert.True(core.FWOpen());
            return core;
        }

        [Fact]
        public void FWOpenConnectsAndFWCloseCloses()
        {
            var core = OpenCore();
            Assert.True(core.FW.IsOpened);
            // The version is kept as the hex string "010B07" and logged as 1.11.7; a later test
            // reads the same version from Get as 0x010B07.
            Assert.Equal("010B07", core.FW.VersionStr);
            Assert.True(_log.Has("FW Version = 1.11.7"));
            Assert.Equal("COM3", Properties.Settings.Default.LastConnectedCom);

            Assert.True(core.FWClose());
            Assert.False(core.FW.IsOpened);
            // A second FWClose on a closed link still returns true, and CheckFWStatus reports no
            // error after a normal close.
            Assert.True(core.FWClose());
            Assert.True(core.CheckFWStatus());
        }

        [Fact]
        public void PortThatCannotBeOpenedFails()
        {
            Properties.Settings.Default.SelectedCom = string.Empty;
            var fw = new FirmwareInfo(ToolsDLL.Instance, _log, _log);
            Assert.False(fw.Open());
            Assert.True(_log.Has("FW open error"));
            Assert.Equal(string.Empty, Properties.Settings.Default.LastConnectedCom);
            // A failed open leaves the singleton stopped, so the next test does not inherit a
            // half-open link.
            Assert.False(ToolsDLL.Instance.IsRunning);
        }

        [Fact]
        public void RunWhileNotRunningFails()
        {
            Assert.False(ToolsDLL.Instance.IsRunning);
            var f = ToolsDLL.Instance.Run("Get", (int)DLLParamId.FWVERSION);
            Assert.True(f.IsError);
            Assert.Null(ToolsDLL.Instance.Get(DLLParamId.FWVERSION));
        }

        [Fact]
        public void CallThatThrowsStopsTheLink()
        {
            var core = OpenCore();
            // ReadReg throws inside the driver, and that error shuts down the whole link instead
            // of failing only this call.
            var f = ToolsDLL.Instance.Run("ReadReg", 0);
            f.WaitTillFinished();
            Assert.True(f.IsError);

            // The stop is reported once. The first CheckFWStatus returns false and keeps the
            // failing call in LastErrorDLLFunc, and the next one returns true with the link
            // closed.
            Assert.False(core.CheckFWStatus());
            Assert.Equal("ReadReg", core.DLL.LastErrorDLLFunc.Name);
            Assert.False(core.FW.IsOpened);
            Assert.True(core.CheckFWStatus());
        }

        [Fact]
        public void UnknownOrDisabledCallFailsWithoutStoppingTheLink()
        {
            var core = OpenCore();
            try
            {
                var unknown = ToolsDLL.Instance.Run("NoSuchCall");
                unknown.WaitTillFinished();
                // A DLLFunc built by hand and passed to Run fails, as an unknown name does.
                // Neither failure closes the link, because the later Get still returns the
                // version.
                var disabled = new DLLFunc("Get", new object[] { (int)DLLParamId.FWVERSION });
                ToolsDLL.Instance.Run(disabled);
                disabled.WaitTillFinished();

                Assert.True(unknown.IsError);
                Assert.True(disabled.IsError);
                Assert.True(core.CheckFWStatus());
                Assert.Equal(0x010B07, ToolsDLL.Instance.Get(DLLParamId.FWVERSION));
            }
            finally
            {
                core.FWClose();
            }
        }

        [Fact]
        public void DriverCallsReachTheDevice()
        {
            var core = OpenCore();
            var dll = ToolsDLL.Instance;
            try
            {
                Assert.True(dll.Set(DLLParamId.RESET));
                Assert.True(dll.PutRegByte(1, 0x10, 0xA5));
                Assert.True(dll.PutRegByte(1, 0x11, 0x3C));
                Assert.Equal((byte)0xA5, dll.GetRegByte(1, 0x10));
                Assert.Equal(new byte[] { 0xA5, 0x3C }, dll.GetRegData(1, 0x10, 2));

                Assert.True(dll.PutRawData(2, new byte[] { 1, 2, 3 }, 3));
                Assert.Equal(new byte[] { 1, 2, 3 }, dll.GetRawData(2, 3));

                // Five separate 4-byte buffers receive the power readings; only the first is
                // checked, read as an Int32 with BitConverter.
                byte[][] power = Enumerable.Range(0, 5).Select(i => new byte[4]).ToArray();
                Assert.Equal(0, dll.GetPowerData(0, power[0], power[1], power[2], power[3], power[4]));
                Assert.True(System.BitConverter.ToInt32(power[0], 0) > 0);

                Assert.Equal(new[] { "COM3" }, dll.EnumerateDLLDevices());
            }
            finally
            {
                core.FWClose();
            }
        }
    }
}
