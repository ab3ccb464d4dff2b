/*
 * Holds one timestamped record of float fields and formats it as a comma-separated line.
 */
using System.Linq;
using System.Text;

namespace BrimeLor
{
    // implements a single record consists of float-type fields
    public class SensorData
    {
        public const int FMAX = 15;
        //---------------------------------
        long _timestamp = 0;
        float[] _data = null;
        //---------------------------------
        public SensorData(long timestamp, params float[] data)
        {
            _timestamp = timestamp;
            // Keeps the array itself, so an array passed directly instead of as separate arguments
            // stays shared with the caller.
            _data = data;
        }
        //---------------------------------
        public int Count
        {
            get { return _data.Length; }
        }
        //---------------------------------
        public float F0 { get { return _data[0]; } }
        /// <summary>
        /// Like F0, these and GetAt index the array directly and throw IndexOutOfRangeException
        /// when the record has fewer fields.
        /// </summary>
        public float F1 { get { return _data[1]; } }
        public float F2 { get { return _data[2]; } }
        public float F3 { get { return _data[3]; } }
        //---------------------------------
        public long Timestamp { get { return _timestamp; } }
        //---------------------------------
        public float GetAt(int index)
        {
            return _data[index];
        }
        //---------------------------------
        public override string ToString()
        {
            // Timestamp first, then every field, each followed by a comma: timestamp 12 with
            // fields 1.5 and 2 gives "12,1.5,2," in a culture that uses '.' as the decimal mark.
            StringBuilder sb = new StringBuilder();
            sb.Append(Timestamp.ToString());
            sb.Append(",");
            foreach (float n in _data)
            {
                sb.Append(n.ToString());
                sb.Append(",");
            }
            return sb.ToString();
        }
        //---------------------------------

    }
}
