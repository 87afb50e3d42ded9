/*
 * Checks how PLCBase loads its memory map files and exchanges data over a link. Each map table
 * lists PLC addresses, and calls reach a table by position, so gaps in a map decide which address
 * an index reaches. SimulatedPlc holds the device memory that the melsec and mx links read and
 * write. WaitCycles lets the update loop run before values are compared. With isSimul set, cycles
 * still run, but nothing moves between the PLC and SimulatedPlc.
 */
using System.Linq;
using AuroraPLC;
using PlcDrivers;
using Xunit;
using static AuroraPLC.PLCBase;

namespace AuroraPLC.Tests
{
    public class StartTests : PlcTestBase
    {
        [Fact]
        public void LoadsTheShippedMap()
        {
            // In the shipped map, B inputs end at 0x1F, B outputs start at 0x100, M inputs run
            // 100..115 in decimal and DWord inputs jump from 103 to 200. A row without comment
            // text still gets a Comment whose English text is empty.
            var plc = Create();

            Assert.Equal(32, plc.BitInputs.Count);
            Assert.Equal(0x1F, plc.BitInputs[31].PlcAddr);
            Assert.Equal("Alarm", plc.BitInputs[31].Comment.Comment_EN);
            Assert.Equal("알람", plc.BitInputs[31].Comment.Comment_KR);
            Assert.Equal("", plc.BitInputs[7].Comment.Comment_EN);
            Assert.Equal(0x100, plc.BitOutputs[0].PlcAddr);
            Assert.Equal(Enumerable.Range(100, 16), plc.MBitInputs.Select(x => x.PlcAddr));
            Assert.Equal(0x107, plc.WordOutputs.Last().PlcAddr);
            Assert.Equal(new[] { 100, 101, 102, 103, 200, 201 }, plc.DWordInputs.Select(x => x.PlcAddr));
            Assert.Equal("Lot name", plc.DWordInputs[5].Comment.Comment_EN);
        }

        [Fact]
        public void MapErrorsKeepTheDeviceFromActivating()
        {
            // Each case swaps one map file for a broken variant and expects its own code from
            // Activate. The variants are a single row, a last row holding only an address,
            // descending addresses, and an address with no digits.
            const string title = "Address,Comment(EN),Comment(KR)";
            (string file, string[] lines, ePLCErrCode code)[] cases =
            {
                ("Bit_Input_B_Device", new[] { title, "B0000,Ready" }, ePLCErrCode.MemMapPaser_InValid_StartAddress),
                ("Bit_Output_B_Device", new[] { title, "B0100,Run,운전", "B0101" }, ePLCErrCode.MemMapPaser_InValid_EndAddress),
                ("Word_Input_W_Device", new[] { title, "W0010,A,가", "W0001,B,나" }, ePLCErrCode.MemMapPaser_InValid_MemorySize),
                ("Word_Output_D_Device", new[] { title, "D300,A,가", "DX,B,나" }, ePLCErrCode.MemMapPaser_WordOutput_LoadFail),
            };
            foreach (var (file, lines, code) in cases)
            {
                ReplaceMapFile(file, lines);
                var plc = Create();
                // A failed map load returns the code and leaves IsActivated false.
                Assert.Equal((int)code, plc.Activate(DefaultConfig(plc)));
                Assert.False(plc.IsActivated);
                // Dispose runs inside the loop, so each case's cleanup happens before the next
                // file is replaced.
                Dispose();
            }

            // A missing M bit-input file fails with BitInput_LoadFail; the code does not name the
            // device.
            RemoveMapFile("Bit_Input_M_Device");
            var noFile = Create();
            Assert.Equal((int)ePLCErrCode.MemMapPaser_BitInput_LoadFail, noFile.Activate(DefaultConfig(noFile)));
        }

