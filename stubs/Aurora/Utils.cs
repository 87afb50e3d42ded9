// Stand-in for AuroraDeviceCommon.Utils: string and number helpers and the update timer.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace AuroraDeviceCommon.Utils
{
    public static class Utils
    {
        /// <summary>Hex read as a 16-bit two's complement value: "FFFF" is -1.</summary>
        public static short Hex2short(string hex) => Convert.ToInt16(hex, 16);

        /// <summary>Hex read as a 32-bit two's complement value: "FFFFFFFF" is -1.</summary>
        public static int Hex2Int(string hex) => Convert.ToInt32(hex, 16);

        public static string StrLeft(string str, int length) => str.Substring(0, Math.Min(length, str.Length));

        public static string StrRight(string str, int length) => str.Substring(str.Length - Math.Min(length, str.Length));

        /// <summary>True for a whole number with an optional sign, and with a decimal point where allowed.</summary>
        public static bool IsNumeric(ref string value, bool allowDecimalPoint)
        {
            var style = allowDecimalPoint ? NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint : NumberStyles.AllowLeadingSign;
            return decimal.TryParse(value, style, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsEqual(this double value1, double value2, double tolerance = 1e-9) => Math.Abs(value1 - value2) <= tolerance;
    }

    /// <summary>Calls OnTimeout on its own thread every UpdateRateUS microseconds.</summary>
    public class MicroTimer
    {
        public event Action OnTimeout;

        public long UpdateRateUS { get; set; } = 1000;
        public bool IsRunning { get; private set; }
        public TimeSpan TotalRunningTime => _runWatch.Elapsed;
        /// <summary>The measured time between the last two calls.</summary>
        public double ActualUpdateRateMS { get; private set; }

        private readonly Stopwatch _runWatch = new Stopwatch();
        private volatile bool _stopRequested;
        private Thread _thread;

        public void Start()
        {
            if (IsRunning) return;
            _thread?.Join();
            _stopRequested = false;
            IsRunning = true;
            _runWatch.Restart();
            _thread = new Thread(Run) { IsBackground = true, Name = "MicroTimer" };
            _thread.Start();
        }

        public void Stop()
        {
            _stopRequested = true;
            _runWatch.Stop();
        }

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            double nextMS = UpdateRateUS / 1000.0;
            double lastCallMS = 0;
            while (!_stopRequested)
            {
                double waitMS = nextMS - clock.Elapsed.TotalMilliseconds;
                if (waitMS > 1) Thread.Sleep((int)waitMS);
                else if (waitMS > 0) Thread.SpinWait(100);
                else
                {
                    double nowMS = clock.Elapsed.TotalMilliseconds;
                    ActualUpdateRateMS = nowMS - lastCallMS;
                    lastCallMS = nowMS;
                    nextMS = Math.Max(nextMS + UpdateRateUS / 1000.0, nowMS);
                    OnTimeout?.Invoke();
                }
            }
            IsRunning = false;
        }
    }
}
