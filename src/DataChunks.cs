using System;
using System.Collections.Generic;

namespace BrimeLor
{
    // implements RAW data from physical sensors
    public class DataChunks
    {
        //--------------------------------
        List<Byte[]> _chunks;
        bool _isvalid;
        //--------------------------------
        /// <summary>
        /// Buffer from physical sensor, interpret as a linear array of structs
        /// with the size of data[_size], every field is an Float
        /// </summary>
        public DataChunks(Byte[] data, int size)
        {
            // A null or empty buffer, or one whose length is not a whole multiple of size, leaves
            // IsValid false and Data null. A size of zero throws on the modulo.
            if (data == null || data.Length == 0 || data.Length % size != 0)
            {
                _isvalid = false;
                _chunks = null;
                return;
            }
            _chunks = new List<Byte[]>();
            // Each record gets its own copy: a 12-byte buffer with size 4 becomes three 4-byte
            // arrays.
            for (int i = 0, l = data.Length / size; i < l; i++)
            {
                var chunk = new Byte[size];
                Array.Copy(data, size * i, chunk, 0, size);
                _chunks.Add(chunk);
            }
            _isvalid = true;
        }
        //--------------------------------
        public bool IsValid
        {
            get { return _isvalid; }
        }
        //--------------------------------
        public IEnumerable<Byte[]> Data
        {
            get { return _chunks; }
        }
        //--------------------------------

    }
}
