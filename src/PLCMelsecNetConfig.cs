/*
 * Device configuration whose connection settings start as a new PLCMelsecNetConnConfig;
 * GetDefaultConfig returns a freshly constructed instance.
 */
using Aurora.Api;


namespace AuroraPLC
{
    public class PLCMelsecNetConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        public PLCMelsecNetConfig()
        {
            ConnConfig = new PLCMelsecNetConnConfig();
        }

        public static PLCMelsecNetConfig GetDefaultConfig()
        {
            return new PLCMelsecNetConfig();
        }
    }
}
