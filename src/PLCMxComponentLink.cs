/*
 * Wraps one ActUtlType behind PLCNetwork. SetInitParams sets the logical station that Open
 * connects to. Block transfers pass the label, the word count and the array's first element by
 * reference, so the driver reads or fills the array from there.
 */
using PlcDrivers;

namespace AuroraPLC
{
    /// <summary>
    /// MX Component link through ActUtlType. Sizes are in words from a label such as "B10" or
    /// "D300"; ActUtlType returns 0 on success.
    /// </summary>
    public class PLCMxComponentLink : PLCNetwork
    {
        private readonly ActUtlType _actUtlType = new ActUtlType();

        public override void SetInitParams(int logicalStationNo) => _actUtlType.ActLogicalStationNumber = logicalStationNo;

        public override bool OpenToPLC() => _actUtlType.Open() == 0;

        public override bool CloseToPLC() => _actUtlType.Close() == 0;

        /// <summary>
        /// This and ReceiveDeviceBlock2FromPLC make the same ReadDeviceBlock2 call.
        /// </summary>
        public override bool ReceiveFromPLC(in string devLabel, int readSize, ref short[] readData) =>
            ReceiveDeviceBlock2FromPLC(in devLabel, readSize, ref readData);

        /// <summary>
        /// An empty writeData throws at writeData[0] before the driver is reached.
        /// </summary>
        public override bool SendToPLC(in string devLabel, int writeSize, ref short[] writeData) =>
            _actUtlType.WriteDeviceBlock2(devLabel, writeSize, ref writeData[0]) == 0;

        public override bool ReceiveDeviceBlock2FromPLC(in string szDevice, int readSize, ref short[] readData) =>
            _actUtlType.ReadDeviceBlock2(szDevice, readSize, out readData[0]) == 0;

        public override bool SetDevice2(in string devLabel, short writeData) => _actUtlType.SetDevice2(devLabel, writeData) == 0;
    }
}
