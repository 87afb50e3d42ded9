/*
 * Exercises the read and write calls of a PLCBase built by the shared test base. It covers bit,
 * word, double-word and block access, string and ASCII encodings, text formatting of read words,
 * waits tied to the background update cycle, language lookup and the address span helper. Create
 * returns an instance that is not activated, so it serves only calls that need no activation.
 * Activate returns a running instance, and isSimul: false selects a real link. Each index passed
 * to these calls is a position in a map table, and range checks follow that table's size.
 */
using System.Collections.Generic;
using Aurora.Api;
using AuroraPLC;
using Xunit;
using static AuroraPLC.PLCBase;

namespace AuroraPLC.Tests
{
    public class ReadWriteTests : PlcTestBase
    {
        /// <summary>
        /// Range failures come back as plain int codes, so the enum value is cast once for
        /// comparison.
        /// </summary>
        private const int ErrRange = (int)MMIError.ErrRange;

        [Fact]
        public void BitCalls()
        {
            // An instance that was created but never activated refuses both reads and writes with
            // ErrPlcNotActivated.
            var inactive = Create();
            Assert.Equal((int)MMIError.ErrPlcNotActivated, inactive.ReadBit(0).Item1);
            Assert.Equal((int)MMIError.ErrPlcNotActivated, inactive.WriteBit(0, true));

            var plc = Activate();
            // The trailing flag picks the table, and the pairing is inverted. A WriteBit with true
            // is seen by ReadBit with false, not by ReadBit with true. The M writes below show the
            // other pairing: WriteBit with false is seen by the default ReadBit.
            Assert.Equal(0, plc.WriteBit(2, true, ePLCDevice.B, true));
            Assert.Equal(0, plc.ReadBit(2, out bool output, ePLCDevice.B, false));
            Assert.True(output);
            Assert.False(plc.ReadBit(2, ePLCDevice.B, true).Item2);
            Assert.Equal(0, plc.WriteBit(3, true, ePLCDevice.M, false));
            Assert.True(plc.ReadBit(3, ePLCDevice.M).Item2);
            Assert.False(plc.ReadBit(3, ePLCDevice.M, false).Item2);

            // Indexes are checked against the chosen table: 32 is one past the 32 B inputs, 16 is
            // one past the 16 entries a default B write reaches, and negative indexes fail too.
            Assert.Equal(ErrRange, plc.ReadBit(32).Item1);
            Assert.Equal(ErrRange, plc.WriteBit(16, true, ePLCDevice.B));
            Assert.Equal(ErrRange, plc.ReadBit(-1, ePLCDevice.M).Item1);

            // AllBitClear with true empties only the B table that WriteBit with true filled; the M
            // bit written earlier survives.
            plc.AllBitClear(ePLCDevice.B, true);
            Assert.False(plc.ReadBit(2, ePLCDevice.B, false).Item2);
            Assert.True(plc.ReadBit(3, ePLCDevice.M).Item2);

            // With a real link, the write with false that succeeds in simulation returns -15000
            // instead of 0.
            var real = Activate(isSimul: false);
            Assert.Equal(-15000, real.WriteBit(0, true, ePLCDevice.B, false));
        }

