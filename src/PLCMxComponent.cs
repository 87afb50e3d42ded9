using Aurora.Api;

namespace AuroraPLC
{
    /// <summary>
    /// The PLC device on the MX Component link, as the host creates it for PLCMxComponentConfig.
    /// The memory map is loaded here; a map that fails to load keeps the device from activating.
    /// </summary>
    public class PLCMxComponent : PLCBase
    {
        private readonly ePLCErrCode _memMapResult;

        public PLCMxComponent(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            NetworkType = ePLCNetType.MXComponent;
            PLCNet = new PLCMxComponentLink();
            ParsePLCBitWordAddressFromCSV(BitInputPath, BitOutputPath, WordInputPath, WordOutputPath, out _memMapResult);
        }

        protected override int DoActivate(IDeviceConfig config) =>
            _memMapResult != ePLCErrCode.OK ? (int)_memMapResult : base.DoActivate(config);
    }
}
