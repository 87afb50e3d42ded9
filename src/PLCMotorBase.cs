/*
 * Drives one motor axis whose commands and status live in PLC memory: each accessor turns a
 * configured _addr* address into a bit read or write on device B or a double-word on device W,
 * scaling positions and speeds by _scalePos and _scaleVel. Commands are handshakes: SetTargetPos
 * writes the target and latches the PLC's update pointer and cycle, then Move waits for a word
 * write past that latch before raising the move request; Jog takes its own latch and waits before
 * raising a jog bit. In simulation the same calls also set local flags, and repeated UpdateMotion
 * calls, each one LoopPeriod step, build a software trajectory and write it back as the actual
 * position. _baseConfig must be assigned before any limit check.
 */
using Aurora.Api.Devices;
using Aurora.View;
using AuroraDeviceCommon.Utils;
using AuroraMotor;
using System;
using System.Collections.Generic;
using System.Threading;
using static AuroraDeviceCommon.Utils.Utils;

namespace AuroraPLC
{
    /// <summary>
    /// Counters of update cycles, bit and word reads and writes, their failures and reconnections,
    /// plus an update pointer.
    /// </summary>
    public struct stPLCUpdatorInfo
    {
        public ulong NumberOfUpdateCycle { get; set; }
        public ulong NumberOfReadBit { get; set; }
        public ulong NumberOfReadWord { get; set; }
        public ulong NumberOfWriteBit { get; set; }
        public ulong NumberOfWriteWord { get; set; }
        public ushort UpdatePointer { get; set; }
        public ulong NumberOfRBFail { get; set; }
        public ulong NumberOfWBFail { get; set; }
        public ulong NumberOfRWFail { get; set; }
        public ulong NumberOfWWFail { get; set; }
        public ulong NumberOfReconnection { get; set; }

        /// <summary>
        /// Zeroes every counter and sets UpdatePointer from init, which wraps in an unchecked
        /// context if it lies outside 0..65535.
        /// </summary>
        public stPLCUpdatorInfo(int init = 0)
        {
            NumberOfUpdateCycle = NumberOfReadBit = NumberOfReadWord = NumberOfWriteBit = NumberOfWriteWord = 0;
            UpdatePointer = (ushort)init;
            NumberOfRBFail = NumberOfWBFail = NumberOfRWFail = NumberOfWWFail = NumberOfReconnection = 0;
        }
    }

    /// <summary>
    /// Subclasses must set the _addr* addresses, the scales and _baseConfig; until then every
    /// address is 0.
    /// </summary>
    public abstract class PLCMotorBase : AuroraMotorBase
    {
        private static Aurora.Api.Logger Log = new(nameof(PLCMotorBase));

        public double ExtSpeedRatio { get; set; }
        /// <summary>
        /// Each UpdateMotion call counts as one step of this length in the jog math, so the default
        /// means 100 steps per second.
        /// </summary>
        public double LoopPeriod { get; set; } = 0.01; // second
        protected IPLCBase _plc;
        #region Object/Property/Variable set for Locking the onMethods
        private readonly object lockPLCMotor = new object();
        #endregion
        public PLCMotorBaseConfig _baseConfig;
        public bool IsMemMapConfigured { get; set; } = false;

        /// <summary>
        /// Raw PLC counts per position unit: a raw value of 12345 with scale 100 reads back as
        /// 123.45.
        /// </summary>
        public double _scalePos { get; protected set; } = 1.0;
        public double _scaleVel { get; protected set; } = 1.0;

        double _maxVel;
        double _maxAccel;

        #region JOG task vars

        double _jogSpeedPerc;

        #endregion
        #region Move task vars
        DateTime mMoveStartTime;
        double jogTargetVel;
        #endregion
        /// <summary>
        /// Simulated trajectory state advanced by JogGeneration; _trajOutPos is also what
        /// UpdateMotion writes as the actual position.
        /// </summary>
        double _trajOutPos;
        double _trajOutVel;
        double _trajOutAcc;

        private double _startPos;
        private double _moveDistance;
        /// <summary>
        /// Sign of the current motion; Jog stores the caller's value unchanged, and the jog ramp
        /// treats 0 or below as negative.
        /// </summary>
        private int motorDir = 1;
        public bool IsMoveMotion { get; private set; }

