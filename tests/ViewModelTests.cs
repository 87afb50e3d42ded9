/*
 * Drives the bit, word and device screen view models against a PLC registered in an
 * AuroraEnvironment. The view models receive host events and monitor ticks through the dispatcher,
 * so tests pump it with RunDispatcher after changing the PLC or raising an event. Rows come from
 * the PLC's memory map, and commands write back through the same read and write calls. The
 * language settings are static and are reset in the constructor because other tests change them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Aurora;
using AuroraPLC;
using AuroraPLC.Views;
using Xunit;
using static AuroraPLC.PLCBase;

namespace AuroraPLC.Tests
{
    /// <summary>
    /// A fact on the bit or word screen, whose view model observes the host's events with
    /// ObserveOnDispatcher. Mono's WindowsBase leaves the dispatcher's synchronization context
    /// unimplemented, so these facts run on .NET Framework and are skipped under Mono.
    /// </summary>
    public sealed class DispatcherFactAttribute : FactAttribute
    {
        /// <summary>
        /// Type.GetType returns a type for Mono.Runtime only under Mono, so setting Skip here marks
        /// the fact skipped before it runs.
        /// </summary>
        public DispatcherFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "Mono's WindowsBase does not implement DispatcherSynchronizationContext, which ObserveOnDispatcher needs";
        }
    }

    public class ViewModelTests : PlcTestBase
    {
        /// <summary>
        /// Each test gets its own environment, because xUnit builds a new class instance per test.
        /// </summary>
        private readonly AuroraEnvironment _env = new AuroraEnvironment();

        public ViewModelTests()
        {
            // Both language settings are static, so each test starts from English whatever an
            // earlier test left.
            ApplicationExt.CurLang = "en-US";
            PLCBase.Language = eLangType.English;
            // The host creates the view models on its UI thread, which has a dispatcher.
            _ = Dispatcher.CurrentDispatcher;
        }

        private PLCBase ActivateInHost(bool isSimul = true)
        {
            var plc = Activate(isSimul: isSimul);
            // Registering the PLC lets view models built from _env reach it.
            _env.Add(plc);
            return plc;
        }

        /// <summary>Runs the dispatcher, and so the monitor ticks, for a while.</summary>
        private static void RunDispatcher(int ms)
        {
            // PushFrame blocks and processes dispatcher work, timers included, until the tick sets
            // Continue to false. The timer stops itself, so it fires once.
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (s, e) => { timer.Stop(); frame.Continue = false; };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        [DispatcherFact]
        public void BitRowsComeFromTheMap()
        {
            ActivateInHost();
            // Rows follow the map: B addresses print as four hex digits, and addrOffset is the row
            // index.
            var b = new UCPLCBitViewModel(_env, "PLC", ePLCNetType.MelsecNet, ePLCDevice.B);
            Assert.Equal(32, b.DigitalInputs.Count);
            Assert.Equal(("B001F", 31, "Alarm"), (b.DigitalInputs[31].Address, b.DigitalInputs[31].addrOffset, b.DigitalInputs[31].Description));
            Assert.Equal(("B0101", 1), (b.DigitalOutputs[1].Address, b.DigitalOutputs[1].addrOffset));

            // Setting Korean before building the M screen gives Korean descriptions; M addresses
            // print in decimal.
            PLCBase.Language = eLangType.Korean;
            var m = new UCPLCBitViewModel(_env, "PLC", ePLCNetType.MelsecNet, ePLCDevice.M);
            Assert.Equal(("M101", 1, "진공 켜짐"), (m.DigitalInputs[1].Address, m.DigitalInputs[1].addrOffset, m.DigitalInputs[1].Description));
            Assert.Equal("M215", m.DigitalOutputs[15].Address);
        }

        [DispatcherFact]
        public void BitFiltersListEachBitOnce()
        {
            ActivateInHost();
            var vm = new UCPLCBitViewModel(_env, "PLC", ePLCNetType.MelsecNet);
            // Terms split on '|', results follow term order and each bit is listed once, so the
            // JOG matches come before the ready match.
            vm.FilterInputDescription = "JOG|ready";
            Assert.Equal(new[] { "B0005", "B0006", "B0000" }, vm.DigitalInputsView.Select(x => x.Address));
            // A filter made only of separators, with the description flag on, shows just the 8
            // inputs that have a description; turning the flag off shows all 32.
            vm.FilterInputDescription = "||";
            vm.IsInputShowDescriptionExist = true;
            Assert.Equal(8, vm.DigitalInputsView.Count);
            vm.IsInputShowDescriptionExist = false;
            Assert.Equal(32, vm.DigitalInputsView.Count);

            // With '|' alone, no output rows are left. A null filter with the description flag on
            // shows the 6 outputs that have a description.
            vm.FilterOutputDescription = "request|stop";
            Assert.Equal(new[] { "B0101", "B0102" }, vm.DigitalOutputsView.Select(x => x.Address));
            vm.FilterOutputDescription = "|";
            Assert.Empty(vm.DigitalOutputsView);
            vm.FilterOutputDescription = null;
            vm.IsOutputShowDescriptionExist = true;
            Assert.Equal(6, vm.DigitalOutputsView.Count);
        }

        [DispatcherFact]
        public void BitChangeWritesTheInvertedBit()
        {
            var plc = ActivateInHost();
            var vm = new UCPLCBitViewModel(_env, "PLC", ePLCNetType.MelsecNet, ePLCDevice.M);
            // The change command writes the inverse of the selected row's bit. An input row goes
            // to the table ReadBit with true reads, and an output row to the one ReadBit with
            // false reads. Both start false, so they become true, and SelectedBitAddress follows
            // the last selection.
            vm.SelectedInputItem = vm.DigitalInputs[2];
            vm.CMD_ChangeValue.Execute(null);
            Assert.True(plc.ReadBit(2, ePLCDevice.M, true).Item2);

            vm.SelectedOutputItem = vm.DigitalOutputs[1];
            vm.CMD_ChangeValue.Execute(null);
            Assert.True(plc.ReadBit(1, ePLCDevice.M, false).Item2);
            Assert.Equal("M201", vm.SelectedBitAddress);
        }

        [DispatcherFact]
        public void VisibleBitScreenFollowsLanguageAndStates()
        {
            var plc = ActivateInHost();
            var vm = new UCPLCBitViewModel(_env, "PLC", ePLCNetType.MelsecNet);
            // Making the screen visible starts its updates. The language event and bit states
            // reach the rows only while RunDispatcher pumps the dispatcher.
            vm.CMD_VisibleChanged.Execute(true);
            plc.WriteBit(0, true, ePLCDevice.B, false);
            plc.WriteBit(1, true, ePLCDevice.B, true);
            _env.EventObservable.Raise("AURORA_SYS_LANGUAGE_CHANGED", "ko-KR");
            RunDispatcher(600);

            Assert.Equal("준비 완료", vm.DigitalInputs[0].Description);
            Assert.Equal("이동 요청", vm.DigitalOutputs[1].Description);
            Assert.True(vm.DigitalInputs[0].InPutStatus);
            Assert.False(vm.DigitalInputs[1].InPutStatus);
            Assert.True(vm.DigitalOutputs[1].OutPutStatus);
            Assert.True(vm.ChangeButtonEnable);
        }

        [DispatcherFact]
        public void WordRowsComeFromTheMap()
        {
            ActivateInHost();
            // The W screen has 8 input rows with four-digit hex addresses. On the D screen,
            // addrOffset stays the row index (4) although D200 lies 100 past the first D input.
            var w = new UCPLCWordViewModel(_env, "PLC", ePLCNetType.MelsecNet, ePLCDevice.W);
            Assert.Equal(8, w.DigitalInputs.Count);
            Assert.Equal(("W0002", 2, "Actual position"), (w.DigitalInputs[2].Address, w.DigitalInputs[2].addrOffset, w.DigitalInputs[2].Description));
            Assert.Equal("W0107", w.DigitalOutputs[7].Address);

            var d = new UCPLCWordViewModel(_env, "PLC", ePLCNetType.MelsecNet, ePLCDevice.D);
            Assert.Equal(("D200", 4, "Lot"), (d.DigitalInputs[4].Address, d.DigitalInputs[4].addrOffset, d.DigitalInputs[4].Description));
            Assert.Equal(("D400", 4), (d.DigitalOutputs[4].Address, d.DigitalOutputs[4].addrOffset));
        }

        [DispatcherFact]
        public void WordTicksShowEachFormat()
        {
            var plc = ActivateInHost();
            // Words 0x4241, 1 and -1 go into the first three input rows.
            plc.WriteWordBlock(0, 3, new short[] { 0x4241, 1, -1 }, ePLCDevice.W, false);
            var vm = new UCPLCWordViewModel(_env, "PLC", ePLCNetType.MelsecNet);
            vm.CMD_VisibleChanged.Execute(true);

            // Tick switches the display format, pumps the dispatcher long enough for a refresh and
            // returns each row's text, or null for rows the format leaves unused.
            string[] Tick(string format, bool hex)
            {
                vm.DataViewTypeInput = format;
                vm.IsCheckedDataViewHexInput = hex;
                RunDispatcher(300);
                return vm.DigitalInputs.Take(3).Select(x => x.Use ? x.Word : null).ToArray();
            }

            // 0x4241 is 16961 in decimal; hex pads to four digits, so -1 reads FFFF.
            Assert.Equal(new[] { "16961", "1", "-1" }, Tick("16Bit", false));
            Assert.Equal(new[] { "4241", "0001", "FFFF" }, Tick("16Bit", true));
            // 32BitOdd uses odd rows with the next row as the high word, so row 1 holds 0xFFFF0001
            // = -65535. 32BitEven pairs rows 0-1 and 2-3, giving 0x0001 over 0x4241 and 0x0000
            // over 0xFFFF.
            Assert.Equal(new[] { null, "-65535", null }, Tick("32BitOdd", false));
            Assert.Equal(new[] { "00014241", null, "0000FFFF" }, Tick("32BitEven", true));
            // ASCII shows the low byte first and turns non-printable bytes into dots, so 1 and -1
            // both read '..'.
            Assert.Equal(new[] { "AB", "..", ".." }, Tick("ASCII", false));
        }

        [DispatcherFact]
        public void WordChangeWritesTheValue()
        {
            var plc = ActivateInHost();
            var vm = new UCPLCWordViewModel(_env, "PLC", ePLCNetType.MelsecNet);
            // Each write goes through the chosen output format. Text that does not parse as 16Bit
            // leaves the word unchanged. 32BitEven fills two words, and ASCII packs two characters
            // per word, low byte first.
            vm.SelectedOutputItem = vm.DigitalOutputs[0];
            vm.DataViewTypeOutput = "16Bit";
            vm.WORD_DATA = "1234";
            vm.CMD_ChangeValue.Execute(null);
            Assert.Equal(1234, plc.ReadWord(0, ePLCDevice.W, false).value);

            vm.WORD_DATA = "abc";
            vm.CMD_ChangeValue.Execute(null);
            Assert.Equal(1234, plc.ReadWord(0, ePLCDevice.W, false).value);

            vm.SelectedOutputItem = vm.DigitalOutputs[2];
            vm.DataViewTypeOutput = "32BitEven";
            vm.WORD_DATA = "131071";
            vm.CMD_ChangeValue.Execute(null);
            Assert.Equal(131071, plc.ReadDWord(2, ePLCDevice.W, false).value);

            vm.SelectedOutputItem = vm.DigitalOutputs[4];
            vm.DataViewTypeOutput = "ASCII";
            vm.WORD_DATA = "ABCD";
            vm.CMD_ChangeValue.Execute(null);
            Assert.Equal(new short[] { 0x4241, 0x4443 }, plc.ReadWordBlock(4, 2, ePLCDevice.W, false).rData);
        }

        [Fact]
        public void DeviceScreenShowsSizesCountersAndRates()
        {
            // A real link is used so the failure and reconnection counters move; sizes and modes
            // come from the map and the configuration.
            var plc = ActivateInHost(isSimul: false);
            var vm = new UCPLCDeviceViewModel(_env, plc);
            Assert.Equal(new[] { 32, 16, 16, 16, 8, 8, 6, 6 }, new[] { vm.NumBitInput, vm.NumBitOutput, vm.NumMBitInput, vm.NumMBitOutput,
                vm.NumWordInput, vm.NumWordOutput, vm.NumDWordInput, vm.NumDWordOutput });
            Assert.Equal(("MelsecNet", "Real"), (vm.NetworkType, vm.OperationMode));

            // Closing and reopening the link yields one read-bit failure and one reconnection
            // before statistics start.
            plc.PLCNet.CloseToPLC();
            WaitCycles(plc);
            Assert.Equal(0, plc.ReconnectNetwork());
            vm.CMD_VisibleChanged.Execute(true);
            // A sample count of 1 is not kept: after the run the property reads 10, and ten rate
            // samples are enough for Data is ready.
            vm.NumOfMaxRateSample = 1;
            vm.IsStatPauseChecked = false;
            RunDispatcher(900);

            Assert.Equal((1, 0, 0, 0, 1), (vm.NumReadBitFail, vm.NumWriteBitFail, vm.NumReadWordFail, vm.NumWriteWordFail, vm.NumReconnection));
            // ElapsedTime prints hh:mm:ss with fractional seconds and a [s] suffix, under ten
            // seconds here.
            Assert.Matches(@"^00:00:0\d\.\d+ \[s\]$", vm.ElapsedTime);
            Assert.InRange(vm.UpdateRate, 10, 1000);
            Assert.Equal(10, vm.NumOfMaxRateSample);
            Assert.Equal("Data is ready", vm.RateQueueStatus);
            Assert.True(vm.IsSaveAsCSVVisible);
            Assert.InRange(vm.MinRateHz, 1, vm.MeanRateHz);
            Assert.True(vm.StdRateHz >= 0);

            // The CSV path is relative to the working directory. It holds one header plus one line
            // per sample, 11 lines for 10 samples, and saving also turns the pause on. The finally
            // block deletes it so reruns start clean.
            string file = Path.Combine("External", "PLC", "PLCNetRateData_0.csv");
            vm.CMD_SaveAsCSV.Execute(null);
            try
            {
                var lines = File.ReadAllLines(file);
                Assert.Equal("Net Rate[Hz]", lines[0]);
                Assert.Equal(11, lines.Length);
                Assert.True(vm.IsStatPauseChecked);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