        [Fact]
        public void WordCalls()
        {
            var plc = Activate();
            // Words follow the same inverted flag pairing as bits: the default write is read back
            // with false, and a write with false is read back by the default read.
            Assert.Equal(0, plc.WriteWord(1, -5, ePLCDevice.W));
            Assert.Equal(-5, plc.ReadWord(1, ePLCDevice.W, false).value);
            Assert.Equal(0, plc.WriteWord(5, 7, ePLCDevice.D, false));
            Assert.Equal(0, plc.ReadWord(5, out short dWord, ePLCDevice.D));
            Assert.Equal(7, dWord);

            // A double word is stored low word first. 131071 is 0x1FFFF, so the low word 0xFFFF
            // reads as -1 and the high word as 1. -2 likewise splits into -2 then -1.
            Assert.Equal(0, plc.WriteDWord(2, 131071));
            Assert.Equal(new short[] { -1, 1 }, plc.ReadWordBlock(2, 2, ePLCDevice.W, false).rData);
            Assert.Equal(0, plc.WriteDWord(0, -2, ePLCDevice.D));
            Assert.Equal(new short[] { -2, -1 }, plc.ReadWordBlock(0, 2, ePLCDevice.D, false).rData);
            Assert.Equal(-2, plc.ReadDWord(0, ePLCDevice.D, false).value);
            // A double word at index 7 would also need index 8, one past the 8-word table, so it
            // is rejected.
            Assert.Equal(ErrRange, plc.ReadDWord(7, ePLCDevice.W, false).retVal);

            // The read with a divisor returns the stored value divided by it: 1500 / 1000.0 gives
            // 1.5. A divisor of 0.0005 yields ErrRange instead of a result.
            Assert.Equal(0, plc.WriteDWord(0, 1500, ePLCDevice.W, false));
            Assert.Equal((0, 1.5), plc.ReadDWord(0, 1000.0));
            Assert.Equal(ErrRange, plc.ReadDWord(0, 0.0005).Item1);

            // Block calls take start, count and data. Indexes 4..6 fit the 8-word table, while 6 +
            // 3 runs one past it. A count larger than the supplied array returns -3000000 rather
            // than ErrRange.
            Assert.Equal(0, plc.WriteWordBlock(4, 3, new short[] { 1, 2, 3 }, ePLCDevice.W, true));
            Assert.Equal(0, plc.ReadWordBlock(4, 3, out short[] block, ePLCDevice.W, false));
            Assert.Equal(new short[] { 1, 2, 3 }, block);
            Assert.Equal(ErrRange, plc.WriteWordBlock(6, 3, new short[] { 1, 2, 3 }));
            Assert.Equal(-3000000, plc.WriteWordBlock(0, 1, new short[0]));
        }

        [Fact]
        public void BitBlockCalls()
        {
            var plc = Activate();
            // Bits 1..3 are written with false and read back with the default call.
            // ReadBitBlockVal packs element i into bit i, so true at 1 and 3 gives 0b1010.
            Assert.Equal(0, plc.WriteBitBlock(1, 3, new[] { true, false, true }, ePLCDevice.B, false));
            Assert.Equal(new[] { false, true, false, true }, plc.ReadBitBlock(0, 4).rData);
            Assert.Equal((0, (ushort)0b1010), plc.ReadBitBlockVal(0, 4));
            // Asking for 20 bits returns the non-zero code 10100 but still the 16 bits that fit a
            // ushort. A start of 30 with 4 bits passes the end of the 32-entry table and fails.
            Assert.Equal((10100, (ushort)0b1010), plc.ReadBitBlockVal(0, 20));
            Assert.Equal(ErrRange, plc.ReadBitBlockVal(30, 4).Item1);

            // The ushort overload sends bit i of the value to entry start + i, so 0x8001 sets the
            // first and sixteenth entries. Writing 20 bits returns 10101, yet the first 16 are
            // stored.
            Assert.Equal(0, plc.WriteBitBlock(0, 16, (ushort)0x8001, ePLCDevice.B, true));
            Assert.Equal((0, (ushort)0x8001), plc.ReadBitBlockVal(0, 16, ePLCDevice.B, false));
            Assert.Equal(10101, plc.WriteBitBlock(0, 20, (ushort)0xFFFF, ePLCDevice.M, true));
            Assert.Equal((0, (ushort)0xFFFF), plc.ReadBitBlockVal(0, 16, ePLCDevice.M, false));
            // An empty array with a count of 1 gives the same -3000000 as the word block write.
            Assert.Equal(-3000000, plc.WriteBitBlock(0, 1, new bool[0]));
        }