        /// <summary>
        /// Set only by a simulated Jog and cleared by JogGeneration once the ramp has come to rest.
        /// </summary>
        private bool isJogging;

        /// <summary>
        /// Simulated jog enable: while true the ramp heads for the jog speed, and once it is false
        /// the ramp decelerates to zero.
        /// </summary>
        public bool IsEnableSwitchPressed { get; private set; }

        /// <summary>
        /// Handshake bits live on device B and position and speed words on device W; every address
        /// stays 0 until a subclass sets it.
        /// </summary>
        public int _addrReqMove = 0;
        public int _addrReqMoveAck = 0;
        public int _addrCmdErr = 0;
        public int _addrIsMovable = 0;
        public int _addrIsMoving = 0;
        public int _addrJogP = 0;
        public int _addrJogN = 0;
        public int _addrReadyJogP = 0;
        public int _addrReadyJogN = 0;
        public int _addrStopMove = 0;
        public int _addrStopMoveAck = 0;
        public int _addrTargetPos = 0;
        public int _addrActualPos = 0;
        public int _addrTargetSPD = 0;
        public int _addrActualVel = 0;
        public int _addrTargetJogSPD = 0;
        public int _addrActualJogSPD = 0;

        /// <summary>
        /// Latched by SetTargetPos or Jog and consumed by Move's wait, so a Move with no earlier
        /// latch waits against 0 and 0.
        /// </summary>
        private ushort latchForUpdatePointer = 0;
        private ulong latchForUpdateCycle = 0;

        public PLCMotorBase(string motorId, bool isSimul, IPLCBase plc) : base(motorId, -1)
        {
            IsSimul = isSimul;
            _plc = plc;
            ExtSpeedRatio = 1.0;

            // Both constructors fix these simulation limits; the jog ramp and GetJogSPD use them,
            // not the config's velocity limit.
            _maxVel = 500d;
            _maxAccel = _maxVel / 0.3d; // mm/sec/sec; set acc-time 0.3 sec
        }

        public PLCMotorBase(string motorId, bool isSimul, IPLCBase plc, int motorIdx) : base(motorId, motorIdx)
        {
            IsSimul = isSimul;
            _plc = plc;
            ExtSpeedRatio = 1.0;

            _maxVel = 500d;
            _maxAccel = _maxVel / 0.3d; // mm/sec/sec; set acc-time 0.3 sec
        }

        #region AuroraMotorBase implementation
        public override double GetActualPos() => _plc.ReadDWord(_addrActualPos, PLCBase.ePLCDevice.W).Item2 / _scalePos;
        /// <summary>
        /// The (int) cast truncates toward zero: 1.239 at scale 100 is written as 123.
        /// </summary>
        public void SetActualPos(double actPos) => _plc.WriteDWord(_addrActualPos, (int)(actPos * _scalePos), PLCBase.ePLCDevice.W, false);
        private void SetTargetPos(double tarPos) => _plc.WriteDWord(_addrTargetPos, (int)(tarPos * _scalePos), PLCBase.ePLCDevice.W, true);
        /// <summary>
        /// Reads the target back from the PLC rather than a local copy, so limit checks see what
        /// the PLC holds.
        /// </summary>
        public override double GetTargetPos() => _plc.ReadDWord(_addrTargetPos, PLCBase.ePLCDevice.W, false).Item2 / _scalePos;
        public override int SetTargetSPD(double tarSPD) => _plc.WriteDWord(_addrTargetSPD, (int)(tarSPD * _scaleVel), PLCBase.ePLCDevice.W, true);
        public override double GetTargetSPD() => _plc.ReadDWord(_addrTargetSPD, PLCBase.ePLCDevice.W, false).Item2 / _scaleVel;
        public override bool IsMoving() => _plc.ReadBit(_addrIsMoving, PLCBase.ePLCDevice.B).Item2;
        public void SetIsMoving(bool isOn) => _plc.WriteBit(_addrIsMoving, isOn, PLCBase.ePLCDevice.B, false);
        public bool GetAck() => _plc.ReadBit(_addrReqMoveAck, PLCBase.ePLCDevice.B).Item2;
        public void SetAck(bool isOn) => _plc.WriteBit(_addrReqMoveAck, isOn, PLCBase.ePLCDevice.B, false);
        public int SetMoveReq(bool isOn) => _plc.WriteBit(_addrReqMove, isOn, PLCBase.ePLCDevice.B);

