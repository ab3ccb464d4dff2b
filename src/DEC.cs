/*
 * Defines a version attribute, a description attribute and QuickRun, which collects the public
 * methods of an object whose names begin with PROC_ into a list of named delegates.
 * DescriptionAttribute text becomes a procedure's description, as it marks the listed properties
 * of board settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace BrimeLor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class VersionAttribute : Attribute
    {
        private string _version;
        public string Version { get { return _version; } }
        public VersionAttribute(int vermaj, int vermin, int verbld)
        {
            // Joins the three numbers with dots, so (1, 2, 30) gives 1.2.30.
            _version = string.Format("{0}.{1}.{2}", vermaj, vermin, verbld);
        }
    }
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : Attribute
    {
        private string _text;
        public string Text { get { return _text; } }
        public DescriptionAttribute(string text)
        {
            _text = text;
        }
    }
    //------------------------------
    public class QuickRun
    {
        private const string QUICKRUNPROCPREFIX = "PROC_";
        //-----------------------------------
        public struct Info
        {
            public QuickRunProc Proc;
            public string Name;
            public string Description;
        }
        //-----------------------------------
        protected List<Info> _qrunproclist = new List<Info>();
        //-----------------------------------
        public QuickRun(object parent)
        {
            Fill(parent);
        }
        //-----------------------------------
        public IEnumerable<Info> Get()
        {
            return _qrunproclist;
        }
        //-----------------------------------
        private string CreateName(string fncname)
        {
            // A prefixed name loses the prefix, so PROC_Reset_All becomes Reset_All; any other
            // name has its underscores turned into spaces.
            if (!fncname.StartsWith(QUICKRUNPROCPREFIX))
                return fncname.Replace("_", " ");
            return fncname.Substring(QUICKRUNPROCPREFIX.Length);
        }
        //-----------------------------------
        private void Fill(Object obj)
        {
            // GetMethods lists the public methods of obj's runtime type. Each match is bound to
            // obj by name, so it must fit the QuickRunProc signature, or CreateDelegate throws.
            // Without a DescriptionAttribute, the description repeats the derived name.
            foreach (var mi in obj.GetType().GetMethods().Where(m => m.Name.StartsWith(QUICKRUNPROCPREFIX)))
            {
                var descr = mi.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>().FirstOrDefault();
                var proc = System.Delegate.CreateDelegate(typeof(QuickRunProc), obj, mi.Name) as QuickRunProc;
                _qrunproclist.Add(new Info() { Proc = proc, Description = descr == null ? CreateName(mi.Name) : descr.Text, Name = CreateName(mi.Name) });
            }
        }
        //-----------------------------------
        public bool IsEmpty { get { return _qrunproclist.Count() == 0; } }

        //-----------------------------------
    }


}
