// Stand-in for MX Component's ActUtlType over the simulated PLC memory. 0 is success.
namespace PlcDrivers
{
    public class ActUtlType
    {
        private bool _isOpen;

        public int ActLogicalStationNumber { get; set; }

        public int Open()
        {
            _isOpen = true;
            return 0;
        }

        public int Close()
        {
            if (!_isOpen) return 1;
            _isOpen = false;
            return 0;
        }

        /// <summary>Reads size words from the label on.</summary>
        public int ReadDeviceBlock2(string szDevice, int size, out short data)
        {
            data = 0;
            return Transfer(szDevice, size, ref data, false);
        }

        /// <summary>Writes size words from the label on.</summary>
        public int WriteDeviceBlock2(string szDevice, int size, ref short data) => Transfer(szDevice, size, ref data, true);

        /// <summary>Sets one word, or one bit of a bit device.</summary>
        public int SetDevice2(string szDevice, short data)
        {
            if (!_isOpen) return 1;
            if (!SimulatedPlc.ParseLabel(szDevice, out char device, out int address)) return 2;
            if (device == 'B' || device == 'M') SimulatedPlc.SetBit(device, address, data != 0);
            else SimulatedPlc.SetWord(device, address, data);
            return 0;
        }

        private unsafe int Transfer(string label, int size, ref short data, bool write)
        {
            if (!_isOpen) return 1;
            if (!SimulatedPlc.ParseLabel(label, out char device, out int address)) return 2;
            fixed (short* p = &data)
                return SimulatedPlc.Transfer(device, address, size, p, write) ? 0 : 2;
        }
    }
}
