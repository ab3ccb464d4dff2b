/*
 * Opens the serial firmware link through ToolsDLL, sends a reset and reads the packed firmware
 * version, warning when it differs from 1.11.7. It keeps a hex version string for display. Whether
 * the link is open is read from the DLL each time rather than stored, so Open reports its result
 * by checking afterwards that the DLL is running. Any failure during Open closes the link and
 * clears the saved last-connected port.
 */
using System;
using System.Windows.Forms;

namespace BrimeLor
{
    public class FirmwareInfo
    {
        ToolsDLL _dll;
        ILogger _log;
        IAutoProcessor _ap;
        string _version;
        /// <summary>
        /// Expected firmware version; a mismatch only warns.
        /// </summary>
        int MAJOR = 1;
        int MINOR = 11;
        int BUILD = 7;

        public FirmwareInfo(ToolsDLL dll, ILogger log, IAutoProcessor ap)
        {
            _dll = dll;
            _log = log;
            _ap = ap;

            CanBeOpened = false;
        }

        public bool CanBeOpened { get; set; }

        public bool IsOpened
        {
            get
            {
                return _dll != null && _dll.IsRunning;
            }
        }

        public string VersionStr
        {
            get
            {
                return _version;
            }
        }

        public bool Open()
        {
            if (IsOpened)
            {
                _log.WriteLine("FW connection already opened");
                return false;
            }
            try
            {
                
                // The baud rate is forced to 921600 and the selected port is remembered before
                // opening.
                Properties.Settings.Default.SerialBaudRate = 921600;
                Properties.Settings.Default.LastSelectedCom = Properties.Settings.Default.SelectedCom;
                _dll.Open(Properties.Settings.Default.SelectedCom, Properties.Settings.Default.SerialBaudRate, _log, _ap);

                if (!_dll.Set(DLLParamId.RESET, 0))
                    throw new Exception("FW reset error");

                int? v = _dll.Get(DLLParamId.FWVERSION);
                if (v == null)
                    throw new Exception("Connect error");

                // One byte per part: 0x010B07 decodes to 1.11.7.
                int b = v.Value & 0x0FF;
                int n = (v.Value >> 8) & 0x0FF;
                int j = (v.Value >> 16) & 0x0FF;
                _log.WriteLine("FW Version = " + j + "." + n + "." + b);

                if (MAJOR != j || MINOR != n || BUILD != b)
                {
                    _log.WriteLine("FW Version Expected = " + MAJOR + "." + MINOR + "." + BUILD);
                    // The warning box doesn't stop the open, and the link stays up.
                    MessageBox.Show("Please Disconnect and Flash the MCU Firmware");
                }


                // Six hex digits of the raw value; 0x010B07 becomes "010B07".
                _version = string.Format("{0:X06}", v);

                _log.WriteLine("FW opened");

                Properties.Settings.Default.LastConnectedCom = Properties.Settings.Default.LastSelectedCom;
            }
            catch (Exception e)
            {
                Properties.Settings.Default.LastConnectedCom = string.Empty;
                _log.WriteLine("FW open error: " + e.Message);
                Close();
            }



            return IsOpened;
        }

        public void Close()
        {
            _dll.Close();
            _version = string.Empty;
            _log.WriteLine("FW closed");
        }
    }
}
