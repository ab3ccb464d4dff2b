using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace BrimeLor
{
    /// <summary>
    /// This Class is to intergrate with BrimeLorTools.dll and provide common interfaces
    /// to control and get data from BrimeLor Sensor Boards (SSS)
    /// </summary>



    public class ToolsDLL : ToolsDLLBase
    {
       
        string _comportstr;
        int _baudrate;

        public const int SENSORIDERROR = 99;
        public const char DEVSPLIT = ';';
        public const char BAUDSPLIT = ',';
        string _pipename;

        static ToolsDLL _instance;

        /// <summary>
        /// The library is loaded on the first call to any import below, not at startup. A missing
        /// or unloadable file only shows up then, as DllNotFoundException or
        /// BadImageFormatException.
        /// </summary>
        const string DLLFILENAME = @"BrimeLorTools.dll";

        /// <summary>
        /// f is the shared field used by GetPowerData, GetRawData and PutRawData. The other methods
        /// declare a local f of their own.
        /// </summary>
        DLLFunc f;

        private ToolsDLL()
            : base()
        {
             // The pipe name carries this process id as eight hex digits. For example, process
             // 4660 gives "BRIMELOR00001234", so each running process gets its own name.
             _pipename = string.Format("BRIMELOR{0:X08}", Process.GetCurrentProcess().Id);
        }

        static ToolsDLL()
        {
            // A static constructor runs once, before the first access to any member of the type,
            // so FillMethods has finished before Instance is first read.
            ToolsDLLBase.FillMethods();
        }

        /// <summary>
        /// get instance
        /// </summary>
        public static ToolsDLL Instance
        {
            get
            {
                // Created on first access. The private constructor makes this property the only
                // way to get an instance.
                if (_instance == null)
                {
                    _instance = new ToolsDLL();
                }
                return _instance;
            }
        }

        #region DLL interface
        /// <summary>
        /// Initial SSS devices
        /// </summary>
        /// <param name="dataproc">callback functions. This callback is called in case of buffer overflow.</param>
        /// <param name="comport">Label of comport. For example, COM2.</param>
        /// <param name="baudrate">Number of baud rate</param>
        /// <returns>0--Successful, otherwise failed.</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Init")]
        [AttributesDescription("NOSCRIPT")]
        static extern int Init(string comport, int baudrate, int stdoutmode, string pipename,  DataCallback dataproc);


        /// <summary>
        /// Release resource.
        /// </summary>
        /// <returns>0-success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Finit")]
        [AttributesDescription("NOSCRIPT")]
        static extern int Finit();        

        /// <summary>
        /// To write I2C register. (This function is for debugging use only. Do NOT use it.)
        /// </summary>
        /// <param name="sensorid">0--Standalone PC NavBoard (Don't set this value to other values)</param>
        /// <param name="address">I2C address</param>
        /// <param name="data">I2C register data</param>
        /// <returns>status, 0--success, otherwise failed.</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "WriteReg")]
        [AttributesDescription("Writes data to register", "Hex: I2C address", "Hex: register address", "Hex: Value")]
        static extern int WriteReg(int sensorid, int address, int value);

        /// <summary>
        /// To write I2C register. (This function is for debugging use only. Do NOT use it.)
        /// </summary>
        /// <param name="sensorid">0--Standalone PC NavBoard (Don't set this value to other values)</param>
        /// <param name="address">I2C address</param>
        /// <param name="data">I2C register data</param>
        /// <returns>Register data. Return -1 if failed.</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReadReg")]
        [AttributesDescription("NOSCRIPT")]
        static extern int ReadReg(int sensorid, int address);

        /// <summary>
        /// To read I2C register data with an address. 
        /// </summary>
        /// <param name="sensorid">0--Standalone PC NavBoard (Don't set this value to other values)</param>
        /// <param name="address">I2C address</param>
        /// <param name="size">Total byte</param>
        /// <param name="data">Register data</param>
        /// <returns>0--success; otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReadRegData")]
        [AttributesDescription("NOSCRIPT")]
        static extern int ReadRegData(int sensorid, int address, int size, byte[] data);

        /// <summary>
        /// To read raw data from SSS.
        /// It will read data directly, no I2C commands.
        /// </summary>
        /// <param name="sensorid">0--Standalone PC NavBoard (Don't set this value to other values)</param>
        /// <param name="size">Read data size in byte</param>
        /// <param name="data">Data</param>
        /// <returns>0--success; otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReadRawData")]
        [AttributesDescription("NOSCRIPT")]
        static extern int ReadRawData(int sensorid,  int size, byte[] data);


        /// <summary>
        /// To write data to SSS.
        /// It will write data directly, no I2C commands.
        /// </summary>
        /// <param name="sensorid">0--Standalone PC NavBoard (Don't set this value to other values)</param>
        /// <param name="size">Read data size in byte</param>
        /// <param name="data">Data</param>
        /// <returns>0--success; otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "WriteRawData")]
        [AttributesDescription("NOSCRIPT")]
        static extern int WriteRawData(int sensorid, int size, byte[] data);

        /// <summary>
        /// To set parameters to ToolsDLL
        /// </summary>
        /// <param name="paramid">parameter Id (See DLLParamId)</param>
        /// <param name="value">set value to parameter</param>
        /// <returns>0--success; otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Set")]
        [AttributesDescription("Set device parameter", "@DLLParamId: Parameter id", "Hex: Value")]
        static extern int Set(int paramid, int value);

        /// <summary>
        /// To get parameters from ToolsDLL
        /// </summary>
        /// <param name="paramid">parameter Id</param>
        /// <returns>0--success; otherwise failed, to check error</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Get")]
        [AttributesDescription("NOSCRIPT")]
        static extern int Get(int paramid);
        
        /// <summary>
        /// To open SSS
        /// </summary>
        /// <param name="sid">Must be 0</param>
        /// <param name="samplingRate">Hz</param>
        /// <param name="range">Hz</param>
        /// <param name="operationType">0 - Continue, 1 - Trigger</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenSensor")]
        [AttributesDescription("NOSCRIPT")]
        static extern int OpenSensor(int sid, int samplingRate,
                int range, int operationType, int sensorModel);

        /// <summary>
        /// To load Firmware to SSS.
        /// This is mandatory command before enabling an SSS.
        /// </summary>
        /// <param name="sf">Firmware</param>
        /// <param name="size">Firmware size</param>
        /// <returns>0--success; otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LoadSensorFirmware")]
        [AttributesDescription("NOSCRIPT")]
        static extern int LoadSensorFirmware(byte[] sf, int size);

        /// <summary>
        /// To load Detail Firmware to SSS.
        /// This is mandatory command before enabling an SSS.
        /// </summary>
        /// <param name="sf">Firmware</param>
        /// <param name="size">Firmware size</param>
        /// <param name="address">For EEPROM standard address 0x50</param>
        /// <param name="shortRange">Short range</param>
        /// <param name="getAscan">Enable A scan</param>
        /// <param name="STR201">Enable 201 Sensor Part number</param>
        /// <returns>0--success; otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LoadSensorFirmwareDetail")]
        [AttributesDescription("NOSCRIPT")]
        static extern int LoadSensorFirmwareDetail(byte[] sf, int size, int address, bool shortRange, bool getAscan, bool STR201);

        /// <summary>
        /// Set to determine sensor as stationry target i.e. person breathing
        /// </summary>
        /// <param name="sid">Sensor section id</param>
        /// <param name="range">Number of samples from origin, 0 set as default</param>
        /// <returns>0--success</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetStationaryTargetReject")]
        [AttributesDescription("NOSCRIPT")]
        static extern int SetStationaryTargetReject(int sid, int range);

        /// <summary>
        /// Set threshold values for different sections of the sensor
        /// </summary>
        /// <param name="sid">Sensor section id</param>
        /// <param name="range">Threshold values</param>
        /// <returns>0--success</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "setThresholds")]
        [AttributesDescription("NOSCRIPT")]
        static extern int setThresholds(int sid, ushort[] range);

        /// <summary>
        /// To open SSS
        /// </summary>
        /// <param name="sid">interface Id</param>
        /// <param name="intoptions">Interface options</param>
        /// <param name="options">Main options (Cont/Trigger, SSS Board option, Index)</param>
        /// <param name="options1">Reserve for future use</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenSensorSec")]
        [AttributesDescription("NOSCRIPT")]
        static extern int OpenSensorSec(
            int intrfaceid,
            int intoptions,
            int options,
            int options1);

        /// <summary>
        /// To close SSS
        /// </summary>
        /// <param name="sensorid">Must be 0</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CloseSensor")]
        [AttributesDescription("NOSCRIPT")]
        static extern int CloseSensor(int sensorid);

        /// <summary>
        /// To enable a data buffer from SSS. 
        /// </summary>
        /// <param name="sensorid">Index of SSS. It must be 0</param>
        /// <param name="intregaddr">Internal register address of SSS. (65048(0x00FE), or 65060(0x00FF))</param>
        /// <param name="intregdata">Internal register data of SSS.</param>
        /// <param name="buffersize">Buffer size <= 32768</param>
        /// <param name="size">Working Buffer size in bytes</param>
        /// <param name="data">Working buffer</param>
        /// <returns>0--success, otherwise failed</returns>
        /// <remarks>To learn how to configure internal registers, please reference SSS document</remarks>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "EnableDataBuf")]
        [AttributesDescription("NOSCRIPT")]
        static extern int EnableDataBuf(int sensorid, int intregaddr, int intregdata, int buffersize, int size, byte[] data);

        /// <summary>
        /// To disable a data buffer from SSS
        /// </summary>
        /// <param name="sensorid">Index of SSS. It must be 0</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DisableDataBuf")]
        [AttributesDescription("NOSCRIPT")]
        static extern int DisableDataBuf(int sensorid);

        /// <summary>
        /// To enable data sending
        /// </summary>
        /// <param name="sensorid">Index of SSS. It must be 0</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ResumeDataBuf")]
        [AttributesDescription("NOSCRIPT")]
        static extern int ResumeDataBuf(int sensorid);

        /// <summary>
        /// To get data from SSS
        /// </summary>
        /// <param name="sensorid">Index of SSS. It must be 0</param>
        /// <param name="size">Buffer size in bytes</param>
        /// <param name="data">Buffer to store data</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetDataBuf")]
        [AttributesDescription("NOSCRIPT")]
        static extern int GetDataBuf(int sensorid, int size, byte[] data);

        /// <summary>
        /// To get SSS info
        /// </summary>
        /// <param name="sensorid">Index of SSS. It must be 0</param>
        /// <param name="size">Buffer size in bytes</param>
        /// <param name="data">Buffer to store data</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetSensorInfo")]
        [AttributesDescription("NOSCRIPT")]
        static extern int GetSensorInfo(int sensorid, int size, byte[] data);

        /// <summary>
        /// To get attached device names seperated by ';'
        /// </summary>
        /// <param name="data">Buffer to store attached device names</param>
        /// <param name="size">Buffer size</param>
        /// <returns>0--success, otherwise failed</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint="EnumerateDevices")]
        [AttributesDescription("NOSCRIPT")]
        static extern int EnumerateDevices(byte[] data, int size);


        /// <summary>
        /// To get ToolsDLL power status
        /// </summary>
        /// <param name="sensorid">SensorBoard Id</param>
        /// <param name="iddio">Buffer to store IDD DIO</param>
        /// <param name="pd">Buffer to store PD</param>
        /// <param name="iddcombo">Buffer to store IDD Combo</param>
        /// <param name="iddxl">Buffer to store DXL</param>
        /// <param name="iddg">Buffer to store DG</param>
        /// <returns>Positive value for power level, 255 for connection error, 254 for unknown error. Negative to error</returns>
        [DllImport(DLLFILENAME, CallingConvention = CallingConvention.Cdecl, EntryPoint="ReadPower")]
        [AttributesDescription("NOSCRIPT")]
        static extern int ReadPower(int sensorid, byte[] iddio, byte[] pd,
                byte[] iddcombo, byte[] iddxl, byte[] iddg);

        /// <summary>
        /// To delay milliseconds
        /// </summary>
        /// <param name="timems">milliseconds</param>
        /// <returns>0</returns>
        [AttributesDescription("Delay", "Dec: milliseconds")]
        protected static int Delay(int timems)
        {
            // Blocks the calling thread. A timems of -1 sleeps forever, and any other negative
            // value throws ArgumentOutOfRangeException.
            Thread.Sleep(timems);
            return 0;
        }

        #endregion


        #region Customer interface

       
        /// <summary>
        /// To get power data from ToolsDLL.
        /// This functin is for test fixture to detect power levels of 
        /// LCD, EEPROM, BL, IR current.
        /// You don't need to call it customer's apps.
        /// </summary>
        public byte GetPowerData(int sensorid, byte[] iddio, byte[] pd,
                byte[] iddcombo, byte[] iddxl, byte[] iddg)
        {
            // The five buffers are handed to ReadPower as they are, so the caller owns and sizes
            // them before the call.
            object[] arg = {
                sensorid,
                iddio,
                pd,
                iddcombo,
                iddxl,
                iddg
            };

            f = new DLLFunc("ReadPower", arg);
            f.IsEnabled = true;
            Run(f);
            // Waits with no timeout until Finished is signalled, so this call never returns if the
            // worker never finishes.
            f.Finished.WaitOne();
            if (f.IsError)
            {
                // On error the method returns 10 rather than a value read from the device.
                return 10;
            }
            // Only the low 8 bits of the native result are kept. In the default unchecked context
            // 255 stays 255, 300 becomes 44, and -1 becomes 255.
            return (byte)((int)f.Result);
        }

        

        /// <summary>
        /// To get all ToolsDLL devices attached on PC.
        /// </summary>
        /// <returns>return attached ID of devices.</returns>
        public string [] EnumerateDLLDevices()
        {
            // The device list, separators included, must fit in 10000 bytes.
            int bufSize = 10000;
            byte[] buf = new byte[bufSize];
            // Any non-zero status returns null, with no partial list.
            if (EnumerateDevices(buf, bufSize) != 0)
                return null;

            char[] splitChar = {DEVSPLIT};


            
            List<byte> l = new List<byte>();
            int i = 0;
            // The scan stops at the first zero byte, or after all 10000 bytes if no terminator was
            // written, so an unterminated list cannot run past the buffer.
            while (i<bufSize && buf[i] != 0)
            {
                l.Add(buf[i++]);
            }
            // Leading and trailing ';' are trimmed before splitting, so "COM3;COM5;" gives {
            // "COM3", "COM5" }. An empty buffer gives a one-element array holding an empty string,
            // not an empty array. A doubled ';' inside the list yields an empty entry. ASCII
            // decoding turns any byte above 127 into '?'.
            return Encoding.ASCII.GetString(l.ToArray()).Trim(splitChar).Split(splitChar);
        }

        

        /// <summary>
        /// To read raw data from ToolsDLL.
        /// It will read data directly, no I2C commands.It's used for debuggin only.
        /// </summary>
        /// <param name="sensorid">Index of SSS. Always be 0</param>
        /// <param name="size">Read data size in byte</param>
        /// <returns>Raw data read from ToolsDLL</returns>
        public byte[] GetRawData(int sensorid, int size)
        {
            // The native call fills this array in place. A size of 0 gives an empty array, and a
            // negative size throws OverflowException before anything is sent.
            byte[] data = new byte[size];
            object[] arg = {
                sensorid,
                size,
                data
            };

            f = new DLLFunc("ReadRawData", arg);
            f.IsEnabled = true;
            Run(f);
            f.Finished.WaitOne();
            if (f.IsError)
            {
                // On error the caller gets null, never a partly filled buffer.
                data = null;
            }
            f = null;
            return data;
        }

        /// <summary>
        /// To write raw data to ToolsDLL.
        /// It will write data directly, no I2C commands.It's used for debuggin only.
        /// </summary>
        /// <param name="sensorid">Index of SSS. Always be 0</param>
        /// <param name="size">Read data size in byte</param>
        /// <param name="data">Data</param>
        /// <returns>true for success, other case false</returns>
        public bool PutRawData(int sensorid, byte[] data, int size)
        {
            // size is passed as given, not taken from data.Length, so it has to agree with the
            // array the caller supplies.
            object[] arg = {
                sensorid,
                size,
                data
            };

            f = new DLLFunc("WriteRawData", arg);
            f.IsEnabled = true;
            Run(f);
            f.Finished.WaitOne();
            if (f.IsError)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// To read I2C register data with an address. 
        /// </summary>
        /// <param name="sensorid">Index of SSS. Always be 0</param>
        /// <param name="address">I2C address</param>
        /// <param name="size">Read data size</param>
        /// <returns>register data, if error return null</returns>
        public byte[] GetRegData(int sensorid, long address, int size)
        {
            byte[] data = new byte[size];
            // Only the low 32 bits of address reach ReadRegData. The cast matches the int
            // parameter of the import, and the array order matches its parameter order.
            object [] arg = {
                  sensorid,
                  (int)address,
                  size,
                  data
            };

            

            f = new DLLFunc("ReadRegData", arg);
            f.IsEnabled = true;
            Run(f);
            f.Finished.WaitOne();
            if (f.IsError)
            {
                data = null;
            }
            f = null;
            return data;
        }

        /// <summary>
        /// To read register data from SSS
        /// </summary>
        /// <param name="sensorid">Index of SSS. Must be 0</param>
        /// <param name="address">Register address</param>
        /// <returns>Registered data</returns>
        public Nullable<byte> GetRegByte(int sensorid, long address)
        {
            // As in GetRegData, address is cut to its low 32 bits to match the int parameter of
            // ReadReg.
            object[] arg = 
            {
                 sensorid,
                 (int)address,
            };

            DLLFunc f = Run("ReadReg", arg);
            f.WaitTillFinished();
            if (f.IsError)
            {
                return null;
            }
            // Unboxing with (int) throws InvalidCastException if Result holds anything other than
            // a boxed int. Only the low byte is returned.
            return (byte)((int)f.Result);
        }

        /// <summary>
        /// To write a byte to register.
        /// </summary>
        /// <param name="sensorid">Index of SSS. Must be 0</param>
        /// <param name="address">Register address</param>
        /// <param name="data">data to write</param>
        /// <returns>true  for success, other case false</returns>
        public bool PutRegByte(int sensorid, long address, byte data)
        {
            object[] arg = 
            {
                 sensorid,
                 (int)address,
                 (int)data
            };

            DLLFunc f = Run("WriteReg", arg);
            f.WaitTillFinished();
            return !f.IsError;
        }

        /// <summary>
        /// To get parameters from ToolsDLL
        /// </summary>
        /// <param name="paramid">Parameter Id</param>
        /// <returns>Data for parameter. null for failed</returns>
        public Nullable<int> Get(DLLParamId paramid)
        {
            DLLFunc f = Run("Get", new object[] { (int)paramid });
            f.WaitTillFinished();
            if (f.IsError || f.Result == null)
            {
                return null;
            }
            // Anything other than a boxed int, such as a long or short, is treated as a failure
            // rather than converted.
            if (!(f.Result is int))
            {
                return null;
            }
            int n = (int)f.Result;

            // Zero and positive results pass through. Negative results are reported as null, the
            // same as an error, so a parameter whose real value is negative cannot be read here.
            if (n >= 0)
            {
                return n;
            }
            return null;
        }

        /// <summary>
        /// To set ToolsDLL parameter
        /// </summary>
        /// <param name="paramid">Parameter id</param>
        /// <param name="value">Value to set</param>
        /// <returns>ture - othercase false</returns>
        public bool Set(DLLParamId paramid, int value = 0)
        {
            // With value omitted, 0 is sent.
            DLLFunc f = Run("Set", new object[] { (int)paramid, value });
            f.WaitTillFinished();
            return !f.IsError;
        }


        /// <summary>
        /// To load Firmware to device. Do not use it because
        /// this firmware is encrypted when you buy it from us.
        /// </summary>
        /// <param name="sf">firmware</param>
        /// <param name="size">firmware image size</param>
        /// <returns></returns>
        public bool loadFirmware(byte[] sf, int size)
        {
            DLLFunc f = Run("LoadSensorFirmware", new object[] { sf, size });
            f.WaitTillFinished();
            return !f.IsError;
        }

        /// <summary>
        /// To load Firmware to device. Do not use it because
        /// this firmware is encrypted when you buy it from us.
        /// </summary>
        /// <param name="initsf">firmware</param>
        /// <param name="initSize">firmware image size</param>
        /// <returns></returns>
        public bool loadFirmwareDetail(byte[] initsf, int initSize, int initAddress, bool shortRange, bool getAscan, bool STR201)
        {
            // The bool arguments are marshalled as 4-byte values by default. The array order must
            // match the parameter order of LoadSensorFirmwareDetail.
            DLLFunc f = Run("LoadSensorFirmwareDetail", new object[] { initsf, initSize, initAddress, shortRange, getAscan, STR201 });
            f.WaitTillFinished();
            return !f.IsError;
        }

        public bool setStationaryTarget(int sensorid, int range){

            DLLFunc f = Run("SetStationaryTargetReject", new object[] { sensorid, range });
            f.WaitTillFinished();
            return !f.IsError;
        }

        public bool setThresholdValues(int sensorid, ushort[] Threshold)
        {

            // Only the array is passed, with no length, so its length is whatever the caller
            // built.
            DLLFunc f = Run("setThresholds", new object[] { sensorid, Threshold });
            f.WaitTillFinished();
            return !f.IsError;
        }

        /// <summary>
        /// To open SSS device using PC port. 
        /// 
        /// For customers, this function only need to be called once before other calles.
        /// </summary>
        /// <param name="id">ID of SSS</param>
        /// <param name="samplingRate">SSS sampling rate</param>
        /// <param name="range">Measureing range
        /// </param>
        /// <param name="sensorid">Index of opened SSS</param>
        /// <returns></returns>
        public bool OpenSensorEx(int id, int samplingRate,
                int range,  SensorOperationType sensorOperationType, int sensorModel, out int sensorid)
        {
            // Arguments are matched to OpenSensor by position, and the enum is passed as its int
            // value.
            DLLFunc f = Run("OpenSensor", new object[]
            { 
                id,
                samplingRate, 
                range,
                 (int)sensorOperationType,
                 sensorModel
            });
            f.WaitTillFinished();
            if (f.IsError)
            {
                sensorid = 0;
                return false;
            }
            // On success the value returned by the native call itself becomes sensorid. On failure
            // sensorid is set to 0.
            sensorid = (int)f.Result;
            return true;
        }

        /// <summary>
        /// To open SSS device using PC port. 
        /// </summary>
        /// <param name="i">Hardware option</param>
        /// <param name="intoptions">Interface option</param>
        /// <param name="options">Main option ( Cont/Trigger, SSS option and Index)</param>
        /// <param name="options1">Reserved for future use</param>
        /// <returns></returns>
        public bool OpenSensorSecEx(DLLInterfaceId i, int intoptions, int options, int options1, out int sensorid)
        {
            DLLFunc f = Run("OpenSensorSec", new object[]
            { 
               (int) i,
               intoptions, 
               options,
                options1
            });
            f.WaitTillFinished();
            if (f.IsError)
            {
                sensorid = 0;
                return false;
            }
            // Same rule as OpenSensorEx: the native return value becomes sensorid, and 0 is used
            // on failure.
            sensorid = (int)f.Result;
            return true;
        }

        /// <summary>
        /// Close SSS
        /// </summary>
        /// <param name="sensorid">SSS Id</param>
        /// <returns>Success or Failed. If failed, please check error log to get reason.</returns>
        public bool CloseSensorEx(int sensorid)
        {
            DLLFunc f = Run("CloseSensor", new object[] { sensorid });
            f.WaitTillFinished();
            return !(f.IsError ||  ((int)f.Result) != 0 );
        }

        #endregion


        /// <summary>
        /// For test fixture only. Use DLLFixit instead.
        /// </summary>
        /// <param name="comportstr"></param>
        /// <param name="baudrate"></param>
        /// <param name="log"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        public DLLEResultCode Open(string comportstr, int baudrate, ILogger log, IAutoProcessor con)
        {
       
            // InitDLL hands _comportstr and _baudrate to Init, so the port and baud rate have to
            // be stored before StartThread. Logger and processor are stored first as well.
            _log = log;
            _con = con;

            _comportstr = comportstr;
            _baudrate = baudrate;

            StartThread();
            // Always returns OK. A failure of Init is not reported through this result.
            return DLLEResultCode.OK;
        }

        /// <summary>
        /// For test fixture only. Use DLLFixit instead.
        /// </summary>
        public void Close()
        {
            StopThread();
        }


        protected override void StopProcessDLL()
        {
           
        }


        /// <summary>
        /// String: pipe name
        /// </summary>
        /// <returns></returns>
        protected override string GetStdOutPipeName()
        {
            return _pipename;
        }


        protected override bool InitDLL()
        {
            // The native library keeps the _dataproc callback and may call it later, so the
            // delegate must stay referenced from managed code the whole time. A field on the
            // singleton does that. Init must return exactly 0 to count as success.
            return   Init(_comportstr, _baudrate, 1, GetStdOutPipeName(), _dataproc) == 0;
        }

        protected override void FinitDLL()
        {
            // The result of Finit is ignored.
            Finit();
        }

        protected override void PowerOffDLL()
        {

        }
    }
}
