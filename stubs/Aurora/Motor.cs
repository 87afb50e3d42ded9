// Stand-in for the framework's motor axis base (Aurora.Api.Devices, AuroraMotor): the members an
// axis overrides or calls, activated and deactivated like any device.
using System.Collections.Generic;
using Aurora.Api;
using Aurora.Api.Devices;

namespace Aurora.Api.Devices
{
    public class Range2<T>
    {
        public T Min { get; set; }
        public T Max { get; set; }

        public Range2(T min, T max)
        {
            Min = min;
            Max = max;
        }
    }

    public class BaseConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }
        public Range2<double> PosLimit { get; set; }
        public (double Min, double Max) VelLimit { get; set; }
        public bool IsPosLimited { get; set; } = true;
        /// <summary>A limit larger than this means "no limit".</summary>
        public double PosLimitThreshold { get; set; } = 1e9;
    }
}

namespace AuroraMotor
{
    public enum eJogSpeed { Slow, Medium, Fast }

    public enum TargetPosType { Absolute, Relative }

    public abstract class AuroraMotorBase : Device
    {
        public int MotorIdx { get; }

        protected AuroraMotorBase(string motorId, int motorIdx)
        {
            DeviceId = motorId;
            MotorIdx = motorIdx;
            Type = DeviceType.Motor;
        }

        protected override int DoActivate(IDeviceConfig config) => (int)MMIError.ErrNone;
        protected override int DoDeactivate() => (int)MMIError.ErrNone;

        public string WriteLogTag(string msg) => $"[{DeviceId}] {msg}";

        public abstract double GetActualPos();
        public abstract double GetTargetPos();
        public abstract int SetTargetPos(double targetPos, TargetPosType targetPosType = TargetPosType.Absolute);
        public abstract int SetTargetSPD(double tarSPD);
        public abstract double GetTargetSPD();
        public abstract bool IsMoving();
        public abstract bool IsTargetPosLimit();
        public abstract int SetJogSPD(eJogSpeed jogSPD);
        public abstract int Jog(int direction, double speedVal);
        public abstract int Jog(int direction);
        public abstract int Move();
        public abstract int StopJog();
        public abstract int Stop();
        public abstract int ClearAlarm();
        public abstract IList<string> GetAlarm();
        public abstract Range2<double> GetPosLimit();
    }
}