        [Fact]
        public void StringWrites()
        {
            // The string overload reports through eSendResult instead of int codes and rejects an
            // instance that is not activated.
            Assert.Equal(eSendResult.Error_NotActivated, Create().WriteWordBlock(eDataType.Type_16Bit, 0, 1, new[] { "1" }));

            var plc = Activate();
            // Type_16Bit text is decimal by default, and each string fills one word.
            Assert.Equal(eSendResult.OK, plc.WriteWordBlock(eDataType.Type_16Bit, 0, 2, new[] { "-2", "300" }));
            Assert.Equal(new short[] { -2, 300 }, plc.ReadWordBlock(0, 2, ePLCDevice.W, false).rData);
            // The flag after the device makes the text hex, so FFFE stores -2; the table is still
            // the default one, read back with false.
            Assert.Equal(eSendResult.OK, plc.WriteWordBlock(eDataType.Type_16Bit, 2, 1, new[] { "FFFE" }, ePLCDevice.W, true));
            Assert.Equal(-2, plc.ReadWord(2, ePLCDevice.W, false).value);
            // Type_32Bit takes two words per string, low word first. 65538 is 0x10002, so words 3
            // and 4 hold 2 and 1. The final false writes the table the default read returns.
            Assert.Equal(eSendResult.OK, plc.WriteWordBlock(eDataType.Type_32Bit, 3, 1, new[] { "65538" }, ePLCDevice.D, false, false));
            Assert.Equal(new short[] { 2, 1 }, plc.ReadWordBlock(3, 2, ePLCDevice.D).rData);
            // Hex 1F as a 32-bit value leaves the high word 0.
            Assert.Equal(eSendResult.OK, plc.WriteWordBlock(eDataType.Type_32Bit, 4, 1, new[] { "1F" }, ePLCDevice.W, true));
            Assert.Equal(new short[] { 0x1F, 0 }, plc.ReadWordBlock(4, 2, ePLCDevice.W, false).rData);

            // Each kind of bad text has its own result: letters in decimal text, values outside
            // the short or int range, more than 4 or 8 hex digits, and non-hex characters. A
            // 20-digit decimal comes back as Error_DataType, not Error_DataRange.
            Assert.Equal(eSendResult.Error_DataIsNumeric, plc.WriteWordBlock(eDataType.Type_16Bit, 0, 1, new[] { "12a" }));
            Assert.Equal(eSendResult.Error_DataRange, plc.WriteWordBlock(eDataType.Type_16Bit, 0, 1, new[] { "40000" }));
            Assert.Equal(eSendResult.Error_DataRange, plc.WriteWordBlock(eDataType.Type_32Bit, 0, 1, new[] { "3000000000" }));
            Assert.Equal(eSendResult.Error_DataLength, plc.WriteWordBlock(eDataType.Type_16Bit, 0, 1, new[] { "12345" }, ePLCDevice.W, true));
            Assert.Equal(eSendResult.Error_DataLength, plc.WriteWordBlock(eDataType.Type_32Bit, 0, 1, new[] { "123456789" }, ePLCDevice.W, true));
            Assert.Equal(eSendResult.Error_DataType, plc.WriteWordBlock(eDataType.Type_16Bit, 0, 1, new[] { "XYZ" }, ePLCDevice.W, true));
            Assert.Equal(eSendResult.Error_DataType, plc.WriteWordBlock(eDataType.Type_32Bit, 0, 1, new[] { "99999999999999999999" }));

            // On a real link, the write with a final false fails as Error_Exception, as WriteBit
            // did with -15000.
            var real = Activate(isSimul: false);
            Assert.Equal(eSendResult.Error_Exception, real.WriteWordBlock(eDataType.Type_16Bit, 0, 1, new[] { "1" }, ePLCDevice.W, false, false));
        }

        [Fact]
        public void AsciiWrites()
        {
            // Two characters fit one word with the first in the low byte, so AB stores 0x4241.
            // Three characters for a single word fail with Error_Exception.
            var plc = Activate();
            string[] text = { "AB" };
            Assert.Equal(eSendResult.OK, plc.WriteWordBlockForAscii(6, 1, ref text));
            Assert.Equal(0x4241, plc.ReadWord(6, ePLCDevice.W, false).value);
            string[] tooLong = { "ABC" };
            Assert.Equal(eSendResult.Error_Exception, plc.WriteWordBlockForAscii(6, 1, ref tooLong));
        }

        [Fact]
        public void ConvertsWordsToText()
        {
            // Conv_ReadData needs no activation. Its arguments are type, low word, high word, a
            // hex flag and, for ASCII, a flag that shows zero bytes as a dot.
            var plc = Create();
            Assert.Equal("-1", plc.Conv_ReadData(eDataType.Type_16Bit, -1));
            Assert.Equal("FFFF", plc.Conv_ReadData(eDataType.Type_16Bit, -1, 0, true));
            // 32-bit values combine as high * 65536 + low: 1 * 65536 + 2 = 65538, and -1 over -2
            // gives -2. In hex the high word comes first, padded to eight digits.
            Assert.Equal("65538", plc.Conv_ReadData(eDataType.Type_32Bit, 2, 1));
            Assert.Equal("-2", plc.Conv_ReadData(eDataType.Type_32Bit, -2, -1));
            Assert.Equal("00010002", plc.Conv_ReadData(eDataType.Type_32Bit, 2, 1, true));
            // ASCII reads the low byte first. A zero high byte is dropped unless the last flag
            // asks for a dot.
            Assert.Equal("AB", plc.Conv_ReadData(eDataType.Type_Ascii, 0x4241));
            Assert.Equal("A.", plc.Conv_ReadData(eDataType.Type_Ascii, 0x0041, 0, false, true));
            Assert.Equal("A", plc.Conv_ReadData(eDataType.Type_Ascii, 0x0041));
        }

