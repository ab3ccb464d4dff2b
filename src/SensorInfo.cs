/*
 * Describes a board as read from XML (name, files, driver class) and resolves its relative file
 * names against BaseDir. BoardCfg holds one board entry of a saved project: its XML keeps only
 * names and settings text, and live objects are attached to it separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace BrimeLor
{
    public class SensorInfo
    {
        /// <summary>
        /// General Purpose
        /// </summary>
        public const string BOARDINFOFILE = "info.idl.xml";
        public const string BOARDSDIR = "data";

        public string Name { get; set; }
        public string ImageFile { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
        public string RegsFile { get; set; }
        public string ClassName { get; set; }
        [XmlArray(ElementName="SourceFiles")]
        [XmlArrayItem("File")]
        public string[] ClassFiles { get; set; }

        /// <summary>
        /// Excluded from XML; GetFullFileName prefixes relative names with it.
        /// </summary>
        [XmlIgnore]
        public string BaseDir=string.Empty;

        public int locationOnBoard { get; set; }
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
                return Name;
            return "Empty BoardInfo";
        }

        /// <summary>
        /// A name without a volume separator (':' on Windows) is joined to BaseDir, so with BaseDir
        /// data\x, "regs.xml" becomes data\x\regs.xml, while "C:\regs.xml" is returned as is; fn
        /// must not be null.
        /// </summary>
        public string GetFullFileName(string fn)
        {
            if (!fn.Contains(Path.VolumeSeparatorChar))
                return Path.Combine(BaseDir, fn);
            return fn;
        }
        [XmlIgnore]
        public string[] FullClassFiles
        {
            get
            {
                // Builds a new array on every read, and an empty one when no class files are
                // listed.
                if (ClassFiles == null || ClassFiles.Length == 0) return new string[0];
                var ret = new string[ClassFiles.Length];
                for (int i = 0; i < ClassFiles.Length; i++)
                    ret[i] = GetFullFileName(ClassFiles[i]);
                return ret;
            }
        }
        [XmlIgnore]
        public BoardBase Drv;
    }
    


    /// <summary>
    /// this class used for holding information from the saved project file
    /// </summary>
    public class BoardCfg
    {
        /// <summary>
        /// [NonSerialized] covers binary serialization and [XmlIgnore] covers XmlSerializer, so
        /// these runtime links are not saved.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public SensorInfo Info;
        [NonSerialized]
        [XmlIgnore]
        public BoardBase Drv;
        [NonSerialized]
        [XmlIgnore]
        public BoardBase.SettingsBase Settings;
        [NonSerialized]
        [XmlIgnore]
        public bool IsRunning;

        /// <summary>
        /// Unlike IsRunning, this is saved in the XML.
        /// </summary>
        public bool IsPaused = false;
        [XmlIgnore]
        public RegsPool Regs;

        public string displayId { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public bool IsAutoRun { get; set; }

        public int sensorNumber { get; set; }
        public SensorOperationType operatingType { get; set; }

        [XmlIgnore]
        public string ScriptVersion { get; set; }

        #region BOARD INFO
        private string _boardinfoname;
        /// <summary>
        /// Reads the linked Info name but writes only to _boardinfoname, so a name loaded from XML
        /// is kept until UpdateBoardInfoName looks it up in the collection.
        /// </summary>
        public string BoardInfoName { get { return Info == null ? string.Empty : Info.Name; } set { _boardinfoname = value; } }
        public void UpdateBoardInfoName(BoardInfoCollection boards)
        {
            Info = boards.Find(_boardinfoname);
        }
        #endregion

        #region BOARD SETTINGS
        private string _settingstext;
        /// <summary>
        /// Same split as BoardInfoName: saving writes the live Settings text, and loading stores
        /// the raw text, which GetSettingsText returns.
        /// </summary>
        public string SettingsText { get { return Settings == null ? string.Empty : Settings.ToString(); } set { _settingstext = value; } }
        public string GetSettingsText() { return _settingstext; }
        /// <summary>
        /// Copies every described property of Settings into the driver's own settings object by
        /// name; names Settings lacks and values the driver's settings reject are skipped. Drv must
        /// be set whenever Settings is.
        /// </summary>
        public void CloneProperties()
        {
            if (Settings == null) return;
            var settingsreal = this.Drv.GetSettings();
            var settingstmp = this.Settings;
            foreach (var f in settingsreal.GetProperties())
            {
                Object o;
                if (!settingstmp.Get(f, out o))
                    continue;
                settingsreal.Set(f, o);
            }
        }
        #endregion

        [NonSerialized]
        [XmlIgnore]
        public List<object> TmpTabs = new List<object>();
    }
}
