/*
 * Converts integers and floats to and from 1-, 2- or 4-byte arrays in little- or big-endian order.
 * Both orders share one base class built on BitConverter; each subclass's Shuffle only decides
 * whether the bytes BitConverter produces or expects pass through unchanged or are reversed.
 * Unsupported sizes return null instead of throwing.
 */
using System;
using System.Linq;

namespace BrimeLor {
    public static class ByteConverter {
        public static IByteConverter LE = new ByteConverterLE();
        public static IByteConverter BE = new ByteConverterBE();
    }

    abstract class ByteConverterBase {
        abstract protected byte[] Shuffle(byte[] LEdata);

        public byte[] ToByte(long v, int bytesize) {
            switch(bytesize) {
            case 1:
                return new byte[] {(byte)v };
            case 2:
                // The cast keeps only the low bytes: ToByte(0x12345, 2) yields the bytes of
                // 0x2345, which is {0x45, 0x23} with LE on a little-endian host.
                return Shuffle(BitConverter.GetBytes((UInt16)v));
            case 4:
                return Shuffle(BitConverter.GetBytes((UInt32)v));
            default:
                return null;
            }
        }

        public long? ToInt(byte[] v) {
            switch (v.Length) {
            case 1:
                return v[0];
            case 2:
                // Two bytes are read as signed, so LE.ToInt(new byte[]{0xFF, 0xFF}) is -1, while
                // one byte is unsigned, 0 to 255.
                return BitConverter.ToInt16(Shuffle(v), 0);
            case 4:
                return BitConverter.ToInt32(Shuffle(v), 0);
            default:
                return null;
            }
        }

        public float? ToFloat(byte[] v) {
            switch (v.Length) {
            case 1:
                return v[0];
            case 2:
                // A 2-byte value becomes the signed integer converted to float, not a
                // half-precision float.
                return BitConverter.ToInt16(Shuffle(v), 0);
            case 4:
                return BitConverter.ToSingle(Shuffle(v), 0);
            default:
                return null;
            }
        }

        private byte[] SubArray(byte[] data, int index, int length) {
            byte[] result = new byte[length];
            // Array.Copy throws when startindex plus size runs past the end of the array.
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public long? ToInt(byte[] v, int startindex, int size) {
            return ToInt(SubArray( v, startindex, size));
        }

        public float? ToFloat(byte[] v, int startindex, int size) {
            return ToFloat(SubArray(v, startindex, size));
        }

        public byte[] ToByte(byte v) {
            return ToByte(v, 1);
        }

        public byte[] ToByte(ushort v) {
            return ToByte(v, 2);
        }

        public byte[] ToByte(short v) {
            return ToByte(v, 2);
        }

        public byte[] ToByte(uint v) {
            return ToByte(v, 4);
        }

        public byte[] ToByte(int v) {
            return ToByte(v, 4);
        }

	}

	class ByteConverterLE : ByteConverterBase, IByteConverter {
		protected override byte[] Shuffle(byte[] LEdata) {
			return LEdata;
		}
	}

	class ByteConverterBE : ByteConverterBase, IByteConverter  {
		protected override byte[] Shuffle(byte[] LEdata) {
			// Reversing turns BitConverter's little-endian order into big-endian: on a
			// little-endian host BE.ToByte((ushort)0x1234) gives {0x12, 0x34}.
			return LEdata.Reverse().ToArray();
		}
	}

}
