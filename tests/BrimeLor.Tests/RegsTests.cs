/*
 * Loads the Ultrasonic Range Board register map from the board's regs.xml and checks RegsDB
 * lookups, along with the bit and byte helpers that need no file.
 */
using System.IO;
using Xunit;

namespace BrimeLor.Tests
{
    public class RegsTests
    {
        static RegsDB LoadBoardRegs()
        {
            var pool = new RegsPool();
            pool.Load(Path.Combine("data", "UltrasonicRangeBoard", "regs.xml"));
            return pool.DB;
        }

        [Fact]
        public void FindGivesRegistersAndBitFields()
        {
            var db = LoadBoardRegs();
            long address;
            int bitpos, size;

            Assert.True(db.Find("TX_FREQ", out address, out bitpos, out size));
            Assert.Equal(0x120, address);
            Assert.Equal(0, bitpos);
            Assert.Equal(16, size);

            // A bit field gives the address of the register that holds it, plus its offset and
            // width; a whole register comes back with offset 0.
            Assert.True(db.Find("GAIN", out address, out bitpos, out size));
            Assert.Equal(0x10, address);
            Assert.Equal(1, bitpos);
            Assert.Equal(3, size);

            Assert.False(db.Find("NO_SUCH", out address, out bitpos, out size));
        }

        [Fact]
        public void GetPORVTakesBankAndAddress()
        {
            var db = LoadBoardRegs();
            int value;
            Assert.True(db.GetPORV(0x120, out value));
            Assert.Equal(16000, value);
            Assert.False(db.GetPORV(0x20, out value));
        }

        [Fact]
        public void BitCopyMovesBitsAndRefusesOutOfRange()
        {
            var dst = new byte[] { 0xFF, 0x00 };
            // 0x05 is 101 in binary, so destination bits 6, 7 and 8 become 1, 0 and 1. Clearing
            // bit 7 turns 0xFF into 0x7F, and setting bit 0 of the second byte gives 0x01.
            Assert.True(RegsDB.BitCopy(dst, 6, new byte[] { 0x05 }, 0, 3));
            Assert.Equal(new byte[] { 0x7F, 0x01 }, dst);

            var untouched = new byte[2];
            // Bits 14 to 16 run past the 16-bit destination, and bits 6 to 8 run past the 8-bit
            // source. Both calls refuse, and neither writes a partial result.
            Assert.False(RegsDB.BitCopy(untouched, 14, new byte[] { 0xFF }, 0, 3));
            Assert.False(RegsDB.BitCopy(untouched, 0, new byte[] { 0xFF }, 6, 3));
            Assert.Equal(new byte[2], untouched);
        }

        [Fact]
        public void ByteConverterRefusesUnsupportedSizes()
        {
            Assert.Null(ByteConverter.LE.ToInt(new byte[] { 1, 2, 3 }, 0, 3));
        }
    }
}
