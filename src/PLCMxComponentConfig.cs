/*
 * Device configuration whose connection settings start as a new PLCMXComponentConnConfig;
 * GetDefaultConfig returns a freshly constructed instance.
 */
using Aurora.Api;


namespace AuroraPLC
{
    public class PLCMxComponentConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        public PLCMxComponentConfig()
        {
            ConnConfig = new PLCMXComponentConnConfig();
        }

        public static PLCMxComponentConfig GetDefaultConfig()
        {
            return new PLCMxComponentConfig();
        }
    }
}