        public bool GetStopAck() => _plc.ReadBit(_addrStopMoveAck, PLCBase.ePLCDevice.B).Item2;
        public void SetStopAck(bool isOn) => _plc.WriteBit(_addrStopMoveAck, isOn, PLCBase.ePLCDevice.B, false);

        public int SetStopReq(bool isOn) => _plc.WriteBit(_addrStopMove, isOn, PLCBase.ePLCDevice.B);

        /// <summary>
        /// True only when both ready bits are set at once.
        /// </summary>
        public bool IsJogOn()
        {
            return IsJogPOn() && IsJogNOn();
        }
        public bool IsJogPOn() => _plc.ReadBit(_addrReadyJogP, PLCBase.ePLCDevice.B).Item2;
        /// <summary>
        /// Ready and movable bits are written only in simulation; otherwise these setters do
        /// nothing.
        /// </summary>
        public void SetJogPOn(bool isOn)
        {
            if (IsSimul)
                _plc.WriteBit(_addrReadyJogP, isOn, PLCBase.ePLCDevice.B, false);
        }

        public bool IsJogNOn() => _plc.ReadBit(_addrReadyJogN, PLCBase.ePLCDevice.B).Item2;
        public void SetJogNOn(bool isOn)
        {
            if (IsSimul)
                _plc.WriteBit(_addrReadyJogN, isOn, PLCBase.ePLCDevice.B, false);
        }

        public virtual bool IsMovable() => _plc.ReadBit(_addrIsMovable, PLCBase.ePLCDevice.B).Item2;
        public virtual void SetMovable(bool isOn)
        {
            if (IsSimul)
                _plc.WriteBit(_addrIsMovable, isOn, PLCBase.ePLCDevice.B, false);
        }

        /// <summary>
        /// 타겟 위치가 리미트 체크가 활성화가 안되었으면 default 리턴,,
        /// </summary>
        /// <returns></returns>
        public override bool IsTargetPosLimit()
        {
            // Bounds are inclusive, so a target equal to Min or Max passes; _baseConfig must not
            // be null here.
            if (!_baseConfig.IsPosLimited)
                return false;

            var tarPos = GetTargetPos();
            var posLimit = GetPosLimit();

            if (tarPos < posLimit.Min || tarPos > posLimit.Max)
                return true;

            return false;
        }

        /// <summary>
        /// Clamps tempTargetPos into the limits and reports the side hit: -1 below Min, 1 above
        /// Max, 0 inside or when limiting is off. With limits 0..1000, 1005 gives axisTargetPos
        /// 1000 and returns 1.
        /// </summary>
        private int CheckPosLimit(in double tempTargetPos, ref double axisTargetPos)
        {
            if (!_baseConfig.IsPosLimited)
            {
                axisTargetPos = tempTargetPos;
                return 0;
            }

            var posLimit = GetPosLimit();

            if (tempTargetPos < posLimit.Min)
            {
                axisTargetPos = posLimit.Min;
                return -1;
            }

            if (tempTargetPos > posLimit.Max)
            {
                axisTargetPos = posLimit.Max;
                return 1;
            }

            axisTargetPos = tempTargetPos;
            return 0;
        }
        /// <summary>
        /// Maps the enum to a fraction of _maxVel for the simulated ramp, but writes the enum's
        /// numeric value, not a speed, to the jog speed word; an unlisted value keeps the previous
        /// fraction. Always returns 0.
        /// </summary>
        public override int SetJogSPD(eJogSpeed jogSPD)
        {
            Log.V("TargetJogSPD : " + jogSPD.ToString(), nameof(SetJogSPD));
            switch (jogSPD)
            {
                case eJogSpeed.Slow:
                    _jogSpeedPerc = 0.2d;
                    break;
                case eJogSpeed.Medium:
                    _jogSpeedPerc = 0.6d;
                    break;
                case eJogSpeed.Fast:
                    _jogSpeedPerc = 1.0d;
                    break;

                default:
                    break;
            }
            _plc.WriteWord(_addrTargetJogSPD, (short)jogSPD, PLCBase.ePLCDevice.W, true);

            return 0;
        }
        /// <summary>
        /// Medium gives 500 x 0.6 = 300; before any SetJogSPD the fraction is 0, so a simulated jog
        /// does not move.
        /// </summary>
        public double GetJogSPD()
        {
            return _maxVel * _jogSpeedPerc;
        }

