/*
 * Wraps the MELSEC data link driver behind PLCNetwork. SetInitParams stores the channel, mode and
 * station, and OpenToPLC keeps the path that mdOpen returns. Every later send, receive or close
 * passes that path, so both calls must come before any transfer.
 */
using PlcDrivers;

namespace AuroraPLC
{
    /// <summary>
    /// MELSECNet link through the MELSEC data link driver. Sizes are in bytes; the driver returns
    /// 0 on success.
    /// </summary>
    public class PLCMelsecNetLink : PLCNetwork
    {
        private short _channelNo;
        private short _mode;
        private short _stationNo;
        private int _path;

        public override void SetInitParams(short channelNo, short mode, short stationNo)
        {
            _channelNo = channelNo;
            _mode = mode;
            _stationNo = stationNo;
        }

        public override bool OpenToPLC() => MdFunc.mdOpen(_channelNo, _mode, out _path) == 0;

        public override bool CloseToPLC() => MdFunc.mdClose(_path) == 0;

        /// <summary>
        /// readByteSize counts bytes, so two words need 4; readData is the first short of the
        /// caller's buffer, filled through the ref.
        /// </summary>
        public override bool ReceiveFromPLC(short devType, short startDevNo, ref short readByteSize, ref short readData) =>
            MdFunc.mdReceive(_path, _stationNo, devType, startDevNo, ref readByteSize, ref readData) == 0;

        public override bool SendToPLC(short devType, short startDevNo, ref short writtenByteSize, ref short writtenData) =>
            MdFunc.mdSend(_path, _stationNo, devType, startDevNo, ref writtenByteSize, ref writtenData) == 0;
    }
}
