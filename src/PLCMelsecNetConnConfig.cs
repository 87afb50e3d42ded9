/*
 * Connection settings holding station number, channel number and update rate in milliseconds,
 * defaulting to 255, 151 and 10, with category and display-name attributes for a property editor.
 */
using Aurora.Api;

using PropertyTools.DataAnnotations;


namespace AuroraPLC
{
    public class PLCMelsecNetConnConfig : IConnConfig
    {
        [Category("MELSECNet")]
        public short StationNumber { get; set; } = 255;

        public short ChannelNumber { get; set; } = 151;

        [Category("Common")]
        [DisplayName("Update rate [ms]")]
        public int UpdateRateMS { get; set; } = 10;
    }
}
