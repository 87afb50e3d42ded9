using Aurora.Api;

namespace AuroraPLC
{
    /// <summary>
    /// The PLC device on the MELSECNet link, as the host creates it for PLCMelsecNetConfig. The memory map is
    /// loaded here; a map that fails to load keeps the device from activating.
    /// </summary>
    public class PLCMelsecNet : PLCBase
    {
        private readonly ePLCErrCode _memMapResult;

        public PLCMelsecNet(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            NetworkType = ePLCNetType.MelsecNet;
            PLCNet = new PLCMelsecNetLink();
            ParsePLCBitWordAddressFromCSV(BitInputPath, BitOutputPath, WordInputPath, WordOutputPath, out _memMapResult);
        }

        protected override int DoActivate(IDeviceConfig config) =>
            _memMapResult != ePLCErrCode.OK ? (int)_memMapResult : base.DoActivate(config);
    }
}
