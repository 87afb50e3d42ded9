/*
 * Drives one simulated axis through a PLCBase device. StartAxis creates the device and registers
 * the axis before Activate, and the tests expect the axis to be activated and deactivated along
 * with it. The motion thread is started only after activation succeeds. The tests then set
 * targets, jog, stop and change limits, checking both the axis state and the request bits the axis
 * leaves on the device. WaitFor polls because moves and jogs progress on the motion thread, not on
 * the test's own thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AuroraMotor;
using AuroraPLC;
using Xunit;
using static AuroraPLC.PLCBase;

namespace AuroraPLC.Tests
{
    public class MotorTests : PlcTestBase
    {
        /// <summary>A machine's axis at its own addresses in the shipped map.</summary>
        private class Axis : PLCMotorBase
        {
            public Axis(PLCBase plc) : base("Axis1", plc.IsSimul, plc)
            {
                _baseConfig = new PLCMotorBaseConfig();
                // The same index can appear in two groups, such as 1 for both _addrReqMoveAck and
                // _addrReqMove; the tests read request bits back with ReadBit and a false third
                // argument.
                _addrReqMoveAck = 1; _addrIsMoving = 2; _addrStopMoveAck = 3; _addrIsMovable = 4; _addrReadyJogP = 5; _addrReadyJogN = 6;
                _addrReqMove = 1; _addrStopMove = 2; _addrJogP = 3; _addrJogN = 4;
                _addrActualPos = 2;
                _addrTargetPos = 2; _addrTargetSPD = 4; _addrTargetJogSPD = 6;
            }
        }

        private Axis StartAxis(out PLCBase plc)
        {
            plc = Create();
            var axis = new Axis(plc);
            plc._plcMotorList.Add(axis);
            Assert.Equal(0, plc.Activate(DefaultConfig(plc)));
            plc.StartPLCMotionThread();
            return axis;
        }

        /// <summary>
        /// Polls every 10 ms and returns false once more than timeOutMS has passed, so a stuck axis
        /// fails the assertion instead of hanging the test; the default 3000 allows about 300
        /// checks.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeOutMS = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeOutMS) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void MovesToTheTarget()
        {
            var axis = StartAxis(out var plc);
            Assert.True(axis.IsActivated);

            Assert.Equal(0, axis.SetTargetSPD(500));
            Assert.Equal(0, axis.SetTargetPos(100));
            Assert.Equal(0, axis.Move());
            Assert.True(axis.IsMoving());
            Assert.True(plc.ReadBit(axis._addrReqMove, ePLCDevice.B, false).Item2);
            // At speed 500 the move ends well inside WaitFor's 3 s, and the actual position must
            // then equal 100 exactly.
            Assert.True(WaitFor(() => !axis.IsMoving()));
            Assert.Equal(100, axis.GetActualPos());

            // Relative to the 100 just reached, -30 gives a target of 70.
            Assert.Equal(0, axis.SetTargetPos(-30, TargetPosType.Relative));
            Assert.Equal(70, axis.GetTargetPos());

            plc.Deactivate();
            Assert.False(axis.IsActivated);
        }

        [Fact]
        public void JogsUntilReleased()
        {
            var axis = StartAxis(out var plc);
            axis.SetJogSPD(eJogSpeed.Medium);
            Assert.Equal(300, axis.GetJogSPD());

            Assert.Equal(0, axis.Jog(1));
            Assert.True(plc.ReadBit(axis._addrJogP, ePLCDevice.B, false).Item2);
            // A jog has no target, so passing 30 is taken as proof that it is running.
            Assert.True(WaitFor(() => axis.GetActualPos() > 30));
            Assert.True(axis.IsMoving());

            Assert.Equal(0, axis.StopJog());
            // The first sleep lets the motion thread act on the release; equal readings 200 ms
            // apart show that the axis has stopped.
            Thread.Sleep(300);
            double stopped = axis.GetActualPos();
            Thread.Sleep(200);
            Assert.Equal(stopped, axis.GetActualPos());
            Assert.False(axis.IsMoving());
            Assert.False(plc.ReadBit(axis._addrJogP, ePLCDevice.B, false).Item2);
            Assert.False(plc.ReadBit(axis._addrJogN, ePLCDevice.B, false).Item2);
        }

        [Fact]
        public void StopRequestsAStop()
        {
            var axis = StartAxis(out var plc);
            // Speed 10 toward 900 keeps the move running long enough to stop it midway.
            axis.SetTargetSPD(10);
            axis.SetTargetPos(900);
            axis.Move();
            Assert.True(WaitFor(() => axis.GetActualPos() > 0));

            Assert.Equal(0, axis.Stop());
            Assert.True(plc.ReadBit(axis._addrStopMove, ePLCDevice.B, false).Item2);
            // IsMoving must already be false when Stop returns, not only after a later cycle.
            Assert.False(axis.IsMoving());
            double stopped = axis.GetActualPos();
            Thread.Sleep(100);
            Assert.Equal(stopped, axis.GetActualPos());
        }

        [Fact]
        public void KeepsToTheLimits()
        {
            var axis = StartAxis(out _);
            Assert.Equal(0, axis.SetTargetPos(150));
            // -1 is refused with 10200 and 1001 with 10201, and neither changes the stored target,
            // which stays 150.
            Assert.Equal(10200, axis.SetTargetPos(-1));
            Assert.Equal(10201, axis.SetTargetPos(1001));
            Assert.Equal(150, axis.GetTargetPos());
            Assert.False(axis.IsTargetPosLimit());

            // Narrowing the limits to 0..100 puts the stored 150 out of range, so Move refuses
            // with -1 and nothing starts.
            axis.SetHWPosLimit(0, 100);
            Assert.True(axis.IsTargetPosLimit());
            Assert.Equal(-1, axis.Move());
            Assert.False(axis.IsMoving());

            axis.SetJogSPD(eJogSpeed.Fast);
            axis.Jog(1);
            // A fast jog halts at the new maximum, and the position is still exactly 100 after
            // another 100 ms.
            Assert.True(WaitFor(() => axis.GetActualPos() >= 100));
            Thread.Sleep(100);
            Assert.Equal(100, axis.GetActualPos());
            axis.StopJog();

            // Limits of ±2e9 clear the limit flag and let 500 through, yet GetPosLimit still
            // reports 0 and 100, so such wide values do not replace the stored limit.
            axis.SetHWPosLimit(-2e9, 2e9);
            Assert.False(axis.IsTargetPosLimit());
            Assert.Equal(0, axis.SetTargetPos(500));
            Assert.Equal(0, axis.GetPosLimit().Min);
            Assert.Equal(100, axis.GetPosLimit().Max);
        }

        [Fact]
        public void StoppingTheMotionThreadEndsTheUpdates()
        {
            var axis = StartAxis(out var plc);
            plc.StopPLCMotionThread();

            // With the thread stopped, nothing overwrites the directly set position in the
            // following 100 ms.
            axis.SetActualPos(77);
            Thread.Sleep(100);
            Assert.Equal(77, axis.GetActualPos());
        }
    }
}
