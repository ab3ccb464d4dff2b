/*
 * Describes one device register for XML loading and display: its bank, address, access flags,
 * power-on reset value (porv) and per-bit descriptions. Setting Value pushes it into each bit
 * entry present at that moment, so every RegBitInfo can report its own bit, and marks the register
 * updated. The PORV checks give a result only after such an update. The bit array is padded to a
 * multiple of eight entries and grows when a higher bit is requested.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace BrimeLor
{
    public class RegInfo
    {
        const int MAXBITWIDTH = 32;
        const int MINBITWIDTH = 8;

        int? _value;
        bool _isvalueupdated;
        int bitwidth;

        public int bank;
        public int address;
        public string name;
        public bool canread;
        public bool canwrite;
        public int porv;

        static RegBitInfo[] EMPTY = new RegBitInfo[0];
        RegBitInfo[] bit;

        public RegInfo()
        {
            bitwidth = 8;
            bit = EMPTY;
            canread = false;
            canwrite = false;
            RepackBits(bitwidth);
        }

        [XmlElement("bitwidth")]
        public int BitWidth
        {
            get
            {
                return bitwidth;
            }

            // Widths below 8 are raised to 8. The bit array is not resized here; only GetBit grows
            // it.
            set
            {
                bitwidth = value;
                if (bitwidth < MINBITWIDTH)
                    bitwidth = MINBITWIDTH;
            }
        }

        [XmlIgnore]
        public int BytesWidth
        {
            get
            {
                // Integer division: 12 bits give 1 byte and 16 give 2.
                return BitWidth / 8;
            }
        }

        [XmlArray("bit")]
        public RegBitInfo[] Bits
        {
            get
            {
                return bit;
            }

            // XML deserialization assigns the bit list here, replacing the eight placeholders made
            // by the constructor.
            set
            {
                bit = value;
            }
        }

        public RegBitInfo GetBit(int index)
        {
            // Grows the array so that index is valid: index 9 asks for width 10, which rounds up
            // to 16 entries.
            RepackBits(index + 1);
            return bit[index];
        }

        private void RepackBits(int newwidth)
        {
            // Returns when the array is already longer than needed; at an equal length the array
            // is rebuilt at the same size.
            if (newwidth < bit.Length)
                return;
            // Rounds up to whole bytes: 10 becomes (1 + 1) * 8 = 16, and 8 stays 8.
            int newarraywidth = (newwidth / 8 + (newwidth % 8 == 0 ? 0 : 1)) * 8;
            RegBitInfo[] nbit = new RegBitInfo[newarraywidth];
            for (int i = 0; i < newarraywidth; i++)
            {
                if (i < bit.Length)
                    nbit[i] = bit[i];
                else
                {
                    // New entries know their position but have no index, and they keep ParentValue
                    // 0 until Value is next set.
                    nbit[i] = new RegBitInfo();
                    nbit[i].pos = i;
                    nbit[i].index = null;
                }
            }
            bit = nbit;
        }

        public IEnumerable<RegBitInfo> GetAllBits()
        {
            return bit;
        }

        public class RegBitInfo
        {
            public int pos;
            public int? index;
            public string name;
            public string description;

            int _parentvalue;

            public RegBitInfo()
            {
            }

            public bool Value
            {
                get
                {
                    // Tests bit pos of the last value pushed in: pos 3 with 0x0C masks to 0x08, so
                    // the result is true.
                    return ((_parentvalue & (1 << pos)) != 0);
                }
            }

            public int ParentValue
            {
                set
                {
                    _parentvalue = value;
                }
            }
        }

        public int Value
        {
            get
            {
                // Reads 0 before any value is set; ValueHEX tells that case apart by returning an
                // empty string.
                return _value ?? 0;
            }

            set
            {
                _isvalueupdated = true;
                _value = value;
                foreach (RegBitInfo b in bit)
                {
                    b.ParentValue = value;
                }
            }
        }

        public string HexFormat
        {
            get
            {
                // Builds the specifier from the byte width: 16 bits give X04, so 5 prints as
                // 0x0005.
                return string.Format("X0{0}", BytesWidth * 2);
            }
        }

        public string ValueHEX
        {
            get
            {
                if (_value == null)
                    return string.Empty;
                return string.Format("0x{0:" + HexFormat + "}", _value);
            }
        }

        public string ValuePORV
        {
            get
            {
                return string.Format("0x{0:" + HexFormat + "}", porv);
            }
        }

        public bool IsPORVMet
        {
            get
            {
                // Both checks stay false until a value is set while the updated flag is on;
                // RegsPool clears that flag after loading.
                return _value != null && _isvalueupdated && porv == _value;
            }
        }

        public bool IsPORVNotMet
        {
            get
            {
                return _value != null && _isvalueupdated && porv != _value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Address
        {
            get
            {
                // At least two uppercase hex digits: 10 gives 0A.
                return string.Format("{0:X02}", address);
            }
        }

        public int Bank
        {
            get
            {
                return bank;
            }
        }
        
        public bool IsValueUpdated
        {
            get
            {
                return _isvalueupdated;
            }

            set
            {
                _isvalueupdated = value;
            }
        }

        public int BankAndAddress
        {
            get
            {
                return ConcatenateBankAndAddress(bank, address);
            }
        }

        public static int ConcatenateBankAndAddress(int bank, int address)
        {
            // The bank sits above the low byte: bank 2 with address 0x1A gives 0x21A. The address
            // must fit in 8 bits for the pair to stay distinct.
            return ((bank << 8) | address);
        }
    }
}
