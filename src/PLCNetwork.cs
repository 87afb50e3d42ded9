/*
 * Base for the link that moves raw data to and from a PLC. Subclasses must implement opening and
 * closing and may override the rest, which by default do nothing or return false. Reads and writes
 * come in two shapes: a numeric device type and start number with a short passed by reference, or
 * a device label string with a short array.
 */
using Aurora;

namespace AuroraPLC
{
    public abstract class PLCNetwork
    {
        public abstract bool OpenToPLC();
        public abstract bool CloseToPLC();

        public virtual void SetInitParams(short channelNo, short mode, short stationNo) { }
        public virtual void SetInitParams(int logicalStationNo) { }
        public virtual bool ReceiveFromPLC(short devType, short startDevNo, ref short readByteSize, ref short readData) { return false; }
        public virtual bool SendToPLC(short devType, short startDevNo, ref short writtenByteSize, ref short writtenData) { return false; }
        public virtual bool ReceiveFromPLC(in string devLabel, int readSize, ref short[] readData) { return false; }
        public virtual bool SendToPLC(in string devLabel, int writeSize, ref short[] writeData) { return false; }
        public virtual bool ReceiveDeviceBlock2FromPLC(in string szDevice, int readSize, ref short[] readData) { return false; }
        public virtual bool SetDevice2(in string devLabel, short writeData) { return false; }
        public virtual void Terminate() { }
    }
}
