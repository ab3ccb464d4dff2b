/*
 * Describes how a data stream is laid out: a name plus a column-name array and a format array,
 * with constructors that fill every column's format from one value.
 */
namespace BrimeLor
{
    public class SensorDataFormat
    {
        /// <summary>
        /// Shared empty arrays used when there are no columns.
        /// </summary>
        private static string[] NOCOLUMNS = new string[0];
        private static DataFormat[] NOFORMAT = new DataFormat[0];
        //--------------------------------
        public bool NoDisplayLogOnly;
        //--------------------------------
        public SensorDataFormat(string name)
            : this(name, NOCOLUMNS)
        {
        }
        //--------------------------------
        public SensorDataFormat(string name, string[] colnames)
            : this(name, colnames, GenerateFormat(colnames.Length, DataFormat.Default))
        {
        }
        //--------------------------------
        public static DataFormat[] GenerateFormat(int n, DataFormat f)
        {
            // Repeats f n times, so n = 3 gives [f, f, f]; n = 0 returns the shared empty array
            // instead of a new one.
            if (n == 0) return NOFORMAT;
            var ret = new DataFormat[n];
            for (int i = 0; i < n; i++)
            {
                ret[i] = f;
            }
            return ret;
        }
        //--------------------------------
        public SensorDataFormat(string name, string[] colnames, DataFormat format)
            : this(name, colnames, GenerateFormat(colnames.Length, format))
        {
        }
        //--------------------------------
        public SensorDataFormat(string name, string[] colnames, DataFormat[] format)
        {
            // Stores both arrays as given, without copying them or comparing their lengths.
            Name = name;
            ColNames = colnames; Format = format;
        }
        //--------------------------------
        public string Name { get; set; }
        public string[] ColNames;
        //-------------------------------
        public DataFormat[] Format;
        //--------------------------------

    }
}
