/*
 * Base for sensor board drivers: it holds a native tool library, a sensor id, a logger, a
 * visualizer and settings, and turns register reads and writes into calls on that library. Named
 * register fields are looked up in a RegsDB and split into byte or multi-byte accesses. Every
 * byte-level access goes through PrepareBank, which splits the address into a bank and an in-bank
 * register and calls ChangeBank before the library call. Connect must supply the library before
 * any register, raw-data or buffering call, and InitBase builds the QuickRun list from this
 * object's PROC_ methods. Nested classes pack and parse settings text and wrap the library's
 * data-buffer functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Xml.Serialization;
using System.Threading;
using System.Windows;
using System.ComponentModel;

namespace BrimeLor
{
    public abstract class BoardBase : RegTransportProvider
    {
        /// <summary>
        /// Initial value of _bank, meaning no bank change has been recorded yet.
        /// </summary>
        public const int UNKNOWNBANK = -1;
        /// <summary>
        /// Returned by GetPORV when there is no register database or it does not know the register.
        /// </summary>
        public const int NOTFOUND = -1;
        protected ToolsDLL _dll;
        private ILogger _log = null;
        private IDataVisualizer _show = null;
        protected int _sensorid;
        private BufferingFeature _buff = null;
        private QuickRun _quickrunprocdata = null;
        public bool isPaused = false;
        #region PROPS

        protected ILogger Log { get { return _log; } }
        protected IDataVisualizer Show { get { return _show; } }
        protected BufferingFeature Buff { get { return _buff; } }

        /// <summary>
        /// True unless SensorId holds ToolsDLL.SENSORIDERROR.
        /// </summary>
        public bool IsOpened { get { return _sensorid != ToolsDLL.SENSORIDERROR; } }

        public string Version { get; set; }

        public QuickRun QuickRunData { get { return _quickrunprocdata; } }

        /// <summary>
        /// Byte order used by Put and Get for multi-byte register values; it starts as
        /// ByteConverter.LE and can be replaced through ByteConvert.
        /// </summary>
        private IByteConverter _bc = ByteConverter.LE;
        public IByteConverter ByteConvert { get { return _bc; } set { _bc = value; } }

        #endregion
        protected BoardBase.SettingsBase _settings = null;

        public BoardBase.SettingsBase GetSettings()
        {
            return _settings;
        }
        //get sensor Firmware Information:
        public BoardBase.sensorFirmwareDetail SFD = new sensorFirmwareDetail();

        /// <summary>
        /// Returns the SFD instance itself, so a caller's changes alter this board's firmware
        /// details in place.
        /// </summary>
        public sensorFirmwareDetail getSensorFirmwareInfo()
        {
            return SFD;
        } 

        #region SETTINGS DATABASE
        /// <summary>
        /// Keeps name/value string pairs and converts them to and from one text in which each pair
        /// is written as name@value followed by '|'.
        /// </summary>
        public class SettingsDB
        {
            private const char SPLITVAL = '@';
            private const char SPLITVAR = '|';
            Dictionary<string, string> _data = new Dictionary<string, string>();
            public SettingsDB(string s)
            {
                _data = Unpack(s, SPLITVAL, SPLITVAR);
            }

            /// <summary>
            /// Returns null for a name that was never stored.
            /// </summary>
            public string Get(string name)
            {
                if (!_data.Keys.Contains(name)) return null;
                return _data[name];
            }
            public void Set(string name, string val)
            {
                // Adds a new name or overwrites the existing value.
                _data[name] = val;
            }
            /// <summary>
            /// Every pair, the last included, is followed by splitvar, so a dictionary holding a=1
            /// and b=2 gives a@1|b@2| (pair order follows the dictionary). Keys or values
            /// containing a separator are written unchanged.
            /// </summary>
            public static string Pack(Dictionary<string, string> src, char splitval, char splitvar)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var kvp in src)
                {
                    sb.Append(kvp.Key);
                    sb.Append(splitval);
                    sb.Append(kvp.Value);
                    sb.Append(splitvar);
                }
                return sb.ToString();
            }
            /// <summary>
            /// Splits on splitvar, then each piece on splitval, and keeps only pieces with exactly
            /// one splitval. The empty piece after a trailing separator is dropped, and a repeated
            /// name keeps its last value. For "a@1|b|c@2@3|" only a=1 survives.
            /// </summary>
            public static Dictionary<string, string> Unpack(string src, char splitval, char splitvar)
            {
                var ret = new Dictionary<string, string>();
                var pairs = src.Split(splitvar);
                foreach (var pair in pairs)
                {
                    string[] s = pair.Split(splitval);
                    if (s.Length == 2)
                        ret[s[0]] = s[1];
                }
                return ret;
            }
            public override string ToString()
            {
                return Pack(_data, SPLITVAL, SPLITVAR);
            }
        }
        #endregion

        #region SETTINGS BASE
        /// <summary>
        /// Plain holder for firmware bytes and an init block with its address and size. The setters
        /// store the given array references, and firmwareSize is 2048 until setFirmwareSize is
        /// called.
        /// </summary>
        public class sensorFirmwareDetail
        {
            protected int fimrwareInitAddres;
            protected int fimrwareInitsize;
            protected byte[] firmwareInit;
            protected byte[] sensorFirmware;
            protected int firmwareSize = 2048;
            public byte[] getSensorFirmware()
            {
                return sensorFirmware;
            }
            public int getFirmwareSize()
            {
                return firmwareSize;
            }
            public int getfimrwareInitAddres()
            {
                return fimrwareInitAddres;
            }
            public int getfimrwareInitsize()
            {
                return fimrwareInitsize;
            }
            public byte[] getfirmwareInit()
            {
                return firmwareInit;
            }
            public void setSensorFirmware(byte[] sf)
            {
                sensorFirmware = sf;

            }
            public void setFirmwareSize(int fsize)
            {
                firmwareSize = fsize;
            }
            public void setfimrwareInitAddres(int IAdd)
            {
                fimrwareInitAddres = IAdd;
            }
            public void setfimrwareInitsize(int ISize)
            {
                fimrwareInitsize = ISize;
            }
            public void setfirmwareInit(byte[] Fint)
            {
                firmwareInit = Fint;
            }
        }

        /// <summary>
        /// Sensor settings whose properties carry this namespace's DescriptionAttribute. Those
        /// properties can be listed, read and written by name through reflection, and saved to or
        /// loaded from name=value; text.
        /// </summary>
        public class SettingsBase
        {
            /// <summary>
            /// Values meaning that no I2C address has been set; the second equals 65535.
            /// </summary>
            public const int I2CADDRESNOTSET = 0,
                             I2CADDRESS1NOTSET = ushort.MaxValue;
            public const int INTOPTIONSDEFAULT = 4;
            public const int OPTIONSDEFAULT = 0;
            public const int OPTIONS_I2CPULLUP = 2; // flag. if set, PULLUP is enabled for I2C
            public const int OPTIONS_ADISPROTOCOL = 1;
            /// <summary>
            /// Pairs a reflected property with its description attribute.
            /// </summary>
            private class Prop
            {
                public PropertyInfo Info;
                public DescriptionAttribute Descr;
                public string Name { get { return Info != null ? Info.Name : "Null"; } }
            }
            private int[] _samplingrate_options;
            private int[] _fsr_options;
            private int[] _ascan_samplingrate_options;
            private int[] _fsrsr_options;
            private SensorMode[] _sensorMode;
            private SensorOperationType[] _sensorOperation;
            private int _sensorLocationOnBoard;


            private const char SPLITVAL = '=';
            private const char SPLITVAR = ';';
            [Description("Sensor interface")]
            public DLLInterfaceId Interface { get; set; }
            [Description("Sensor Model")]
            public int SensorModel { get; set; }    //DRIVERID
            [Description("Operation Mode")]
            public SensorMode ModeOfOperation { get; set; } //MODE
            [Description("Operating Type")]
            public SensorOperationType OperatingType { get; set; }
            /// <summary>
            /// Has no DescriptionAttribute, so like IntOptions, ThresholdSupported, Id and the
            /// option arrays it is left out of GetProperties, ToString and FromString.
            /// </summary>
            public bool STRSupported { get; set; }
            [Description("FSR")]
            public int FSRSelected { get; set; }    // FSR FREQ
            [Description("FSRSR")]
            public int FSRSRSelected { get; set; }    // FSR FREQ
            [Description("Sampling Rate")]
            public int SamplingRateSelected { get; set; }   // DATASAMPLINGRATE            

            public int IntOptions { get; set; }

            #region IMAGING SETTINGS
            [Description("IQ Size")]
            public int IQSize { get; set; }
            [Description("Frequency")]
            public int Frequency { get; set; }


            #region getter/setters

            public int[] SamplingRate_Options { get { return _samplingrate_options; } set { _samplingrate_options = value; } }
            public int[] FSR_Options { get { return _fsr_options; } set { _fsr_options = value; } }
            public int[] ASCAN_SamplingRate_Options { get { return _ascan_samplingrate_options; } set { _ascan_samplingrate_options = value; } }
            public int[] FSRSR_Options { get { return _fsrsr_options; } set { _fsrsr_options = value; } }
            public SensorMode[] SensorMode_Options { get { return _sensorMode; } set { _sensorMode = value; } }
            public SensorOperationType[] SensorOperating_Options { get { return _sensorOperation; } set { _sensorOperation = value; } }
            public int sensorLocationOnBoard { get { return _sensorLocationOnBoard; } set { _sensorLocationOnBoard = value; } }
            #endregion


            #endregion

            [Description("STR")]
            public bool StationaryTargetReject { get; set; }
            [Description("A-Scan")]
            public bool GetAscan { get; set; }

            public bool ThresholdSupported { get; set; }
            /// <summary>
            /// The id is fixed here, and IntOptions starts at INTOPTIONSDEFAULT (4).
            /// </summary>
            public SettingsBase(string id)
            {
                _id = id;
                IntOptions = INTOPTIONSDEFAULT;
            }
            private string _id;
            public string Id { get { return _id; } }

            //--------------------
            // PROPERTIES EXPLORE
            //--------------------
            Dictionary<string, Prop> _prop = null;
            /// <summary>
            /// Builds the name-to-property map on first use and reuses it afterwards. GetType()
            /// gives the runtime type, so a derived settings class's properties are included when
            /// they carry the attribute, and inherited attributes are searched too.
            /// </summary>
            public string[] GetProperties()
            {
                if (_prop == null)
                {
                    _prop = new Dictionary<string, Prop>();
                    foreach (var p in this.GetType().GetProperties())
                    {
                        var descr = p.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>().FirstOrDefault();
                        if (descr != null)
                            _prop[p.Name] = new Prop() { Info = p, Descr = descr };
                    }
                }
                return _prop.Keys.ToArray();
            }
            /// <summary>
            /// Returns false, with val null, when the name is not a described property; otherwise
            /// it reads the current value through reflection.
            /// </summary>
            public bool Get(string name, out Object val)
            {
                if (_prop == null) GetProperties();
                val = null;
                if (!_prop.Keys.Contains(name)) return false;
                val = _prop[name].Info.GetValue(this);
                return true;
            }
            /// <summary>
            /// Returns false for an unknown name or when reflection throws, for instance on a value
            /// of the wrong type; the exception is swallowed.
            /// </summary>
            public bool Set(string name, Object val)
            {
                if (_prop == null) GetProperties();
                if (!_prop.Keys.Contains(name)) return false;
                try
                {
                    _prop[name].Info.SetValue(this, val);
                }
                catch { return false; }
                return true;
            }
            /// <summary>
            /// Null for names outside the described set; FromString relies on this to skip unknown
            /// keys.
            /// </summary>
            public System.Type GetPropertyType(string name)
            {
                if (_prop == null) GetProperties();
                if (_prop.Keys.Contains(name))
                {
                    return _prop[name].Info.PropertyType;
                }
                return null;
            }
            public string GetPropertyDescription(string name)
            {
                if (_prop == null) GetProperties();
                if (_prop.Keys.Contains(name))
                {
                    return _prop[name].Descr.Text;
                }
                return null;
            }

            /// <summary>
            /// Parses name=value; pairs, converts each value with the TypeConverter of the
            /// property's type and assigns it; unknown names are skipped and a null string does
            /// nothing. For "SensorModel=3;GetAscan=True;" SensorModel becomes 3 and GetAscan
            /// becomes true. ConvertFrom errors are not caught, so they propagate, and the pairs
            /// applied before them stay in place.
            /// </summary>
            public void FromString(string str)
            {
                if (str == null)
                    return;
                foreach (var kvp in SettingsDB.Unpack(str, SPLITVAL, SPLITVAR))
                {
                    var t = GetPropertyType(kvp.Key);
                    if (t == null)
                        continue;
                    var o = TypeDescriptor.GetConverter(t).ConvertFrom(kvp.Value);
                    Set(kvp.Key, o);
                }
            }

            /// <summary>
            /// Writes each described property as name=value; with its ToString text (for example
            /// SensorModel=3;GetAscan=False;), which FromString can read back.
            /// </summary>
            public override string ToString()
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                foreach (var key in GetProperties())
                {
                    object val;
                    if (!Get(key, out val)) continue;
                    data[key] = val.ToString();
                }
                return SettingsDB.Pack(data, SPLITVAL, SPLITVAR);
            }

        }
        #endregion

        //----------------------------------------------
        public BoardBase(BoardBase.SettingsBase settings)
        {
            _sensorid = 0;
            _dll = null;
            // A do-nothing logger, so that Log can be used before Connect supplies the real one.
            _log = DummyLogger.Instance;
            _show = null;
            _settings = settings;
        }

        /// <summary>
        /// Replaces the library, the logger and the visualizer together; later calls use the
        /// objects given here.
        /// </summary>
        public void Connect(ToolsDLL dll, ILogger log, IDataVisualizer show) { _dll = dll; _log = log; _show = show; }
        //----------------------------------------------
        public int SensorId
        {
            get { return _sensorid; }
            set { _sensorid = value; }
        }
        //---------------------
        public ushort[] ThresholdSetting { get; set; }


        /// <summary>
        /// Builds QuickRunData by reflecting over this object's runtime type; until this runs,
        /// QuickRunData is null.
        /// </summary>
        public void InitBase()
        {
            _quickrunprocdata = new QuickRun(this);
        }
        public virtual bool Open() { return true; }
        public virtual void Init() { }
        public virtual bool Close()
        {
            // Only drops the buffering wrapper; no library call is made here.
            _buff = null;
            return true;
        }
        public virtual bool Start() { return true; }
        public virtual bool Resume() { return true; }

        public virtual bool Stop() { return true; }
        public virtual bool Loop() { return true; }
        /// <summary>
        /// Last bank that ChangeBank accepted through ChangeBankEx; ChangeRegBank does not update
        /// it.
        /// </summary>
        protected long _bank = UNKNOWNBANK;

        //----------------------------------------------
        protected virtual bool SplitRegisterAddress(long address, out long addr, out long bank)
        {
            // The low byte is the in-bank register and bits 8 to 15 are the bank: 0x1234 gives
            // addr 0x34 and bank 0x12, and bits above 15 are dropped.
            addr = (address & (255));
            bank = (address & 0xFF00) >> 8;
            return true;
        }
        /// <summary>
        /// The default accepts any bank without touching the device; overrides perform the actual
        /// switch.
        /// </summary>
        protected virtual bool ChangeBank(long newbankvalue) { return true; }
        /// <summary>
        /// Calls ChangeBank directly and, unlike the per-access path, does not record the bank in
        /// _bank.
        /// </summary>
        public bool ChangeRegBank(long newbankvalue)
        {
            return ChangeBank(newbankvalue);
        }

        private bool ChangeBankEx(long newbankvalue)
        {
            var ret = ChangeBank(newbankvalue);
            if (!ret) return false;
            _bank = newbankvalue;
            return ret;
        }
        /// <summary>
        /// On failure strippedaddress keeps the full address and false is returned. ChangeBankEx
        /// runs on every access, even when the bank equals _bank.
        /// </summary>
        private bool PrepareBank(long address, out long strippedaddress)
        {
            long addr, bank;
            if (!SplitRegisterAddress(address, out addr, out bank))
            {
                strippedaddress = address;
                return false;
            }
            if (!ChangeBankEx(bank))
            {
                strippedaddress = address;
                return false;
            }
            strippedaddress = addr;
            return true;
        }
        public virtual bool PutOneReg(long address, int data)
        {
            // Only the low 8 bits of data are written, so 0x1FF writes 0xFF.
            return PutRegByte(address, (byte)data);
        }

        public virtual int? GetOneReg(long address)
        {
            var data = GetRegByte(address);
            if (!data.HasValue) return null;
            return data.Value;
        }


        #region these functions should syncronized with the version from regsdb
        /// <summary>
        /// Set through SetRegsDB; while it is null, every name-based call returns its not-found
        /// value.
        /// </summary>
        private RegsDB _regsdb = null;

        public void SetRegsDB(RegsDB regsdb)
        {
            _regsdb = regsdb;
        }

        public int GetPORV(int regnum)
        {
            if (_regsdb == null) return NOTFOUND;
            int ret;
            if (!_regsdb.GetPORV(regnum, out ret)) return NOTFOUND;
            return ret;
        }

        /// <summary>
        /// Writes a named field. sizeInBytes is the width in bits rounded up to whole bytes and
        /// capped at 4, so 12 bits gives 2 and 40 bits gives 4. A byte-aligned 8-bit field is a
        /// single PutRegByte, and a byte-aligned wider field is converted with the current byte
        /// order and written byte by byte. Any other field is placed by RegsDB.BitCopy at bitpos
        /// into a new 4-byte buffer before sizeInBytes bytes are written. Returns false if the
        /// database, the lookup, the copy or any write fails.
        /// </summary>
        public bool Put(string name, int value)
        {

            if (_regsdb == null) return false;
            long address;
            int bitpos, size;
            if (!_regsdb.Find(name, out address, out bitpos, out size))
                return false;
            var sizeInBytes = size / 8 + (size % 8 == 0 ? 0 : 1);
            if (sizeInBytes > 4) sizeInBytes = 4;
            if (bitpos == 0 && size % 8 == 0)
            {
                if (size == 8)
                {
                    return PutRegByte(address, (byte)value);
                }
                else
                {
                    // WORD acess
                    var data = _bc.ToByte(value, sizeInBytes);
                    if (!PutRegData(address, data, 0, sizeInBytes))
                        return false;
                    return true;
                }
            }
            var val = _bc.ToByte((uint)value);
            var data2 = new byte[4];
            if (!RegsDB.BitCopy(data2, bitpos, val, 0, size))
                return false;

            if (!PutRegData(address, data2, 0, sizeInBytes))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the full address, bank bits included, without touching the device.
        /// </summary>
        public long? GetRegAddr(string name)
        {
            if (_regsdb == null) return null;

            long address;
            int bitpos, size;
            if (!_regsdb.Find(name, out address, out bitpos, out size))
                return null;
            return address;
        }
        /// <summary>
        /// Reads a named field by the same size rules as Put. An aligned 8-bit field is read by
        /// GetRegByte, and an aligned wider one by GetRegData converted with the current byte
        /// order. Any other field is read as sizeInBytes bytes, which go with bitpos to
        /// RegsDB.BitCopy into a 4-byte buffer that is then converted. Null on a missing database
        /// or name, a failed bit copy or a conversion with no value; the unaligned path also checks
        /// for an empty read.
        /// </summary>
        public int? Get(string name)
        {
            if (_regsdb == null) return null;

            long address;
            int bitpos, size;
            if (!_regsdb.Find(name, out address, out bitpos, out size))
                return null;
            var sizeInBytes = size / 8 + (size % 8 == 0 ? 0 : 1);
            if (sizeInBytes > 4) sizeInBytes = 4;
            if (bitpos == 0 && size % 8 == 0)
            {
                if (size == 8)
                {
                    var d = GetRegByte(address);
                    if (!d.HasValue) return null;
                    return d.Value;
                }
                else
                {
                    var data = GetRegData(address, sizeInBytes);
                    var ret = _bc.ToInt(data, 0, sizeInBytes);
                    if (!ret.HasValue) return null;
                    return (int)ret.Value;
                }
            }

            var databytes = GetRegData(address, sizeInBytes);
            if (databytes == null) return null;
            var datauint = new byte[4];
            if (!RegsDB.BitCopy(datauint, 0, databytes, bitpos, size))
                return null;
            var retNullable = _bc.ToInt(datauint, 0, sizeInBytes);
            if (!retNullable.HasValue) return null;
            return (int)retNullable.Value;
        }
        #endregion
        //----------------------------------------------
        public bool PutRegByte(long address, byte data)
        {
            // The out parameter replaces address with the in-bank register before the library
            // call.
            if (!PrepareBank(address, out address)) return false;
            return _dll.PutRegByte(_sensorid, address, data);
        }
        //---------------------
        public byte? GetRegByte(long address)
        {
            if (!PrepareBank(address, out address)) return null;
            return _dll.GetRegByte(_sensorid, address);
        }
        //---------------------
        public byte[] GetRegData(long address, int size)
        {
            // The bank is chosen from the start address alone; size bytes are then requested from
            // the in-bank address.
            if (!PrepareBank(address, out address)) return null;
            return _dll.GetRegData(_sensorid, address, size);
        }
        //---------------------
        public bool PutRegData(long address, byte[] data, int startindex, int size)
        {
            // Each byte goes through PutRegByte with its own bank change, so a run from 0x01FF
            // writes register 0xFF in bank 1 and then 0x00 in bank 2. The loop stops at the first
            // failure and leaves earlier bytes written.
            for (int i = 0; i < size; i++)
            {
                if (!PutRegByte(address + i, data[i + startindex])) return false;
            }
            return true;
        }
        //---------------------
        public bool PutRegData(long address, byte[] data)
        {
            return PutRegData(address, data, 0, data.Length);
        }

        //--------------------- usual data as result of measurement
        protected byte[] GetRawData(int size)
        {
            return _dll.GetRawData(_sensorid, size);
        }
        protected bool PutRawData(Byte[] data, int size)
        {
            return _dll.PutRawData(_sensorid, data, size);
        }
        /// <summary>
        /// Fills the five caller-supplied arrays through the library and waits 50 ms after every
        /// call, failed or not; only a library result of 0 counts as success.
        /// </summary>
        public bool ReadPower(Byte[] iddio, Byte[] pd, Byte[] iddcombo, Byte[] iddxl, Byte[] iddg)
        {

            var ret = _dll.GetPowerData(_sensorid, iddio, pd, iddcombo, iddxl, iddg);
            Thread.Sleep(50);
            if (ret != 0) return false;
            return true;
        }

        /// <summary>
        /// Reads into a 100-byte buffer and returns a copy of its first Result bytes. A library
        /// error gives null, and any exception, such as a Result above 100, is shown in a message
        /// box and also gives null.
        /// </summary>
        public Byte[] GetSensorInfo()
        {
            try
            {
                var buff = new Byte[100];
                var fn = _dll.Run("GetSensorInfo", _sensorid, buff.Length, buff);
                fn.WaitTillFinished();
                if (fn.IsError) return null;
                var size = (int)fn.Result;
                var ret = new Byte[size];
                Array.Copy(buff, ret, size);
                return ret;
            }
            catch (Exception exp)
            {
                System.Windows.Forms.MessageBox.Show(exp.ToString());
                return null;
            }

        }

        //----------------------------------------------
        protected void CreateBufferingFeature(int buffersize)
        {
            // While the sensor id is -99 no wrapper is created, and Buff keeps its previous value.
            if (_sensorid == -99) return;
            _buff = new BufferingFeature(_dll, _log, _sensorid, buffersize);
        }

        //----------------------------------------------
        protected class BufferingFeature
        {
            /// <summary>
            /// Wraps the library's data-buffer functions for one sensor, with _input of _buffersize
            /// bytes as the receive area.
            /// </summary>
            private int _sensorid;
            private int _buffersize;
            private ToolsDLL _dll;
            private ILogger _log;
            private Byte[] _input;
            //----------------------
            public BufferingFeature(ToolsDLL dllI, ILogger log, int sensorid, int buffersize)
            {
                _sensorid = sensorid;
                _buffersize = buffersize;
                _dll = dllI;
                _log = log;
                _input = new byte[_buffersize];
            }
            //----------------------
            public bool Enable()
            {
                // The current _input is handed to the library and, if the call raised no error,
                // replaced by a new zeroed array of the same size; true only for
                // DLLEResultCode.OK.
                var fn = _dll.Run("EnableDataBuf", _sensorid, 0, 0, _buffersize, _input.Length, _input);
                fn.WaitTillFinished();
                if (fn.IsError) return false;
                var ret = (DLLEResultCode)fn.Result == DLLEResultCode.OK;
                _input = new byte[_buffersize];
                return ret;
            }
            //----------------------
            public bool Disable()
            {
                var fn = _dll.Run("DisableDataBuf", _sensorid);
                fn.WaitTillFinished();
                if (fn.IsError) return false;
                return (DLLEResultCode)fn.Result == DLLEResultCode.OK;
            }
            //----------------------
            public bool Resume()
            {
                var fn = _dll.Run("ResumeDataBuf", _sensorid);
                fn.WaitTillFinished();
                if (fn.IsError) return false;
                return (DLLEResultCode)fn.Result == DLLEResultCode.OK;
            }
            //----------------------
            public Byte[] Get()
            {
                try
                {
                    // Returns a copy of the first Result bytes of _input. A library error gives
                    // null, and any exception, such as a Result larger than the buffer, is shown
                    // in a message box and also gives null.
                    if (_input == null) return null;
                    var fn = _dll.Run("GetDataBuf", _sensorid, _input.Length, _input);
                    fn.WaitTillFinished();
                    if (fn.IsError) return null;
                    var size = (int)fn.Result;
                    var ret = new Byte[size];
                    Array.Copy(_input, ret, size);
                    return ret;
                }
                catch (Exception exp)
                {
                    System.Windows.Forms.MessageBox.Show(exp.ToString());
                    return null;
                }
            }
        }
        //----------------------------------------------
    }
}