        [Fact]
        public void WaitsFollowTheUpdateCycles()
        {
            // Both warm-up waits return true within 1000 ms once the update loop is running.
            var plc = Activate();
            Assert.True(plc.WaitUntilFirstRead(1000, out _));
            Assert.True(plc.WaitAtLeastOneCycle(1000, out _));

            // These are named step numbers within one update cycle. Waiting for the earlier step
            // on the latched cycle returns at once with 0 ms. After waiting for the later step,
            // the latch has moved more than one cycle past its old value.
            const ushort afterReadBitInputs = 2, afterWriteWordOutputs = 6;
            ulong cycle = plc.LatchForUpdateCycle;
            Assert.True(plc.WaitWriteWordUpdate(afterReadBitInputs, cycle, out int elapsedMS));
            Assert.Equal(0, elapsedMS);
            Assert.True(plc.WaitWriteWordUpdate(afterWriteWordOutputs, cycle, out _));
            Assert.True(plc.LatchForUpdateCycle > cycle + 1);

            // While WaitWriteBitUpdateUntil waits for one update, NumberOfWriteBit grows by at
            // least 2. A read-word wait on the current latch sees NumberOfReadWord rise.
            ulong writeBits = plc.PLCUpdatorInfo.NumberOfWriteBit;
            Assert.True(plc.WaitWriteBitUpdateUntil(1, 1000, out _));
            Assert.True(plc.PLCUpdatorInfo.NumberOfWriteBit >= writeBits + 2);
            ulong readWords = plc.PLCUpdatorInfo.NumberOfReadWord;
            Assert.True(plc.WaitReadWordUpdate(plc.LatchForReadWordUpdate, out _));
            Assert.True(plc.PLCUpdatorInfo.NumberOfReadWord > readWords);

            // While the instance is active, the terminate and deactivation waits time out with
            // false; after Deactivate both succeed within 100 ms.
            Assert.False(plc.WaitUntilUpdateTerminate(50, out _));
            Assert.False(plc.WaitUntilDeactivated(100, out _));
            plc.Deactivate();
            Assert.True(plc.WaitUntilUpdateTerminate(100, out _));
            Assert.True(plc.WaitUntilDeactivated(100, out _));
        }

        [Fact]
        public void LanguageFollowsTheCultureName()
        {
            // PLCBase.Language is static, so it reflects changes made through any instance.
            // GetLangTypeFrom sets it for a known culture and leaves it unchanged for fr-FR, which
            // returns Unknown.
            var plc = Create();
            Assert.Equal(eLangType.Korean, plc.GetLangTypeFrom("ko-KR"));
            Assert.Equal(eLangType.Korean, PLCBase.Language);
            Assert.Equal(eLangType.Unknown, plc.GetLangTypeFrom("fr-FR"));
            Assert.Equal(eLangType.Korean, PLCBase.Language);
            // UpdatePLCLanguage takes the culture name by ref and switches the shared language to
            // English.
            string english = "en-US";
            plc.UpdatePLCLanguage(ref english);
            Assert.Equal(eLangType.English, PLCBase.Language);
            Assert.Equal(eLangType.English, plc.GetLangTypeFrom("en-US"));
        }

        [Fact]
        public void LengthSpansTheGaps()
        {
            // Length is the span from the lowest to the highest address, in any order: 20 - 10 + 1
            // = 11. An empty list gives 0.
            var list = new List<(int PlcAddr, AddrCommentList Comment)> { (20, null), (10, null), (11, null) };
            Assert.Equal(11, PLCBase.Length(list));
            Assert.Equal(0, PLCBase.Length(new List<(int PlcAddr, AddrCommentList Comment)>()));
            // The DWord input map holds 100..103 and 200..201, so the gap counts: 201 - 100 + 1 =
            // 102.
            Assert.Equal(102, PLCBase.Length(Create().DWordInputs));
        }
    }
}
