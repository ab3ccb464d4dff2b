using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BrimeLor
{
    /// <summary>
    /// The sensor configurations of the saved project file, an XML file in the working folder.
    /// </summary>
    public class BoardCfgCollection : IEnumerable<BoardCfg>
    {
        public const string CFGFILE = "BrimeLor.cfg.xml";

        List<BoardCfg> _data = new List<BoardCfg>();

        /// <summary>
        /// Replaces the list with the saved configurations. Each gets its board by name and its
        /// settings rebuilt from the board's driver; one whose board is gone, or whose driver
        /// cannot be created, is logged and dropped.
        /// </summary>
        public void Load(BoardInfoCollection boards, ILogger log)
        {
            _data.Clear();
            if (!File.Exists(CFGFILE))
                return;

            BoardCfg[] cfgs;
            try
            {
                using (FileStream fs = File.OpenRead(CFGFILE))
                {
                    cfgs = (BoardCfg[])new XmlSerializer(typeof(BoardCfg[])).Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                log.WriteLine("Configurations not loaded: " + e.Message);
                return;
            }

            foreach (BoardCfg cfg in cfgs)
            {
                cfg.UpdateBoardInfoName(boards);
                if (cfg.Info == null)
                {
                    log.WriteLine("Configuration '" + cfg.Id + "' dropped: its sensor definition is gone");
                    continue;
                }
                try
                {
                    BoardBase.SettingsBase settings = BoardPlugin.Create(cfg.Info.FullClassFiles, cfg.Info.ClassName, log).GetSettings();
                    settings.FromString(cfg.GetSettingsText());
                    cfg.Settings = settings;
                }
                catch (Exception e)
                {
                    log.WriteLine("Configuration '" + cfg.Id + "' dropped: " + e.Message);
                    continue;
                }
                _data.Add(cfg);
            }
        }

        public void Save()
        {
            using (FileStream fs = File.Create(CFGFILE))
            {
                new XmlSerializer(typeof(BoardCfg[])).Serialize(fs, _data.ToArray());
            }
        }

        public void Add(BoardCfg cfg)
        {
            _data.Add(cfg);
        }

        public void Remove(BoardCfg cfg)
        {
            _data.Remove(cfg);
        }

        public BoardCfg Find(BoardBase drv)
        {
            return _data.Find(c => c.Drv == drv);
        }

        public BoardCfg Find(int sensorNumber)
        {
            return _data.Find(c => c.sensorNumber == sensorNumber);
        }

        /// <summary>
        /// The text itself when no configuration has it as Id, else the text with the first free
        /// number added: "A" gives "A 2", then "A 3".
        /// </summary>
        public string CreateUniqueId(string text)
        {
            string id = text;
            for (int n = 2; _data.Exists(c => c.Id == id); n++)
                id = text + " " + n;
            return id;
        }

        public IEnumerator<BoardCfg> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
