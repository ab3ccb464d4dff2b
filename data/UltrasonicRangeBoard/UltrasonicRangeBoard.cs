/*
 * Drives one ultrasonic range board. CreateSettings fixes its options and defaults before the
 * instance exists. Init hands firmware sizes and images to SFD. Open builds the data buffer and
 * the range, amplitude, table and optional A-scan tabs. Start, Stop and Resume only switch that
 * buffer, so they rely on Open having run. Each Loop drains the buffer, cuts it into frames of one
 * fixed length and sends each frame's values to the tabs Open created. The two PROC_ methods write
 * board readings to the log when called.
 */
using System;
using System.Text;

namespace BrimeLor.Boards
{
    /// <summary>
    /// Driver of the ultrasonic range board, compiled at run time by BoardPlugin (C# 5, no LINQ).
    /// Each frame of the data buffer is four little-endian Int32 values, frame number, range in mm,
    /// amplitude and A-scan count, followed by that many A-scan samples.
    /// </summary>
    [Version(1, 0, 0)]
    public class UltrasonicRangeBoard : BoardBase
    {
        /// <summary>
        /// Capacity in bytes that Open asks of the buffering feature.
        /// </summary>
        private const int BUFFERSIZE = 32768;
        /// <summary>
        /// Four Int32 header fields of four bytes each; A-scan samples start at this offset.
        /// </summary>
        private const int HEADERSIZE = 16;
        /// <summary>
        /// FIRMWARESIZE and FIRMWAREINITSIZE are each both the size reported to SFD and the length
        /// of the array allocated in Init.
        /// </summary>
        private const int FIRMWARESIZE = 2048;
        private const int FIRMWAREINITSIZE = 256;
        private const int FIRMWAREINITADDRESS = 0x50;

        /// <summary>
        /// Set in Open; any of them may be null, and Loop checks each one before adding to it.
        /// </summary>
        private ISensorDataReciver _range;
        private ISensorDataReciver _amplitude;
        private ISensorDataReciver _ascan;
        private ISensorDataReciver _table;

        public UltrasonicRangeBoard()
            : base(CreateSettings())
        {
        }

        /// <summary>
        /// Static because it runs as the base constructor's argument, before this instance exists.
        /// Each selected value is one of its option list: FSR 2000, short-range FSR 500 and
        /// sampling rate 50.
        /// </summary>
        private static SettingsBase CreateSettings()
        {
            SettingsBase s = new SettingsBase("Ultrasonic Range Board");
            s.SensorMode_Options = new SensorMode[] { SensorMode.Normal, SensorMode.ShortRange, SensorMode.Narrow_FOV, SensorMode.Narrow_FOV_SR };
            s.SensorOperating_Options = new SensorOperationType[] { SensorOperationType.Inactive, SensorOperationType.TxRx, SensorOperationType.Tx, SensorOperationType.Rx };
            s.FSR_Options = new int[] { 1000, 2000, 4000, 6000 };
            s.FSRSR_Options = new int[] { 250, 500, 1000 };
            s.SamplingRate_Options = new int[] { 10, 20, 50, 100 };
            s.ASCAN_SamplingRate_Options = new int[] { 10, 20 };
            s.Interface = DLLInterfaceId.I2C;
            s.SensorModel = 1;
            s.ModeOfOperation = SensorMode.Normal;
            s.OperatingType = SensorOperationType.TxRx;
            s.FSRSelected = 2000;
            s.FSRSRSelected = 500;
            s.SamplingRateSelected = 50;
            // 64 A-scan samples; 40 kHz gives the 34 mm range step ThresholdSetting shows.
            s.IQSize = 64;
            s.Frequency = 40000;
            s.STRSupported = true;
            s.ThresholdSupported = true;
            return s;
        }

        /// <summary>
        /// The sensor firmware cannot be shipped: blank images of the declared sizes stand in.
        /// </summary>
        public override void Init()
        {
            // Each size is passed before its array, and both come from one constant, so size and
            // array length cannot disagree.
            SFD.setFirmwareSize(FIRMWARESIZE);
            SFD.setSensorFirmware(new byte[FIRMWARESIZE]);
            SFD.setfimrwareInitsize(FIRMWAREINITSIZE);
            SFD.setfirmwareInit(new byte[FIRMWAREINITSIZE]);
            SFD.setfimrwareInitAddres(FIRMWAREINITADDRESS);
        }

