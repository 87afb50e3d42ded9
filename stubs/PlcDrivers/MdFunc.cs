// Stand-in for the MELSEC data link driver (mdOpen, mdClose, mdSend, mdReceive) over the simulated
// PLC memory. Device codes: M 4, D 13, B 23, W 24. Sizes are in bytes. 0 is success.
using System.Collections.Generic;

namespace PlcDrivers
{
    public static class MdFunc
    {
        private static readonly HashSet<int> OpenPaths = new HashSet<int>();
        private static int _nextPath = 1;

        /// <summary>
        /// The stub ignores channel and mode and always succeeds with the next path number; the
        /// real mdOpen opens the given channel and returns an error code when it cannot.
        /// </summary>
        public static short mdOpen(short channel, short mode, out int path)
        {
            lock (OpenPaths)
            {
                path = _nextPath++;
                OpenPaths.Add(path);
            }
            return 0;
        }

        public static short mdClose(int path)
        {
            lock (OpenPaths) return (short)(OpenPaths.Remove(path) ? 0 : -1);
        }

        /// <summary>
        /// The station is ignored here, unlike the real mdSend and mdReceive, which address that
        /// station on the network.
        /// </summary>
        public static short mdSend(int path, short station, short devType, short devNo, ref short size, ref short data) =>
            Transfer(path, devType, devNo, size, ref data, true);

        public static short mdReceive(int path, short station, short devType, short devNo, ref short size, ref short data) =>
            Transfer(path, devType, devNo, size, ref data, false);

        private static unsafe short Transfer(int path, short devType, short devNo, short byteSize, ref short data, bool write)
        {
            lock (OpenPaths)
                if (!OpenPaths.Contains(path)) return -1;
            char device = devType == 4 ? 'M' : devType == 13 ? 'D' : devType == 23 ? 'B' : devType == 24 ? 'W' : ' ';
            fixed (short* p = &data)
                return (short)(SimulatedPlc.Transfer(device, devNo, byteSize / 2, p, write) ? 0 : -2);
        }
    }
}