        [Theory]
        [InlineData("melsec")]
        [InlineData("mx")]
        public void ExchangesDataWithThePlc(string link)
        {
            // SimulatedPlc is shared static memory, so it is cleared before the test presets its
            // values.
            SimulatedPlc.Clear();
            SimulatedPlc.SetBit('B', 0x11, true);
            SimulatedPlc.SetBit('M', 101, true);
            SimulatedPlc.SetWord('W', 2, -1);
            SimulatedPlc.SetWord('W', 3, 1);
            SimulatedPlc.SetWord('D', 201, 77);
            // Create with isSimul false uses the named link, and Activate must return 0 before the
            // loop exchanges data.
            var plc = Create(link, false);
            Assert.Equal(0, plc.Activate(DefaultConfig(plc)));
            WaitCycles(plc);

            // Reads go by position. B input 0x11 sits at index 0x11, and M101 at index 1 of M
            // inputs starting at 100. D201 is at index 5 because the D inputs run 100..103, then
            // 200..201. W2 and W3 combine low word first into 0x1FFFF = 131071.
            Assert.True(plc.ReadBit(0x11).Item2);
            Assert.False(plc.ReadBit(0x10).Item2);
            Assert.True(plc.ReadBit(1, ePLCDevice.M).Item2);
            Assert.Equal(131071, plc.ReadDWord(2).value);
            Assert.Equal(77, plc.ReadWord(5, ePLCDevice.D).value);

            // Writes land at output addresses: B index 0xF at 0x10F, M index 15 at M215 and W
            // index 7 at 0x107. D indexes 3 and 4 land at D303 and D400, leaving D304 in the gap
            // at 0.
            plc.WriteBit(0xF, true, ePLCDevice.B);
            plc.WriteBit(15, true, ePLCDevice.M);
            plc.WriteWord(7, 55, ePLCDevice.W);
            plc.WriteWord(3, 33, ePLCDevice.D);
            plc.WriteWord(4, 44, ePLCDevice.D);
            WaitCycles(plc);

            Assert.True(SimulatedPlc.GetBit('B', 0x10F));
            Assert.False(SimulatedPlc.GetBit('B', 0x10E));
            Assert.True(SimulatedPlc.GetBit('M', 215));
            Assert.Equal(55, SimulatedPlc.GetWord('W', 0x107));
            Assert.Equal(33, SimulatedPlc.GetWord('D', 303));
            Assert.Equal(44, SimulatedPlc.GetWord('D', 400));
            Assert.Equal(0, SimulatedPlc.GetWord('D', 304));
        }

        [Fact]
        public void SimulationRunsCyclesWithoutLinkTraffic()
        {
            // The device memory is preset here, but a simulated update loop must not touch it in
            // either direction.
            var plc = Activate(isSimul: true);
            SimulatedPlc.SetBit('B', 0, true);
            SimulatedPlc.SetWord('W', 0, 5);

            plc.WriteBit(0, true, ePLCDevice.B);
            plc.WriteWord(0, 9, ePLCDevice.W);
            WaitCycles(plc);

            // At least three cycles ran, yet reads still show false and 0, and the output
            // addresses stay clear.
            Assert.True(plc.PLCUpdatorInfo.NumberOfUpdateCycle >= 3);
            Assert.False(plc.ReadBit(0).Item2);
            Assert.Equal(0, plc.ReadWord(0).value);
            Assert.False(SimulatedPlc.GetBit('B', 0x100));
            Assert.Equal(0, SimulatedPlc.GetWord('W', 0x100));
        }

        [Fact]
        public void DeactivationClearsBitOutputsAndClosesTheLink()
        {
            // Bits and a word are written and flushed to the device before deactivation.
            var plc = Activate(isSimul: false);
            plc.WriteBit(0, true, ePLCDevice.B);
            plc.WriteBit(0, true, ePLCDevice.M);
            plc.WriteWord(0, 12, ePLCDevice.W);
            WaitCycles(plc);
            Assert.True(SimulatedPlc.GetBit('B', 0x100));

            // Deactivate clears bit outputs on the device, M as well as B, but leaves word outputs
            // at their value. It also closes the link, so a later CloseToPLC returns false.
            Assert.Equal(0, plc.Deactivate());

            Assert.False(plc.IsActivated);
            Assert.False(plc.IsConnected);
            Assert.False(SimulatedPlc.GetBit('B', 0x100));
            Assert.False(SimulatedPlc.GetBit('M', 200));
            Assert.Equal(12, SimulatedPlc.GetWord('W', 0x100));
            Assert.False(plc.PLCNet.CloseToPLC());
        }

        [Theory]
        [InlineData("melsec")]
        [InlineData("mx")]
        public void ReconnectsAfterTheLinkFails(string link)
        {
            // Closing the link under the running loop counts exactly one read-bit failure, and
            // reads then return ErrPlcNotConnected.
            var plc = Activate(link, false);
            plc.PLCNet.CloseToPLC();
            WaitCycles(plc);

            Assert.False(plc.IsConnected);
            Assert.Equal(1ul, plc.PLCUpdatorInfo.NumberOfRBFail);
            Assert.Equal((int)Aurora.Api.MMIError.ErrPlcNotConnected, plc.ReadBit(0).Item1);

            // After ReconnectNetwork returns 0, the next cycles bring new device values in and
            // count one reconnection.
            Assert.Equal(0, plc.ReconnectNetwork());
            SimulatedPlc.SetBit('B', 3, true);
            WaitCycles(plc);

            Assert.True(plc.IsConnected);
            Assert.Equal(1ul, plc.PLCUpdatorInfo.NumberOfReconnection);
            Assert.True(plc.ReadBit(3).Item2);
        }
    }
}