        public override bool Open()
        {
            // Buff is expected to be set by this call; Open reports success only if it is not
            // null.
            CreateBufferingFeature(BUFFERSIZE);
            _range = Show.CreatePlot(this, new SensorDataFormat("range", new string[] { "Range (mm)" }));
            _amplitude = Show.CreatePlot(this, new SensorDataFormat("amplitude", new string[] { "Amplitude" }));
            _table = Show.CreateTable(this, new SensorDataFormat("table", new string[] { "Range (mm)", "Amplitude" }));
            // Cleared first so that a reopen with A-scan switched off does not keep the tab from
            // an earlier Open.
            _ascan = null;
            if (GetSettings().GetAscan)
                _ascan = Show.CreatePlot(this, new SensorDataFormat("ascan", new string[] { "A-Scan" }));
            return Buff != null;
        }

        public override bool Start()
        {
            // Start, Stop and Resume use Buff without a null check, so they need a successful Open
            // first.
            return Buff.Enable();
        }

        public override bool Stop()
        {
            return Buff.Disable();
        }

        public override bool Resume()
        {
            return Buff.Resume();
        }

        public override bool Close()
        {
            // Close may follow a failed Open, hence the null check before the buffer is switched
            // off.
            if (Buff != null)
                Buff.Disable();
            return base.Close();
        }

        /// <summary>
        /// Hands every frame waiting in the data buffer to the plots. False when the buffer cannot
        /// be read.
        /// </summary>
        public override bool Loop()
        {
            // Null means the read failed, and Loop stops with false; an empty array only means
            // that no frame has arrived yet.
            byte[] data = Buff.Get();
            if (data == null)
                return false;
            if (data.Length == 0)
                return true;

            // Settings fix the frame length. With A-scan on and IQSize 64, a frame is 16 + 64 * 4
            // = 272 bytes; with it off, 16. The sample count comes from IQSize, not from the count
            // field of the header.
            int points = GetSettings().GetAscan ? GetSettings().IQSize : 0;
            DataChunks frames = new DataChunks(data, HEADERSIZE + points * 4);
            // When the data does not split into frames of that length, nothing is shown and Loop
            // returns false.
            if (!frames.IsValid)
            {
                Log.WriteLine("Sensor #" + SensorId + ": frame size error");
                return false;
            }
            foreach (byte[] frame in frames.Data)
            {
                // Header fields are read at offsets 0, 4 and 8; the frame number n tags every
                // record made from this frame.
                long n = ByteConvert.ToInt(frame, 0, 4).Value;
                long range = ByteConvert.ToInt(frame, 4, 4).Value;
                long amplitude = ByteConvert.ToInt(frame, 8, 4).Value;
                if (_range != null)
                    _range.Add(new SensorData(n, range));
                if (_amplitude != null)
                    _amplitude.Add(new SensorData(n, amplitude));
                if (_table != null)
                    _table.Add(new SensorData(n, range, amplitude));
                if (_ascan != null)
                {
                    // Sample i sits at 16 + i * 4, so in a 272-byte frame the last of 64 samples
                    // ends at byte 272.
                    float[] scan = new float[points];
                    for (int i = 0; i < points; i++)
                        scan[i] = ByteConvert.ToInt(frame, HEADERSIZE + i * 4, 4).Value;
                    _ascan.Add(new SensorData(n, scan));
                }
            }
            return true;
        }

        [Description("Reads the board's supply currents into the log")]
        public void PROC_Read_Power()
        {
            // Five 4-byte buffers that ReadPower fills; on failure only the error line is logged.
            byte[] iddio = new byte[4], pd = new byte[4], iddcombo = new byte[4], iddxl = new byte[4], iddg = new byte[4];
            if (!ReadPower(iddio, pd, iddcombo, iddxl, iddg))
            {
                Log.WriteLine("Sensor #" + SensorId + ": power read error");
                return;
            }
            // BitConverter reads each value in the machine's byte order.
            Log.WriteLine(string.Format("Sensor #{0} power: IDDIO={1} PD={2} IDDCOMBO={3} IDDXL={4} IDDG={5}", SensorId,
                BitConverter.ToInt32(iddio, 0), BitConverter.ToInt32(pd, 0), BitConverter.ToInt32(iddcombo, 0),
                BitConverter.ToInt32(iddxl, 0), BitConverter.ToInt32(iddg, 0)));
        }

        [Description("Reads the sensor's information into the log")]
        public void PROC_Sensor_Info()
        {
            byte[] info = GetSensorInfo();
            if (info == null)
            {
                Log.WriteLine("Sensor #" + SensorId + ": sensor info error");
                return;
            }
            // The whole array is decoded as ASCII, so any byte above 127 appears as '?'.
            Log.WriteLine("Sensor #" + SensorId + " info: " + Encoding.ASCII.GetString(info));
        }
    }
}