        /// <summary>
        /// speedVal is ignored; speed comes only from SetJogSPD.
        /// </summary>
        public override int Jog(int direction, double speedVal)
        {
            return Jog(direction);
        }
        public override int Jog(int direction)
        {
            // Latching first means the jog bit is written only after the PLC reports a word-write
            // update beyond this point.
            latchForUpdatePointer = _plc.LatchForUpdatePointer;
            latchForUpdateCycle = _plc.LatchForUpdateCycle;

            motorDir = direction;
            if (IsSimul)
            {
                IsMoveMotion = false;

                isJogging = true;
                SetIsMoving(true);
                IsEnableSwitchPressed = true;
            }

            int ret;
            // A timeout only logs a warning; the jog bit is still written.
            if (!_plc.WaitWriteWordUpdate(latchForUpdatePointer, latchForUpdateCycle, out ret, 1000))
            {
                Log.W(WriteLogTag("WriteWord timed out (Need to debug)"), nameof(Jog));
            }

            // Any direction above 0 is positive; 0 and below choose the negative bit.
            if (direction > 0)
            {
                _plc.WriteBit(_addrJogP, true, PLCBase.ePLCDevice.B, true);
            }
            else
            {
                _plc.WriteBit(_addrJogN, true, PLCBase.ePLCDevice.B, true);
            }

            return 0;
        }

        /// <summary>
        /// Moves jogTargetVel toward the jog speed, or toward 0 once the enable is released, by at
        /// most _maxAccel x ExtSpeedRatio x LoopPeriod per call. With the defaults that step is
        /// about 16.67, so reaching a Fast jog of 500 from rest takes 30 calls; the last step lands
        /// exactly once the gap fits in one step.
        /// </summary>
        private void JogCalIncrement()
        {
            var targetSpeed = 0.0;
            if (IsEnableSwitchPressed)
            {
                var jogSpeed = GetJogSPD();
                targetSpeed = motorDir <= 0 ? -jogSpeed : jogSpeed;
            }

            var accSpeed = Math.Abs(targetSpeed - jogTargetVel) / LoopPeriod;
            if (accSpeed <= _maxAccel * ExtSpeedRatio)
            {
                // increasing speed or keep 
                jogTargetVel = targetSpeed;
            }
            else
            {
                // limit acceleration 
                if (jogTargetVel > targetSpeed)
                {
                    // decreasing x-speed
                    jogTargetVel -= _maxAccel * ExtSpeedRatio * LoopPeriod;
                }
                else
                {
                    // increasing x-speed
                    jogTargetVel += _maxAccel * ExtSpeedRatio * LoopPeriod;
                }
            }
        }
        /// <summary>
        /// Integrates jogTargetVel over one period into a new simulated position, applies the
        /// limits, then derives velocity and acceleration from the position change. From 10 with
        /// velocity 300 and period 0.01, the raw next position is 13.
        /// </summary>
        private void JogGeneration()
        {
            double xDiff;
            double target_x_pos = 0;

            double axisTargetPos = 0.0;
            double tempTargetPos;

            // 가속 처리한 speed로 target_x_pos 산출
            xDiff = jogTargetVel * LoopPeriod;

            tempTargetPos = _trajOutPos + xDiff;

            // Check Limit                        
            var limitRet = CheckPosLimit(tempTargetPos, ref axisTargetPos);

            // When clamped, a position already past the limit may still move back inward, a
            // position inside is stopped at the limit, and one on or past it moving outward is
            // held.
            if (limitRet != 0)
            {
                var posLimit = GetPosLimit();

                if (tempTargetPos > axisTargetPos)
                {
                    if (_trajOutPos > tempTargetPos)
                    {
                        // -z direction move -> stop
                        target_x_pos = tempTargetPos;
                    }
                    else if (_trajOutPos < posLimit.Max)
                    {
                        // if (x-pos - dzt) is under the limit then move .. or not
                        target_x_pos = axisTargetPos;
                    }
                    else
                    {
                        // keep the current z-pos
                        target_x_pos = _trajOutPos;
                    }
                }
                else if (tempTargetPos < axisTargetPos)
                {
                    if (_trajOutPos < tempTargetPos)
                    {
                        // -z direction move -> stop
                        target_x_pos = tempTargetPos;
                    }
                    else if (_trajOutPos > posLimit.Min)
                    {
                        // if (x-pos - dzt) is under the limit then move .. or not
                        target_x_pos = axisTargetPos;
                    }
                    else
                    {
                        // keep the current z-pos
                        target_x_pos = _trajOutPos;
                    }
                }
                else
                {
                    target_x_pos = axisTargetPos;
                }
            }
            else
                target_x_pos = tempTargetPos;

            // Velocity and acceleration are finite differences of the output position, so a stop
            // at a limit shows up as a sudden velocity drop.
            var zaxis_out_vel_temp = (target_x_pos - _trajOutPos) / LoopPeriod;
            _trajOutAcc = (zaxis_out_vel_temp - _trajOutVel) / LoopPeriod;
            _trajOutVel = zaxis_out_vel_temp;
            _trajOutPos = target_x_pos;

            // Jogging ends after the enable is released and both velocity and acceleration read
            // zero, normally one call after velocity first reaches zero, since that call still
            // shows the deceleration.
            if (!IsEnableSwitchPressed)
            {
                var checkStop = 0;
                if (!_trajOutVel.IsEqual(value2: 0) || !_trajOutAcc.IsEqual(value2: 0))
                    checkStop++;
                if (checkStop == 0)
                {
                    isJogging = false;
                    SetIsMoving(false);
                }
            }
        }

