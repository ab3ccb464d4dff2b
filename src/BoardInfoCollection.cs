using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BrimeLor
{
    /// <summary>
    /// Board definitions, each read from SensorInfo.BOARDINFOFILE in its own folder.
    /// </summary>
    public class BoardInfoCollection : IEnumerable<SensorInfo>
    {
        List<SensorInfo> _data = new List<SensorInfo>();

        public void Clear()
        {
            _data.Clear();
        }

        /// <summary>
        /// Reads every immediate subfolder of dir (the working directory when empty) that holds a
        /// definition. A missing dir is skipped; a file that fails is logged and skipped, and a
        /// name already loaded is not added again.
        /// </summary>
        public void LoadDir(string dir, ILogger log)
        {
            string root = string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir;
            if (!Directory.Exists(root))
                return;

            XmlSerializer serializer = new XmlSerializer(typeof(SensorInfo));
            foreach (string sub in Directory.GetDirectories(root))
            {
                string fn = Path.Combine(sub, SensorInfo.BOARDINFOFILE);
                if (!File.Exists(fn))
                    continue;
                try
                {
                    SensorInfo info;
                    using (FileStream fs = File.OpenRead(fn))
                    {
                        info = (SensorInfo)serializer.Deserialize(fs);
                    }
                    info.BaseDir = sub;
                    if (Find(info.Name) == null)
                        _data.Add(info);
                }
                catch (Exception e)
                {
                    log.WriteLine("Sensor definition '" + fn + "' error: " + e.Message);
                }
            }
        }

        public bool IsEmpty { get { return _data.Count == 0; } }

        public int Length { get { return _data.Count; } }

        public SensorInfo Find(string name)
        {
            foreach (SensorInfo info in _data)
            {
                if (info.Name == name)
                    return info;
            }
            return null;
        }

        public IEnumerator<SensorInfo> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
