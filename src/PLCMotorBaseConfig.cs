/*
 * Motor limit defaults: no connection settings, positions limited to 0..1000 and velocity to
 * 0..500.
 */
using Aurora.Api.Devices;
using AuroraMotor;

namespace AuroraPLC
{
    public class PLCMotorBaseConfig : BaseConfig
    {
        public PLCMotorBaseConfig()
        {
            ConnConfig = null;
            PosLimit = new Range2<double>(0, 1000);
            VelLimit = (0d, 500d);
        }
    }
}
