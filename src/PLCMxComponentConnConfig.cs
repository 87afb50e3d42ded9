/*
 * Connection settings holding a station number, default 1, and an update rate in milliseconds,
 * default 50.
 */
using Aurora.Api;

using PropertyTools.DataAnnotations;


namespace AuroraPLC
{
    public class PLCMXComponentConnConfig : IConnConfig
    {
        [Category("MXComponent")]
        public short StationNumber { get; set; } = 1;

        [Category("Common")]
        [DisplayName("Update rate [ms]")]
        public int UpdateRateMS { get; set; } = 50;
    }
}
