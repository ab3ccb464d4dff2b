using System.Collections.Generic;

namespace BrimeLor
{
    /// <summary>
    /// Name lookup over a RegsPool: a register name gives its whole width, a bit field name the
    /// bits of one register that share that name.
    /// </summary>
    public class RegsDB
    {
        private class Field
        {
            public long Address;
            public int BitPos;
            public int Size;
        }

        RegsPool _pool;
        Dictionary<string, Field> _fields = new Dictionary<string, Field>();
        Dictionary<int, int> _porv = new Dictionary<int, int>();

        public RegsDB(RegsPool pool)
        {
            _pool = pool;
        }

        public void Init()
        {
            _fields.Clear();
            _porv.Clear();
            if (_pool.Regs == null)
                return;
            foreach (RegInfo ri in _pool.Regs)
            {
                _porv[ri.BankAndAddress] = ri.porv;
                if (!string.IsNullOrEmpty(ri.name))
                    _fields[ri.name] = new Field() { Address = ri.BankAndAddress, BitPos = 0, Size = ri.BitWidth };
            }
            // Register names win over bit field names.
            foreach (RegInfo ri in _pool.Regs)
            {
                var bits = new Dictionary<string, Field>();
                foreach (RegInfo.RegBitInfo b in ri.GetAllBits())
                {
                    if (string.IsNullOrEmpty(b.name) || _fields.ContainsKey(b.name))
                        continue;
                    Field f;
                    if (!bits.TryGetValue(b.name, out f))
                    {
                        bits[b.name] = new Field() { Address = ri.BankAndAddress, BitPos = b.pos, Size = 1 };
                        continue;
                    }
                    if (b.pos < f.BitPos)
                        f.BitPos = b.pos;
                    f.Size++;
                }
                foreach (var kvp in bits)
                    _fields[kvp.Key] = kvp.Value;
            }
        }

        public bool Find(string name, out long address, out int bitpos, out int size)
        {
            Field f;
            if (name == null || !_fields.TryGetValue(name, out f))
            {
                address = 0;
                bitpos = 0;
                size = 0;
                return false;
            }
            address = f.Address;
            bitpos = f.BitPos;
            size = f.Size;
            return true;
        }

        /// <summary>
        /// regnum is the register's bank and address, as RegInfo.BankAndAddress gives it.
        /// </summary>
        public bool GetPORV(int regnum, out int value)
        {
            return _porv.TryGetValue(regnum, out value);
        }

        /// <summary>
        /// Copies size bits from src at srcbit to dst at dstbit, bit 0 being the low bit of byte 0.
        /// False, with nothing copied, when a bit falls outside either array.
        /// </summary>
        public static bool BitCopy(byte[] dst, int dstbit, byte[] src, int srcbit, int size)
        {
            if (dst == null || src == null || dstbit < 0 || srcbit < 0 || size < 0)
                return false;
            if (dstbit + size > dst.Length * 8 || srcbit + size > src.Length * 8)
                return false;
            for (int i = 0; i < size; i++)
            {
                int s = srcbit + i, d = dstbit + i;
                if ((src[s / 8] & (1 << (s % 8))) != 0)
                    dst[d / 8] |= (byte)(1 << (d % 8));
                else
                    dst[d / 8] &= (byte)~(1 << (d % 8));
            }
            return true;
        }
    }
}