        /// <summary>
        /// Returns -1 when the target the PLC holds is outside the limits. Otherwise it waits on
        /// the latch left by SetTargetPos, so that call must come first. It then raises the move
        /// request and returns 0 even if the wait timed out.
        /// </summary>
        public override int Move()
        {
            if (IsTargetPosLimit())
            {
                MessageUtil.ShowErrorToast("Pos Limit Violation", Log);
                return -1;
            }

            int ret;
            if (!_plc.WaitWriteWordUpdate(latchForUpdatePointer, latchForUpdateCycle, out ret, 1000))
                Log.W(WriteLogTag("WriteWord timed out (Need to debug)"), nameof(Move));

            if (IsSimul)
            {
                var actPos = GetActualPos();
                _startPos = actPos;
                _moveDistance = GetTargetPos() - actPos;
                // A zero distance counts as negative, and UpdateMotion then ends the move on its
                // first call.
                motorDir = _moveDistance > 0 ? 1 : -1;

                mMoveStartTime = DateTime.Now;
                IsMoveMotion = true;
                SetIsMoving(true);
            }
            SetMoveReq(true);
            return 0;
        }
        /// <summary>
        /// Clears both jog bits whichever one Jog set. In simulation the ramp keeps decelerating,
        /// because isJogging stays true until JogGeneration sees rest.
        /// </summary>
        public override int StopJog()
        {
            if (IsSimul)
            {
                IsEnableSwitchPressed = false;
                IsMoveMotion = false;
                SetIsMoving(false);
            }
            _plc.WriteBit(_addrJogP, false, PLCBase.ePLCDevice.B, true);
            _plc.WriteBit(_addrJogN, false, PLCBase.ePLCDevice.B, true);
            return 0;
        }
        public override int Stop()
        {
            if (IsSimul)
            {
                IsEnableSwitchPressed = false;
                IsMoveMotion = false;
                SetIsMoving(false);
            }
            return SetStopReq(true);
        }
        /// <summary>
        /// An absolute target outside an active limit shows a toast, writes nothing and returns
        /// 10200 below Min or 10201 above Max. A relative target is made absolute from the actual
        /// position: actual 120 with -20 is checked and written as 100.
        /// </summary>
        public override int SetTargetPos(double targetPos, TargetPosType targetPosType = TargetPosType.Absolute)
        {
            if (targetPosType == TargetPosType.Absolute)
            {
                var posLimit = GetPosLimit();
                // With limiting off any target passes; a missing config still checks against 0..0.
                var isPosLimited = _baseConfig?.IsPosLimited ?? true;
                if (isPosLimited && targetPos < posLimit.Min)
                {
                    MessageUtil.ShowErrorToast($"{DeviceId}: {ePLCErrCode.Motion_TargetPosNLimit}: Target/NLimit: {targetPos:F2}/{posLimit.Min:F2}", Log);
                    return 10200;
                }
                if (isPosLimited && targetPos > posLimit.Max)
                {
                    MessageUtil.ShowErrorToast($"{DeviceId}: {ePLCErrCode.Motion_TargetPosPLimit}: Target/PLimit: {targetPos:F2}/{posLimit.Max:F2}", Log);
                    return 10201;
                }
                // Resolves to the private one-argument overload, which only writes the scaled
                // word; the latch taken next is what Move waits on.
                SetTargetPos(targetPos);
                latchForUpdatePointer = _plc.LatchForUpdatePointer;
                latchForUpdateCycle = _plc.LatchForUpdateCycle;
                return 0;
            }
            return SetTargetPos(GetActualPos() + targetPos, TargetPosType.Absolute);
        }

