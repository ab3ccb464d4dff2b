/*
 * Loads an array of register descriptions from an XML file. It then clears their updated flags, so
 * no PORV result shows until fresh values arrive, and builds a RegsDB over the loaded pool.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace BrimeLor
{
    public class RegsPool
    {
        public RegInfo[] Regs;
        public bool IsEnabled;
        RegsDB _db;

        public RegsDB DB
        {
            get
            {
                return _db;
            }
        }
        public void Load(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(RegInfo[]));
            using (FileStream fs = File.Open(filename, FileMode.Open))
            {
                // DTD processing is prohibited and no resolver is set, so the file cannot pull in
                // external entities.
                XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                Regs = serializer.Deserialize(reader) as RegInfo[];
            }
            DisableValueFlags();
            // Built only after Regs is loaded and the flags are cleared, since it is constructed
            // from this pool.
            _db = new RegsDB(this);
            _db.Init();
        }

        public void DisableValueFlags()
        {
            if (Regs != null)
                foreach (RegInfo ri in Regs)
                    ri.IsValueUpdated = false;
        }
    }
}