        /// <summary>
        /// Limiting is turned off only when both limits exceed PosLimitThreshold in magnitude, and
        /// the stored range is then left as it was. With a threshold of 10000, -20000 and 20000
        /// disable it, while -20000 and 500 become the range.
        /// </summary>
        public void SetHWPosLimit(double NLimit, double PLimit)
        {
            if (Math.Abs(NLimit) > _baseConfig.PosLimitThreshold && Math.Abs(PLimit) > _baseConfig.PosLimitThreshold)
            {
                _baseConfig.IsPosLimited = false;
            }
            else
            {
                _baseConfig.IsPosLimited = true;
                _baseConfig.PosLimit.Min = NLimit;
                _baseConfig.PosLimit.Max = PLimit;
            }
        }

        public override int ClearAlarm() => 0;

        public override IList<string> GetAlarm() => null;
        /// <summary>
        /// Without a config it shows a toast and falls back to 0..0 rather than throwing.
        /// </summary>
        public override Range2<double> GetPosLimit()
        {
            if (_baseConfig == null)
                MessageUtil.ShowErrorToast("_baseConfig is null: PLC must be activated before call it", Log);
            return _baseConfig?.PosLimit ?? new Range2<double>(0, 0);
        }
        /// <summary>
        /// One simulation step under lockPLCMotor: a jog advances the ramp and writes the new
        /// target, and a move places the position by elapsed time. In every case _trajOutPos is
        /// then written as the actual position, even when neither motion is active.
        /// </summary>
        public void UpdateMotion()
        {
            Monitor.Enter(lockPLCMotor);

            if (isJogging)
            {
                JogCalIncrement();
                JogGeneration();
                // This is the private overload, so jog targets skip the toasts and the latch;
                // JogGeneration has already applied the limits.
                SetTargetPos(_trajOutPos);
            }
            else if (IsMoveMotion)
            {
                // Position comes from elapsed wall-clock time, not per-call sums. Target speed
                // 100, 0.5 s elapsed and direction 1 give 50 from the base; with a distance of
                // 200, the move snaps to the end and stops once 2 s have passed.
                var moveIntegralSec = (DateTime.Now - mMoveStartTime).TotalSeconds;
                var curStepMoveDist = motorDir * GetTargetSPD() * moveIntegralSec;
                // While the moving bit is set, the start position is the base; otherwise the
                // current actual position is used.
                var newPosValue = IsMoving() ? _startPos : GetActualPos();

                if (Math.Abs(_moveDistance) > Math.Abs(curStepMoveDist))
                    newPosValue += curStepMoveDist;
                else
                {
                    newPosValue += _moveDistance;
                    IsMoveMotion = false;
                    SetIsMoving(false);
                }

                _trajOutPos = newPosValue;
            }

            SetActualPos(_trajOutPos);
            Monitor.Exit(lockPLCMotor);
        }
        #endregion
    }
}
