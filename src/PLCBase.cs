using Aurora.Api;
using AuroraDeviceCommon.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Text;

namespace AuroraPLC
{
    /// <summary>
    /// Abstract base for one PLC connection. A subclass has to create PLCNet and set NetworkType
    /// before activation: DoActivate returns -15000 when PLCNet is null, and it configures the
    /// network only for the MelsecNet and MXComponent types.
    /// </summary>
    public abstract class PLCBase : Device, IPLCBase
    {
        #region 네트워크 타입
        /// <summary>
        /// Device codes. For MelsecNet transfers the value is cast to short and passed to
        /// ReceiveFromPLC/SendToPLC as the device number. Everywhere else it only chooses which
        /// pair of blocks an operation uses: B or M for bits, W or D for words.
        /// </summary>
        public enum ePLCDevice
        {
            M = 4,
            D = 13,
            B = 23,
            W = 24,
            ZR = 220,

        }
        /// <summary>
        /// Chooses the PLCNet call form for every transfer. MelsecNet calls take a device code, a
        /// start address and a byte count, and MXComponent calls take a device string and a word
        /// count. For any other value isOk stays false, so the first real transfer marks the
        /// connection lost.
        /// </summary>
        public ePLCNetType NetworkType { get; protected set; }
        #endregion

        #region 데이터/언어/전송결과 타입
        /// <summary>
        /// Selects how Conv_ReadData formats raw words. In the string WriteWordBlock it also sets
        /// how many words each value takes, (int)type + 1: one word for 16-bit and two for 32-bit.
        /// </summary>
        public enum eDataType
        {
            Type_16Bit = 0,
            Type_32Bit = 1,
            Type_Ascii = 2,
        }

        /// <summary>
        /// Values the shared Language switch can take. Only GetLangTypeFrom returns Unknown, and
        /// Unknown is never stored in Language.
        /// </summary>
        public enum eLangType
        {
            Unknown = -1,
            Korean = 0,
            English = 1,
        }

        /// <summary>
        /// Results of the string-based writers, WriteWordBlockForAscii and the eDataType overload
        /// of WriteWordBlock. Any non-zero result from the underlying buffer write, including a
        /// range error, is reported as Error_Communication.
        /// </summary>
        public enum eSendResult
        {
            OK = 0,
            Error_NotActivated = -7000,
            Error_NotConnect = -17000,
            Error_Communication = -4000000,
            Error_DataIsNumeric = -11111,
            Error_DataRange = -11110,
            Error_DataLength = -11109,
            Error_DataType = -11108,
            Error_Exception = -12345,
        }

        /// <summary>
        /// Static, so all PLCBase instances share it. Every constructor call, and every
        /// UpdatePLCLanguage or GetLangTypeFrom call with "ko-KR" or "en-US", overwrites it for all
        /// instances at once.
        /// </summary>
        public static eLangType Language = eLangType.English;
        #endregion

        #region 알람/설정 리스트 구조체
        /// <summary>
        /// One row of the ALARM sheet as filled by ParsePLCAlarmSettingAddress. AlarmOn, OnTime and
        /// StartTime are run-time state, which the parser resets to off, a new stopwatch and an
        /// empty string.
        /// </summary>
        protected struct stAlarmList
        {
            public string DevAddress;
            public string Msg_KR;
            public string Msg_EN;
            public string Msg_CN;
            public bool AlarmOn;
            public Stopwatch OnTime;
            public string StartTime;
            public bool Popup;
            public string Solution_KR;
            public string Solution_EN;
            public string Solution_CN;
            public string Cause_KR;
            public string Cause_EN;
            public string Cause_CN;
            public string ImagePath;
        }

        /// <summary>
        /// One row of the SETTING sheet. The parser never fills Value, and it replaces a Divide of
        /// zero with 1 so that the field can serve as a divisor.
        /// </summary>
        protected struct stSettingsList
        {
            public string DevAddress;
            public string Msg_KR;
            public string Msg_EN;
            public string Msg_CN;
            public int nWord; //1 == 16bit, 2 == 32bit.
            public int nDecimals; // 소수점 자릿수.
            public double Divide; // 명령 쓸때 나누어 쓰기 위하여 추가.
            public string Unit;
            public double Value; // 실재 사업소의 설정 값.
        }
        #endregion

        #region Public Fields
        /// <summary>
        /// Transport for all real-PLC traffic. It must be assigned before DoActivate, which returns
        /// -15000 when it is null.
        /// </summary>
        public PLCNetwork PLCNet;
        #endregion

        #region Public Fields
        /// <summary>
        /// Set from the activation config. Its concrete type must match NetworkType: DoActivate
        /// converts it with 'as' and then reads its fields directly.
        /// </summary>
        public IConnConfig _connConfig;
        #region PLC의 Address를 Array로 저장할 리스트

        /// <summary>
        /// Address lists, one per device map, where each entry holds a PLC address and its
        /// comments. The Parse* methods fill them, and DoActivate reads them once to size the
        /// IOBlocks. B, M and W lists must run in ascending order with no gaps, because a buffer
        /// index is the address minus the first entry's address and the whole area moves in one
        /// request.
        /// </summary>
        public IList<(int PlcAddr, AddrCommentList Comment)> BitInputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();
        public IList<(int PlcAddr, AddrCommentList Comment)> BitOutputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();

        public IList<(int PlcAddr, AddrCommentList Comment)> MBitInputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();
        public IList<(int PlcAddr, AddrCommentList Comment)> MBitOutputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();

        public IList<(int PlcAddr, AddrCommentList Comment)> WordInputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();
        public IList<(int PlcAddr, AddrCommentList Comment)> WordOutputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();

        /// <summary>
        /// D lists may contain gaps. InitWordBlock splits them into contiguous segments, and each
        /// segment is transferred in its own request.
        /// </summary>
        public IList<(int PlcAddr, AddrCommentList Comment)> DWordInputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();
        public IList<(int PlcAddr, AddrCommentList Comment)> DWordOutputs { get; set; } = new List<(int PlcAddr, AddrCommentList Comment)>();
        #endregion
        /// <summary>
        /// Gates only the not-activated and not-connected warnings in the public read/write
        /// methods. Range errors and transfer failures are logged whatever its value.
        /// </summary>
        public bool IsLogModePLCDetail { get; protected set; } = false;
        /// <summary>
        /// Set true after Open in DoActivate and after a successful reopen in ReconnectNetwork. Any
        /// failed update step sets it false. While it is false, every public read/write returns
        /// ErrPlcNotConnected and each later update step returns at once.
        /// </summary>
        public bool IsConnected { get; protected set; } = false;
        public bool NeedReconnect { get; protected set; } = false;

        /// <summary>
        /// Update period in milliseconds, taken from the connection config. It sets the timer rate.
        /// It also sets the polling interval of most Wait* helpers, usually 10% of the period with
        /// a floor of 4 ms.
        /// </summary>
        public int CurConfigUpdateRateMS { get; protected set; }

        /// <summary>
        /// Drives the periodic update. The constructor hooks OnTimeout to DataUpdator, DoActivate
        /// sets UpdateRateUS from CurConfigUpdateRateMS and starts the timer, and DoDeactivate
        /// stops it and polls IsRunning.
        /// </summary>
        public MicroTimer _dataUpdateTimer = new MicroTimer();
        #endregion

        #region Private Fields
        private Logger Log = new Logger("PLCBase");

        /// <summary>
        /// Map file names relative to the data folder, without extension. The matching *Path
        /// properties join them under the DATA_PATH setting and add .csv or .xlsx.
        /// </summary>
        private string _bitInputPath = @"External\PLC\PLC_DeviceMap_Bit_Input_B_Device";
        private string _bitOutputPath = @"External\PLC\PLC_DeviceMap_Bit_Output_B_Device";
        private string _mBitInputPath = @"External\PLC\PLC_DeviceMap_Bit_Input_M_Device";
        private string _mBitOutputPath = @"External\PLC\PLC_DeviceMap_Bit_Output_M_Device";
        private string _wordInputPath = @"External\PLC\PLC_DeviceMap_Word_Input_W_Device";
        private string _wordOutputPath = @"External\PLC\PLC_DeviceMap_Word_Output_W_Device";
        private string _dWordInputPath = @"External\PLC\PLC_DeviceMap_Word_Input_D_Device";
        private string _dWordOutputPath = @"External\PLC\PLC_DeviceMap_Word_Output_D_Device";

        /// <summary>
        /// Motors driven through this PLC. DoActivate activates each one after the first update,
        /// DoDeactivate deactivates them before stopping the timer, and the motion thread calls
        /// UpdateMotion on each one every pass.
        /// </summary>
        public List<PLCMotorBase> _plcMotorList = new List<PLCMotorBase>();

        /// <summary>
        /// Loop flag of the motion thread. Thread_Run sets it before starting the thread, and
        /// Thread_Stop clears it so that ThreadFunction leaves its loop.
        /// </summary>
        protected bool bThread_Run = false;  //Thread 구동
        private Thread Thread_aLive = null;
        /// <summary>
        /// Pauses the motion loop without ending the thread. While it is true, each pass only
        /// sleeps.
        /// </summary>
        public bool bThreadStop = false;
        /// <summary>
        /// Sleep between motion passes. Thread_Stop also uses it, waiting two periods before
        /// aborting the thread.
        /// </summary>
        public int loopPeriodMS = 10;
        #endregion

        #region PLC 에 사용되는 Common Define
        /// <summary>
        /// General
        /// </summary>
        /// 
        protected const int minDelayMS = 4;    //PLC에 따라서 최소 Delay 가 다르며 여기에 조정 바람
        protected const int timeOut1000MS = 1000;

        /// <summary>
        /// Step pointer and counters of the update cycle. DataUpdator advances them, DoActivate
        /// resets them, and the Wait* helpers poll them.
        /// </summary>
        public stPLCUpdatorInfo PLCUpdatorInfo;

        /// <summary>
        /// Chooses the extension of the map paths. CSV gives .csv, and any other value gives .xlsx.
        /// </summary>
        protected PLCMMapFileType mmapFileType;


        #region PLC Update의 각 단계별로 고유의 번호를 부여한다
        /// <summary>
        /// Values written to PLCUpdatorInfo.UpdatePointer as DataUpdator moves through a cycle.
        /// WaitWriteWordUpdate reads a latched pointer to decide whether to wait for later cycles.
        /// </summary>
        const int RBStart = 0;
        const int OnReadBI = 1;
        const int AfterReadBI = 2;
        const int OnReadWI = 3;
        const int AfterReadWI = 4;
        const int OnWriteWO = 5;
        const int AfterWriteWO = 6;
        const int OnWriteBO = 7;
        const int RWEnd = 8;

        #endregion

        #region PLC Open Type
        /// <summary>
        /// Device letters passed to IOBlock.MakeDevAddr. D and M produce decimal address strings,
        /// and B and W produce hexadecimal ones.
        /// </summary>
        const char DevB = 'B';
        const char DevW = 'W';
        const char DevM = 'M';
        const char DevD = 'D';
        #endregion
        #endregion

        #region 변수선언

        /// <summary>
        /// Serialises writes to the bit buffers: the public writers, AllBitClear and the output
        /// read-backs. The word lock does the same for the word buffers.
        /// </summary>
        private readonly object _lockBitInOut = new object();
        private readonly object _lockWordInOut = new object();

        /// <summary>
        /// Word 단위
        /// </summary>
        private const int _wordSize = 16; // 16bit - 1 word

        /// <summary>
        /// Run-time images of the eight device areas, with Data holding one element per configured
        /// address in list order. They are created on the first DoActivate and then kept, with
        /// their values, across later activations.
        /// </summary>
        private IOBlock<bool> BitInputBlock;
        private IOBlock<bool> BitOutputBlock;
        private IOBlock<bool> MBitInputBlock;
        private IOBlock<bool> MBitOutputBlock;
        private IOBlock<short> WordInputBlock;
        private IOBlock<short> WordOutputBlock;
        private IOBlock<short> DWordInputBlock;
        private IOBlock<short> DWordOutputBlock;

        #endregion

        /// <summary>
        /// Sets the device identity, takes the language from the application's current culture and
        /// hooks the timer to DataUpdator. No connection is made until activation.
        /// </summary>
        public PLCBase(string deviceId, bool isSimul) // 생성자.
        {
            DeviceId = deviceId;
            Type = DeviceType.PLCSystem;
            IsSimul = isSimul;
            CommType = CommunicationType.Ethernet;
            IsConnected = false;
            PLCUpdatorInfo = new stPLCUpdatorInfo();

            string lang = Aurora.ApplicationExt.CurLang;
            UpdatePLCLanguage(ref lang);
            _dataUpdateTimer.OnTimeout += this.DataUpdator;
        }


        #region PLC CONNECT DISCONNECT

        /// <summary>
        /// Plc 초기화 함수
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        protected override int DoActivate(IDeviceConfig config)
        {
            // Activation runs in a fixed order: configure PLCNet, open it, size the timer, build
            // the blocks, load the current outputs, clear the bit outputs, push one update, start
            // the timer and activate the motors. With no transport none of this can run, so the
            // method returns -15000.
            if (PLCNet == null) return -15000;

            //Load LDevice
            _connConfig = config.ConnConfig;
            // Copies the channel and station numbers into PLCNet and takes the update rate from
            // the type-specific config. For any other NetworkType, CurConfigUpdateRateMS keeps its
            // previous value.
            if (NetworkType == ePLCNetType.MelsecNet)
            {
                var cfg = _connConfig as PLCMelsecNetConnConfig;
                PLCNet.SetInitParams(cfg.ChannelNumber, -1, cfg.StationNumber);
                CurConfigUpdateRateMS = (int)cfg.UpdateRateMS;
            }
            else if (NetworkType == ePLCNetType.MXComponent)
            {
                var cfg = _connConfig as PLCMXComponentConnConfig;
                PLCNet.SetInitParams((int)cfg.StationNumber);
                CurConfigUpdateRateMS = (int)cfg.UpdateRateMS;
            }


            // In simulation Open always succeeds without touching the network. On a real PLC a
            // false result returns -3000000, before IsConnected is set.
            if (Open() == false)
            {
                Log.E("PLC Open was failed", nameof(DoActivate));
                return -3000000;
            }

            Log.I("PLC Open success", nameof(DoActivate));
            // connection completed.
            IsConnected = true;

            // The timer counts in microseconds, so a 20 ms rate becomes 20000.
            _dataUpdateTimer.UpdateRateUS = CurConfigUpdateRateMS * (long)1000;

            // block data
            if (this.BitInputBlock == null || this.BitOutputBlock == null || this.MBitInputBlock == null || this.MBitOutputBlock == null ||
                this.WordInputBlock == null || this.WordOutputBlock == null || this.DWordInputBlock == null || this.DWordOutputBlock == null) 
            {
                // All eight blocks are rebuilt from the address lists only when at least one block
                // is null. After the first activation, later activations reuse the existing
                // buffers with their sizes and values.
                this.BitInputBlock = new PLCBase.IOBlock<bool>();
                this.BitOutputBlock = new PLCBase.IOBlock<bool>();
                this.MBitInputBlock = new PLCBase.IOBlock<bool>();
                this.MBitOutputBlock = new PLCBase.IOBlock<bool>();
                this.WordInputBlock = new PLCBase.IOBlock<short>();
                this.WordOutputBlock = new PLCBase.IOBlock<short>();
                this.DWordInputBlock = new PLCBase.IOBlock<short>();
                this.DWordOutputBlock = new PLCBase.IOBlock<short>();
                // B and W blocks use the default device letters. The M and D calls pass their
                // device so that MakeDevAddr builds the right address string.
                this.InitBitBlock(this.BitInputs, BitInputBlock);
                this.InitBitBlock(this.BitOutputs, BitOutputBlock);
                this.InitBitBlock(this.MBitInputs, MBitInputBlock, PLCBase.ePLCDevice.M);
                this.InitBitBlock(this.MBitOutputs, MBitOutputBlock, PLCBase.ePLCDevice.M);
                this.InitWordBlock(this.WordInputs, WordInputBlock);
                this.InitWordBlock(this.WordOutputs, WordOutputBlock);
                this.InitWordBlock(this.DWordInputs, DWordInputBlock, PLCBase.ePLCDevice.D);
                this.InitWordBlock(this.DWordOutputs, DWordOutputBlock, PLCBase.ePLCDevice.D);
            } 

            // word size setting just for comm.

            this.BitInputWordSize = BitInputBlock.Count / _wordSize;
            // Bit areas travel as whole 16-bit words, so the word count is rounded up. For 40
            // bits, 40/16 gives 2 plus one word for the remaining 8, so 3 words.
            if ((BitInputBlock.Count % _wordSize) != 0) BitInputWordSize++;


            this.BitOutputWordSize = BitOutputBlock.Count / _wordSize;
            if ((BitOutputBlock.Count % _wordSize) != 0) BitOutputWordSize++;

            this.MBitInputWordSize = MBitInputBlock.Count / _wordSize;
            if ((MBitInputBlock.Count % _wordSize) != 0) MBitInputWordSize++;


            this.MBitOutputWordSize = MBitOutputBlock.Count / _wordSize;
            if ((MBitOutputBlock.Count % _wordSize) != 0) MBitOutputWordSize++;

            // Word areas already hold one word per entry. For D blocks with gaps this count sizes
            // the buffer, while the transfers use the segment lengths.
            this.WordInputWordSize = WordInputBlock.Count;
            this.WordOutputWordSize = WordOutputBlock.Count;
            this.DWordInputWordSize = DWordInputBlock.Count;
            this.DWordOutputWordSize = DWordOutputBlock.Count;

            // Number of configured bits per bit area, kept apart from the word counts used for
            // transfers.
            this.BitInputSize = BitInputBlock.Count;
            this.BitOutputSize = BitOutputBlock.Count;
            this.MBitInputSize = MBitInputBlock.Count;
            this.MBitOutputSize = MBitOutputBlock.Count;

            // Counters restart from zero on every activation, so WaitUntilFirstRead and the latch
            // properties refer to the current session.
            PLCUpdatorInfo = new stPLCUpdatorInfo();

            // (2024.07.05) On a real PLC, once DataUpdater is activated, Bit1 is turned ON for an instant but turned OFF immediately.
            // This problem occurs because Bit1 is still set to ON in Output Buffer which is the first segment to be updated.
            // Thus, we need to read bit output from PLC prior to DataUpdater Activation.
            if (!IsSimul)
            {
                // Each read-back requires IsConnected, which was set just above. A failing
                // read-back clears IsConnected, and activation still goes on to start the timer.
                ReadBitOutputFromPLC();
                ReadMBitOutputFromPLC();
                ReadWordOutputFromPLC();
                ReadDWordOutputFromPLC();
            }

            // DataUpdator()
            this.AllBitClear(PLCBase.ePLCDevice.B, true);
            // Zeroes the B and M output buffers, then runs one update on this thread. The PLC thus
            // gets all-off bit outputs, and the word outputs just read back, before the timer
            // starts.
            this.AllBitClear(PLCBase.ePLCDevice.M, true);
            this.ManualDataUpdate();
            // From here on, DataUpdator runs on every timer timeout.
            _dataUpdateTimer.Start();

            // Motors are activated only after the first update has filled the buffers.
            foreach (var plc in _plcMotorList)
            {
                ((Device)plc).Activate();
            }

            // Failures in the read-backs or the manual update are not reported through this
            // result. They show only as IsConnected being false.
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// PLC 전용
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // In real mode the result of PLCNet.OpenToPLC is returned as it is.
            if (IsSimul == false) // *** connect to PLC
            {
                Log.I("Try to connect to the Real PLC", nameof(Open));
                return PLCNet.OpenToPLC();
            }
            // simulation
            Log.I("Try to connect to the Sim. PLC", nameof(Open));
            return true;
        }
        /// <summary>
        /// Deactivates the motors, stops the timer and waits for it. On a real PLC it then clears
        /// and pushes the bit outputs and closes the link. It ends by logging the session's
        /// reconnect and failure counters. It returns -1000 if the timer is still running after 1
        /// s, and -4000000 if the close fails.
        /// </summary>
        protected override int DoDeactivate()
        {
            // Motors are deactivated first, so they issue no further writes while the update
            // stops.
            foreach (var plc in _plcMotorList)
                ((Device)plc).Deactivate();

            if (IsSimul == false) //RealPLC
            {
                // stop the timer of _dataUpdateTimer
                _dataUpdateTimer.Stop();

                // wait until updater terminates
                int elapsedMS;
                // If the timer is still running when the wait ends, the method returns here.
                // IsConnected and the PLC link are left as they were.
                if (WaitUntilUpdateTerminate(1000, out elapsedMS) == false)
                {
                    Log.E("Data update is not teminated yet", nameof(DoDeactivate));
                    return -1000;
                }
                else
                {
                    Log.I($"Data update is terminated: {elapsedMS} [ms] elapsed", nameof(DoDeactivate));
                }

                // 추가적으로 PLCConnect 후 바로 처리되었을때 차후 Read PLC로 입력될수있기때문에 End Work 시점에서도 Clear Bit Action 코드를 넣어준다.
                this.AllBitClear(PLCBase.ePLCDevice.B, true);
                // As at activation, zeroes the B and M outputs and pushes them once more. The PLC
                // is thus left with all bit outputs off before the link closes.
                this.AllBitClear(PLCBase.ePLCDevice.M, true);
                this.ManualDataUpdate();

                // A failed close returns before IsConnected is cleared and before the work history
                // is logged.
                if (PLCNet.CloseToPLC() == false)
                {
                    return -4000000;
                }
            }
            else//SimulPLC
            {
                // stop the timer of _dataUpdateTimer
                _dataUpdateTimer.Stop();

                // wait until updater terminates
                int elapsedMS;
                // Simulation has no link to close, so only the timer is stopped and awaited.
                if (WaitUntilUpdateTerminate(1000, out elapsedMS) == false)
                {
                    Log.E("Data update is not teminated yet", nameof(DoDeactivate));
                    return -1000;
                }
                else
                {
                    Log.I($"Data update is terminated: {elapsedMS} [ms] elapsed", nameof(DoDeactivate));
                }
            }
            IsConnected = false;

            // work history report
            Log.I($"PLC Work History", nameof(DoDeactivate));
            // Counts since the last activation, because DoActivate recreates PLCUpdatorInfo.
            Log.I($"No. Reconnection: {PLCUpdatorInfo.NumberOfReconnection}", nameof(DoDeactivate));
            Log.I($"Update Fails: RB: {PLCUpdatorInfo.NumberOfRBFail}, WB: {PLCUpdatorInfo.NumberOfWBFail}, RW: {PLCUpdatorInfo.NumberOfRWFail}, WW: {PLCUpdatorInfo.NumberOfWWFail}", nameof(DoDeactivate));
            return 0;
        }


        /// <summary>
        /// Turn off for all bits when disconnected, and turn on when reconnected
        /// </summary>
        public virtual int ReconnectNetwork()
        {
            // Simulation returns ErrNone at once. On a real PLC the method marks the link down,
            // clears the B input image, closes and reopens. It then zeroes the B outputs, restores
            // IsConnected, pushes one update and sleeps one update period before clearing
            // IsCommError. If the reopen fails it returns -4000000 and leaves IsConnected false
            // and IsCommError true.
            if (IsSimul == false)
            {
                // *** disconnect from PLC
                IsConnected = false;
                // Stays set until the reopen and one update period have passed, so other parts see
                // a communication error throughout.
                base.IsCommError = true;
                // Clears only the B input image, so readers see those inputs as off while the link
                // is down. M inputs keep their last values.
                AllBitClear(PLCBase.ePLCDevice.B, false);
                PLCNet.CloseToPLC();


                if (PLCNet.OpenToPLC() == false)
                {
                    Log.E("ReconnectNetwork: Open was failed", nameof(ReconnectNetwork));
                    return -4000000;
                }

                // Counted only on a successful reopen, and reported by DoDeactivate.
                PLCUpdatorInfo.NumberOfReconnection += 1;
                // Outputs are zeroed before IsConnected is restored, so the first update after
                // reconnecting sends all B outputs off.
                AllBitClear(PLCBase.ePLCDevice.B, true);
                // The update steps send and read nothing while disconnected.
                IsConnected = true;
                // Session 의 이전 상태 Data Re-Inforce
                ManualDataUpdate();

                // wait for one update at least
                Thread.Sleep(CurConfigUpdateRateMS);

                Log.I("PLC Open success", nameof(ReconnectNetwork));
                // connection completed.
                base.IsCommError = false;
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Default reports no automatic mode. Subclasses may override it.
        /// </summary>
        public virtual bool CheckProcessAutoMode()
        {
            return false;
        }
        #endregion


        #region OverrideFunction PLC_Common

        /// <summary>
        /// Only "ko-KR" and "en-US" change the shared Language. Any other string, null included,
        /// leaves Language unchanged, and lang itself is never modified.
        /// </summary>
        public void UpdatePLCLanguage(ref string lang)
        {
            switch (lang)
            {
                case "ko-KR":  //한국어
                    PLCBase.Language = PLCBase.eLangType.Korean;
                    break;

                case "en-US":  // 영어
                    PLCBase.Language = PLCBase.eLangType.English;
                    break;
            }
        }

        /// <summary>
        /// Besides returning the mapped value, this also updates the shared Language through
        /// UpdatePLCLanguage. Unmatched strings return Unknown and do not change Language.
        /// </summary>
        public eLangType GetLangTypeFrom(string lang)
        {
            UpdatePLCLanguage(ref lang);

            switch (lang)
            {
                case "ko-KR":  //한국어
                    return eLangType.Korean;
                case "en-US":  // 영어
                    return eLangType.English;
                default:
                    return eLangType.Unknown;
            }
        }

        #region For manual control for PLC Timer
        /// <summary>
        /// Polls until NumberOfUpdateCycle leaves zero. DoActivate runs one manual update before
        /// starting the timer, so after activation this normally returns true at once. In both
        /// outcomes elapsedMS is the measured time.
        /// </summary>
        public bool WaitUntilFirstRead(int timeOutMS, out int elapsedMS)
        {
            // The poll period is a tenth of the update rate, at least 10 ms. A 200 ms rate polls
            // every 20 ms, while a 50 ms rate would give 5 and is raised to 10.
            int loopPeriodMS = CurConfigUpdateRateMS / 10; if (loopPeriodMS < 10) loopPeriodMS = 10;
            var oStopWatch = new Stopwatch();
            oStopWatch.Start();
            do
            {
                if (PLCUpdatorInfo.NumberOfUpdateCycle == 0)
                {
                    Thread.Sleep(loopPeriodMS);
                }
                else
                {
                    elapsedMS = (int)oStopWatch.ElapsedMilliseconds;
                    oStopWatch.Stop();
                    return true;
                }
            } while (oStopWatch.ElapsedMilliseconds < timeOutMS);
            elapsedMS = (int)oStopWatch.ElapsedMilliseconds;
            oStopWatch.Stop();
            return false;
        }


        /// <summary>
        /// Waits for the timer to stop, using timeOutMS/10 polls of 10 ms each, so 1000 ms gives
        /// 100 polls. On success elapsedMS is the poll count times 10, an estimate rather than a
        /// measured time. On timeout it stays equal to timeOutMS.
        /// </summary>
        public bool WaitUntilUpdateTerminate(int timeOutMS, out int elapsedMS)
        {
            elapsedMS = timeOutMS;
            int loopPeriodMS = 10;
            int verifyCount = timeOutMS / loopPeriodMS;
            int i;
            for (i = 0; i < verifyCount; i++)
            {
                if (_dataUpdateTimer.IsRunning)
                    Thread.Sleep(loopPeriodMS);
                else
                {
                    elapsedMS = i * loopPeriodMS;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scheme as WaitUntilUpdateTerminate, but it polls IsActivated every 50 ms, so 1000
        /// ms allows 20 polls.
        /// </summary>
        public bool WaitUntilDeactivated(int timeOutMS, out int elapsedMS)
        {
            elapsedMS = timeOutMS;
            int loopPeriodMS = 50;
            int verifyCount = timeOutMS / 50;
            int i;
            for (i = 0; i < verifyCount; i++)
            {
                if (IsActivated)
                    Thread.Sleep(loopPeriodMS);
                else
                {
                    elapsedMS = i * loopPeriodMS;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits for NumberOfUpdateCycle to rise above its value at entry, sleeping one update
        /// period per poll. CurConfigUpdateRateMS must be above zero because it is the divisor. At
        /// a 100 ms rate, 1000 ms gives 10 polls, and on success elapsedMS is the poll count times
        /// 100.
        /// </summary>
        public bool WaitAtLeastOneCycle(int timeOutMS, out int elapsedMS)
        {
            elapsedMS = timeOutMS;
            int verifyCount = timeOutMS / CurConfigUpdateRateMS;
            // oldMillis holds the cycle count at entry.
            ulong oldMillis = PLCUpdatorInfo.NumberOfUpdateCycle;
            int i;
            for (i = 0; i < verifyCount; i++)
            {
                if (oldMillis >= PLCUpdatorInfo.NumberOfUpdateCycle)
                {
                    Thread.Sleep(CurConfigUpdateRateMS);
                    continue;
                }
                else
                {
                    elapsedMS = i * CurConfigUpdateRateMS;
                    return true;
                }
            }
            return false;
        }
        #endregion
        #endregion

        #region MemMAP Config 불러오기

        // CSV 파일 Data Format: 첫 줄은 제목행, 이후 각 줄은 디바이스주소,별칭명(영문),별칭명(한글)
        // 예) B0010,별칭명(영문),별칭명(한글)

        public static class DisplayFormat
        {

            /// <summary>
            /// 16비트 포맷.
            /// </summary>
            public const string Bit16 = "16Bit";

            /// <summary>
            /// 32비트 홀수|짝수 포맷.
            /// </summary>
            public const string Bit32Odd = "32BitOdd";

            /// <summary>
            /// Format names kept as string constants for callers to compare against.
            /// </summary>
            public const string Bit32Even = "32BitEven";

            /// <summary>
            /// ASCII 포맷.
            /// </summary>
            public const string ASCII = "ASCII";

        }

        /// <summary>
        /// Computed on each read from the DATA_PATH application setting. It is not cached, so
        /// changing mmapFileType changes the extension returned. If the setting is absent,
        /// Path.Combine receives null and throws ArgumentNullException.
        /// </summary>
        public string BitInputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _bitInputPath + ".csv");
                else
                    return Path.Combine(file, _bitInputPath + ".xlsx");

            }
        }

        public string BitOutputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _bitOutputPath + ".csv");
                else
                    return Path.Combine(file, _bitOutputPath + ".xlsx");
            }
        }

        public string MBitInputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _mBitInputPath + ".csv");
                else
                    return Path.Combine(file, _mBitInputPath + ".xlsx");

            }
        }



        public string MBitOutputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _mBitOutputPath + ".csv");
                else
                    return Path.Combine(file, _mBitOutputPath + ".xlsx");
            }
        }

        public string WordInputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _wordInputPath + ".csv");
                else
                    return Path.Combine(file, _wordInputPath + ".xlsx");

            }
        }

        public string WordOutputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _wordOutputPath + ".csv");
                else
                    return Path.Combine(file, _wordOutputPath + ".xlsx");
            }
        }


        /// <summary>
        /// D maps, like M maps, hold decimal addresses, while B and W maps hold hexadecimal ones.
        /// The path scheme is the same for all eight.
        /// </summary>
        public string DWordInputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _dWordInputPath + ".csv");
                else
                    return Path.Combine(file, _dWordInputPath + ".xlsx");

            }
        }

        public string DWordOutputPath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DATA_PATH"];
                if (mmapFileType == PLCMMapFileType.CSV)
                    return Path.Combine(file, _dWordOutputPath + ".csv");
                else
                    return Path.Combine(file, _dWordOutputPath + ".xlsx");
            }
        }


        /// <summary>
        /// PLC List 크기를 조정해 주는 함수.
        /// </summary>
        /// <param name="index">AddressList 종류</param>
        /// <param name="memLines">AddressList</param>
        /// <param name="startAddress">시작 주소</param>
        /// <param name="endAddress">끝 주소</param>
        private void AllocateMemBuffer(int index, ref string[] memLines, out int startAddress, out int endAddress, out ePLCErrCode retCode)
        {
            retCode = ePLCErrCode.OK;
            startAddress = endAddress = 0;

            if (memLines.Length == 1) return;

            // (1) get starting line
            string head = memLines[1];

            // The first data line must be non-empty and have at least three comma-separated
            // fields, otherwise the map is rejected with MemMapPaser_InValid_StartAddress.
            if (string.IsNullOrEmpty(head))
            {
                Log.E($"[{DeviceId}] Invalid start address: index: {index}", nameof(AllocateMemBuffer));
                retCode = ePLCErrCode.MemMapPaser_InValid_StartAddress;
                return;
            }

            string[] tokenHead = head.Split(',');

            if (tokenHead.Length < 3)
            {
                Log.E($"[{DeviceId}] Invalid start address line: index: {index}", nameof(AllocateMemBuffer));
                retCode = ePLCErrCode.MemMapPaser_InValid_StartAddress;
                return;
            }

            // The first character is the device letter and is dropped. B and W addresses are
            // parsed as hex, so "B0010" gives 16, while M and D are decimal, so "M0010" gives 10.
            if (index == 0 || index == 1 || index == 4 || index == 5)
            {
                // B, W 디바이스의 Config File 주소는 Hex값.
                startAddress = Int32.Parse(tokenHead[0].ToUpper().Trim().Substring(1), System.Globalization.NumberStyles.HexNumber);
            }
            else if (index == 2 || index == 3 || index == 6 || index == 7)
            {
                startAddress = Int32.Parse(tokenHead[0].ToUpper().Trim().Substring(1), System.Globalization.NumberStyles.Number);
            }

            // (2) get ending line
            string tail;
            int StackSize;

            // 마지막 line이 비어있을때 예외처리
            int tailIdx = memLines.Length;
            // Walks back over at most the last five lines, taking the first non-empty one as the
            // end. If all five are empty, endAddress stays 0 and the size check below normally
            // rejects the map.
            while (tailIdx > memLines.Length - 5)  // Excel Data인 경우 5줄의 Empty Line Data 가 들어오는 경우가 있다.
            {
                tail = memLines[tailIdx - 1];
                if (string.IsNullOrEmpty(tail))
                {
                    tailIdx--;
                    continue;
                }


                string[] tokenTail = tail.Split(',');

                if (tokenTail.Length < 3)
                {
                    Log.E($"[{DeviceId}] Invalid end address line: index: {index}", nameof(AllocateMemBuffer));
                    retCode = ePLCErrCode.MemMapPaser_InValid_EndAddress;
                    return;
                }

                if (index == 0 || index == 1 || index == 4 || index == 5)
                {
                    // B, W 디바이스의 Config File 주소는 Hex값.
                    endAddress = Int32.Parse(tokenTail[0].ToUpper().Trim().Substring(1), System.Globalization.NumberStyles.HexNumber);
                }
                else if (index == 2 || index == 3 || index == 6 || index == 7)
                {
                    endAddress = Int32.Parse(tokenTail[0].ToUpper().Trim().Substring(1), System.Globalization.NumberStyles.Number);
                }

                break;
            }

            // The range covers every address between start and end, whether or not each address
            // has its own line in the map.
            StackSize = endAddress - startAddress + 1;

            // Reached when the end address lies below the start, or when the map ends in five or
            // more blank lines.
            if (StackSize <= 0)
            {
                Log.E($"[{DeviceId}] Invalid memory size (Start/End addresses are wrong): index: {index}", nameof(AllocateMemBuffer));
                retCode = ePLCErrCode.MemMapPaser_InValid_MemorySize;
                return;
            }

            switch (index)
            {
                case 0:
                    for (int i = 0; i < StackSize; i++)
                    {
                        BitInputs.Add((startAddress + i, new AddrCommentList(string.Empty, string.Empty)));
                    }
                    break;
                case 1:
                    for (int i = 0; i < StackSize; i++)
                    {
                        BitOutputs.Add((startAddress + i, new AddrCommentList(string.Empty, string.Empty)));
                    }
                    break;
                case 2:
                    for (int i = 0; i < StackSize; i++)
                    {
                        MBitInputs.Add((startAddress + i, new AddrCommentList(string.Empty, string.Empty)));
                    }
                    break;
                case 3:
                    for (int i = 0; i < StackSize; i++)
                    {
                        MBitOutputs.Add((startAddress + i, new AddrCommentList(string.Empty, string.Empty)));
                    }
                    break;
                case 4:
                    for (int i = 0; i < StackSize; i++)
                    {
                        WordInputs.Add((startAddress + i, new AddrCommentList(string.Empty, string.Empty)));
                    }
                    break;
                case 5:
                    for (int i = 0; i < StackSize; i++)
                    {
                        WordOutputs.Add((startAddress + i, new AddrCommentList(string.Empty, string.Empty)));
                    }
                    break;
                // D maps get no reservation. The parser appends their lines directly, so D lists
                // keep file order and any gaps.
                case 6:
                    break;
                case 7:
                    break;
            }
        }



        /// <summary>
        /// Loads the eight CSV maps in a fixed order: B in, B out, M in, M out, W in, W out, D in,
        /// D out. Paths come from the *Path properties. A missing map is logged and sets retCode,
        /// but loading continues, so the method can return true with retCode not OK and callers
        /// must check both. Any exception stops loading and sets the load-fail code of the map in
        /// progress.
        /// </summary>
        protected bool ParsePLCBitWordAddressFromCSV(string bitInputPath, string bitOutputPath, string wordInputPath, string wordOutputPath,
                                                                                                out ePLCErrCode retCode)
        {
            retCode = ePLCErrCode.OK;
            // Kept outside the loop so the catch block knows which map was being processed when it
            // failed.
            int index = 0;
            try
            {
                string[] path = new string[8];

                path[0] = BitInputPath;
                path[1] = BitOutputPath;
                path[2] = MBitInputPath;
                path[3] = MBitOutputPath;
                path[4] = WordInputPath;
                path[5] = WordOutputPath;
                path[6] = DWordInputPath;
                path[7] = DWordOutputPath;


                for (int i = 0; i < path.Length; i++)
                {
                    index = i;
                    if (File.Exists(path[i]) == true)
                    {
                        //파일 오픈
                        string[] memLines = File.ReadAllLines(path[i], Encoding.UTF8);

                        int startAddress;
                        int endAddress;
                        ePLCErrCode _retCode;

                        // For B, M and W maps this first fills the list with placeholders. Each
                        // data line below then only sets the comments at position address -
                        // startAddress.
                        AllocateMemBuffer(i, ref memLines, out startAddress, out endAddress, out _retCode);
                        if (_retCode != ePLCErrCode.OK)
                        {
                            retCode = _retCode;
                            return false;
                        }

                        //데이타 파일에서 데이타를 읽어서 객체에 넣는다
                        int lineIdx = 0;
                        foreach (string line in memLines)
                        {
                            if (lineIdx == 0)
                            {
                                lineIdx++;
                                continue;   // 제목행은 skip
                            }
                            // Blank lines and lines with fewer than three fields are skipped
                            // silently. In AllocateMemBuffer, by contrast, a short first or last
                            // line rejects the whole map.
                            if (string.IsNullOrEmpty(line)) continue;

                            string[] value = line.Split(',');

                            if (value.Length < 3) continue;

                            // Fields are address, English comment and Korean comment. A comma
                            // inside a comment splits it into extra fields and shifts the
                            // comments.
                            string devStr = value[0].ToUpper().Trim();
                            string commentEn = value[1].Trim();
                            string commentKr = value[2].Trim();

                            if (string.IsNullOrEmpty(devStr)) continue;
                            //BitInput 용 List에 저장
                            switch (i)
                            {
                                case 0:
                                    // With startAddress 0x10, the line "B0012" parses to 0x12 and
                                    // sets entry 2. An address outside the reserved range throws,
                                    // which ends the whole load through the catch block.
                                    int HexAddr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.HexNumber);
                                    int index1 = HexAddr - startAddress;
                                    this.BitInputs[index1].Item2.Comment_EN = commentEn;
                                    this.BitInputs[index1].Item2.Comment_KR = commentKr;
                                    break;
                                //BitOutput 용 List
                                case 1:
                                    HexAddr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.HexNumber);
                                    int index2 = HexAddr - startAddress;
                                    this.BitOutputs[index2].Item2.Comment_EN = commentEn;
                                    this.BitOutputs[index2].Item2.Comment_KR = commentKr;
                                    break;
                                //MBitInput 용 List
                                case 2:
                                    // M addresses are decimal, so with startAddress 10 the line
                                    // "M0012" sets entry 2.
                                    HexAddr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.Number);
                                    int index3 = HexAddr - startAddress;
                                    this.MBitInputs[index3].Item2.Comment_EN = commentEn;
                                    this.MBitInputs[index3].Item2.Comment_KR = commentKr;
                                    break;
                                //MBitOutput 용 List
                                case 3:
                                    HexAddr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.Number);
                                    int index4 = HexAddr - startAddress;
                                    this.MBitOutputs[index4].Item2.Comment_EN = commentEn;
                                    this.MBitOutputs[index4].Item2.Comment_KR = commentKr;
                                    break;
                                //Word Input 용 List
                                case 4:
                                    HexAddr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.HexNumber);
                                    int index5 = HexAddr - startAddress;
                                    this.WordInputs[index5].Item2.Comment_EN = commentEn;
                                    this.WordInputs[index5].Item2.Comment_KR = commentKr;
                                    break;
                                //Word Output 용 List
                                case 5:
                                    HexAddr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.HexNumber);
                                    int index6 = HexAddr - startAddress;
                                    this.WordOutputs[index6].Item2.Comment_EN = commentEn;
                                    this.WordOutputs[index6].Item2.Comment_KR = commentKr;
                                    break;
                                // Each D line becomes a new entry, so the D list is exactly the
                                // map's data lines in order. A duplicate address yields two
                                // entries.
                                case 6:
                                    int Addr = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.Number);
                                    this.DWordInputs.Add((Addr, new AddrCommentList(commentEn, commentKr)));
                                    break;
                                case 7:
                                    int Addr1 = Int32.Parse(devStr.Substring(1), System.Globalization.NumberStyles.Number);
                                    this.DWordOutputs.Add((Addr1, new AddrCommentList(commentEn, commentKr)));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        Log.W($"[{DeviceId}] Not exist PLC address file ({path[i]})", nameof(ParsePLCBitWordAddressFromCSV));

                        // B and M maps of the same direction share one failure code, and so do W
                        // and D maps.
                        if (i == 0 || i == 2) retCode = ePLCErrCode.MemMapPaser_BitInput_LoadFail;
                        else if (i == 1 || i == 3) retCode = ePLCErrCode.MemMapPaser_BitOutput_LoadFail;
                        else if (i == 4 || i == 6) retCode = ePLCErrCode.MemMapPaser_WordInput_LoadFail;
                        else if (i == 5 || i == 7) retCode = ePLCErrCode.MemMapPaser_WordOutput_LoadFail;
                        Log.W("Some PLC CSV files cannot be read.", nameof(ParsePLCBitWordAddressFromCSV));
                    }
                }
                Log.I($"[{DeviceId}] PLC address read OK", nameof(ParsePLCBitWordAddressFromCSV));
                return true;
            }
            catch (Exception e)
            {

                Log.E($"[{DeviceId}] PLC address read error: {e.Message}", nameof(ParsePLCBitWordAddressFromCSV));

                if (index == 0 || index == 2) retCode = ePLCErrCode.MemMapPaser_BitInput_LoadFail;
                else if (index == 1 || index == 3) retCode = ePLCErrCode.MemMapPaser_BitOutput_LoadFail;
                else if (index == 4 || index == 6) retCode = ePLCErrCode.MemMapPaser_WordInput_LoadFail;
                else if (index == 5 || index == 7) retCode = ePLCErrCode.MemMapPaser_WordOutput_LoadFail;
                return false;

            }
        }

        /// <summary>
        /// Reads the same eight maps from spreadsheet files through OLE DB, with one list entry per
        /// sheet row. Unlike the CSV loader, a missing map returns false at once. Entries are
        /// appended rather than placed by address, so row order sets buffer order. Any exception
        /// returns false with the code of the map in progress.
        /// </summary>
        protected bool ParsePLCBitWordAddressFromExcel(string bitInputPath, string bitOutputPath, string wordInputPath, string wordOutputPath,
                                                                                                out ePLCErrCode retCode)
        {
            retCode = ePLCErrCode.OK;
            string[] path = new string[8];
            string[] conStrings = new string[8];
            // One connection object serves every map: each pass sets a new connection string,
            // opens, reads and closes. The finally block closes and disposes it on every exit
            // path.
            OleDbConnection cn = new OleDbConnection();
            System.Data.DataTable dtPro = new System.Data.DataTable();
            System.Data.DataTable dt = new System.Data.DataTable();
            int index = 0;
            try
            {
                path[0] = BitInputPath;
                path[1] = BitOutputPath;
                path[2] = MBitInputPath;
                path[3] = MBitOutputPath;
                path[4] = WordInputPath;
                path[5] = WordOutputPath;
                path[6] = DWordInputPath;
                path[7] = DWordOutputPath;


                for (int i = 0; i < path.Length; i++)
                {
                    index = i;
                    if (File.Exists(path[i]) == true)
                    {
                        //파일 오픈

                        //connection string을 지정
                        string[] imsi = path[i].Split('.');
                        // The provider follows the extension. .xlsx uses the 12.0 provider with
                        // HDR=YES, so the first row supplies column captions, and any other
                        // extension uses the older 4.0 provider.
                        if (imsi[imsi.Length - 1] == "xlsx")
                        {
                            conStrings[i] = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0;HDR=YES;\"", path[i]);
                        }
                        else
                        {
                            conStrings[i] = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=Excel 8.0;", path[i]);
                        }
                        cn.ConnectionString = conStrings[i];
                        cn.Open();
                        // Lists the workbook's sheets. Each name comes back with a trailing '$',
                        // which is trimmed here and added again in the query.
                        dtPro = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);


                        int cnt = 0;
                        int idxAddr = 0;
                        int idxCommentE = 0;
                        int idxCommentK = 0;
                        int idxData = 0;

                        foreach (DataRow dr in dtPro.Rows)
                        {
                            string tableName = dr["TABLE_NAME"].ToString().Trim(new char[] { '$' });
                            // Every sheet except one named UNION is filled into the same table, so
                            // a workbook with several sheets contributes all their rows.
                            if (tableName != ("UNION"))
                            {
                                // Closing brackets in a sheet name are doubled so the name stays
                                // inside the bracketed identifier.
                                OleDbDataAdapter oda = new OleDbDataAdapter($"SELECT * FROM [{tableName.Replace("]", "]]")}$]", cn);
                                oda.Fill(dt);

                                // first table info process
                                if (cnt == 0)
                                {
                                    for (int j = 0; j < dt.Columns.Count; j++)
                                    {
                                        // Columns are found by exact caption. A caption that is
                                        // absent leaves its index at 0, so that field is read from
                                        // the first column.
                                        if (dt.Columns[j].Caption == "Device No") idxAddr = j;
                                        if (dt.Columns[j].Caption == "Comment ENG") idxCommentE = j;
                                        if (dt.Columns[j].Caption == "Comment KOR") idxCommentK = j;
                                        if (dt.Columns[j].Caption == "Data") idxData = j;
                                    }
                                }
                            }
                        }


                        //데이타 파일에서 데이타를 읽어서 객체에 넣는다
                        cnt = 0;
                        // Each row's address drops its first character and is parsed as hex for B
                        // and W, decimal for M and D. An empty or non-numeric address cell throws
                        // and fails the load with this map's code.
                        foreach (DataRow dr in dt.Rows)
                        {
                            //list를 읽어서 정보를 넣는다
                            switch (i)
                            {
                                case 0:
                                    this.BitInputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.HexNumber),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 1:
                                    this.BitOutputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.HexNumber),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 2:
                                    this.MBitInputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.Number),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 3:
                                    this.MBitOutputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.Number),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 4:
                                    this.WordInputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.HexNumber),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 5:
                                    this.WordOutputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.HexNumber),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 6:
                                    this.DWordInputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.Number),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                                case 7:
                                    this.DWordOutputs.Add(
                                        (Int32.Parse(dr.ItemArray[idxAddr].ToString().Substring(1), System.Globalization.NumberStyles.Number),
                                        new AddrCommentList(dr.ItemArray[idxCommentE].ToString(), dr.ItemArray[idxCommentK].ToString())));
                                    break;
                            }
                            cnt++;
                        }
                        // Rows are removed so the next map starts with an empty table. The
                        // connection is closed before its connection string is replaced.
                        dt.Clear();
                        if (cn.State == ConnectionState.Open) cn.Close();
                    }
                    else
                    {
                        Log.W($"[{DeviceId}] Not exist PLC address file ({path[i]})", nameof(ParsePLCBitWordAddressFromExcel));

                        if (i == 0 || i == 2) retCode = ePLCErrCode.MemMapPaser_BitInput_LoadFail;
                        else if (i == 1 || i == 3) retCode = ePLCErrCode.MemMapPaser_BitOutput_LoadFail;
                        else if (i == 4 || i == 6) retCode = ePLCErrCode.MemMapPaser_WordInput_LoadFail;
                        else if (i == 5 || i == 7) retCode = ePLCErrCode.MemMapPaser_WordOutput_LoadFail;
                        return false;
                    }
                }
                Log.I($"[{DeviceId}] PLC address read OK", nameof(ParsePLCBitWordAddressFromExcel));
                return true;
            }
            catch (Exception e)
            {
                Log.E($"[{DeviceId}] PLC address read error: {e.Message}", nameof(ParsePLCBitWordAddressFromExcel));

                if (index == 0 || index == 2) retCode = ePLCErrCode.MemMapPaser_BitInput_LoadFail;
                else if (index == 1 || index == 3) retCode = ePLCErrCode.MemMapPaser_BitOutput_LoadFail;
                else if (index == 4 || index == 6) retCode = ePLCErrCode.MemMapPaser_WordInput_LoadFail;
                else if (index == 5 || index == 7) retCode = ePLCErrCode.MemMapPaser_WordOutput_LoadFail;

                return false;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills alarmList and settingList from the ALARM and SETTING sheets of one workbook,
        /// resizing each array to its sheet's row count. A workbook with neither sheet still
        /// returns true and leaves both arrays unchanged. A missing file, or any exception, returns
        /// false with MemMapPaser_SettingAlarm_LoadFail.
        /// </summary>
        protected bool ParsePLCAlarmSettingAddress(string alarmSettingPath, ref stAlarmList[] alarmList, ref stSettingsList[] settingList, out ePLCErrCode retCode)
        {
            retCode = ePLCErrCode.OK;
            OleDbConnection cn = new OleDbConnection();
            System.Data.DataTable dtPro = new System.Data.DataTable();
            System.Data.DataTable dt = new System.Data.DataTable();

            string ConnectString = "";
            string fPath = alarmSettingPath;
            try
            {
                if (File.Exists(fPath) == true)
                {
                    //파일 오픈
                    //connection string을 지정
                    string[] imsi = fPath.Split('.');
                    if (imsi[imsi.Length - 1] == "xlsx")
                    {
                        ConnectString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0;HDR=YES;\"", fPath);
                    }
                    else
                    {
                        ConnectString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=Excel 8.0;", fPath);
                    }
                    cn.ConnectionString = ConnectString;
                    cn.Open();
                    dtPro = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);


                    foreach (DataRow drTable in dtPro.Rows)
                    {
                        string tableName = drTable["TABLE_NAME"].ToString().Trim(new char[] { '$' });
                        if (tableName == "ALARM")
                        {
                            // The sheet name is the fixed text "ALARM", so the query needs no
                            // escaping here.
                            OleDbDataAdapter oda = new OleDbDataAdapter($"SELECT * FROM [{tableName}$]", cn);
                            oda.Fill(dt);

                            // One element per sheet row, blank rows included, so each alarm's
                            // index matches its row position in the sheet.
                            Array.Resize(ref alarmList, dt.Rows.Count);

                            int idxAddr = 0, idxMsgKr = 0, idxMsgEn = 0, idxMsgCn = 0, idxTimeStamp = 0;
                            int idxSolKr = 0, idxSolEn = 0, idxSolCn = 0, idxCauKr = 0, idxCauEn = 0, idxCauCn = 0;
                            int idxPopUp = 0;
                            int idxImage = 0;
                            for (int i = 0; i < dt.Columns.Count; i++)
                            {

                                // Captions must match exactly, including the Korean header texts
                                // and their spacing. A missing caption leaves its index at 0.
                                if (dt.Columns[i].Caption == "Address") idxAddr = i;
                                if (dt.Columns[i].Caption == "DESCRIPTION 한글") idxMsgKr = i;
                                if (dt.Columns[i].Caption == "DESCRIPTION 영문") idxMsgEn = i;
                                if (dt.Columns[i].Caption == "DESCRIPTION 중문") idxMsgCn = i;
                                if (dt.Columns[i].Caption == "POPUP") idxPopUp = i;
                                if (dt.Columns[i].Caption == "발생원인 한글") idxCauKr = i;
                                if (dt.Columns[i].Caption == "발생원인 영문") idxCauEn = i;
                                if (dt.Columns[i].Caption == "발생원인 중문") idxCauCn = i;
                                if (dt.Columns[i].Caption == "조치방법 한글") idxSolKr = i;
                                if (dt.Columns[i].Caption == "조치방법 영문") idxSolEn = i;
                                if (dt.Columns[i].Caption == "조치방법 중문") idxSolCn = i;
                                if (dt.Columns[i].Caption == "IMAGE") idxImage = i;
                            }


                            int cnt = 0;
                            foreach (DataRow dr in dt.Rows)
                            {
                                // A row counts as filled when its first cell has text. Otherwise
                                // the slot gets empty strings and no popup, so later indexes still
                                // line up with the rows.
                                if (dr.ItemArray[0].ToString().Length > 0)
                                {
                                    //list를 읽어서 정보를 넣는다
                                    alarmList[cnt].AlarmOn = false;
                                    alarmList[cnt].DevAddress = dr.ItemArray[idxAddr].ToString();
                                    alarmList[cnt].Msg_KR = dr.ItemArray[idxMsgKr].ToString();
                                    alarmList[cnt].Msg_EN = dr.ItemArray[idxMsgEn].ToString();
                                    alarmList[cnt].Msg_CN = dr.ItemArray[idxMsgCn].ToString();
                                    alarmList[cnt].OnTime = new Stopwatch();
                                    alarmList[cnt].StartTime = "";
                                    // Only the cell text "1" turns the popup on. Any other text,
                                    // such as "Y" or "TRUE", leaves it off.
                                    alarmList[cnt].Popup = (dr.ItemArray[idxPopUp].ToString() == "1") ? true : false;
                                    alarmList[cnt].Solution_KR = dr.ItemArray[idxSolKr].ToString();
                                    alarmList[cnt].Solution_EN = dr.ItemArray[idxSolEn].ToString();
                                    alarmList[cnt].Solution_CN = dr.ItemArray[idxSolCn].ToString();
                                    alarmList[cnt].Cause_KR = dr.ItemArray[idxCauKr].ToString();
                                    alarmList[cnt].Cause_EN = dr.ItemArray[idxCauEn].ToString();
                                    alarmList[cnt].Cause_CN = dr.ItemArray[idxCauCn].ToString();
                                    alarmList[cnt].ImagePath = dr.ItemArray[idxImage].ToString();
                                    cnt++;
                                }
                                else
                                {
                                    //없으면(null) 공란으로 넣는다.
                                    alarmList[cnt].AlarmOn = false;
                                    alarmList[cnt].DevAddress = "";
                                    alarmList[cnt].Msg_KR = "";
                                    alarmList[cnt].Msg_EN = "";
                                    alarmList[cnt].Msg_CN = "";
                                    alarmList[cnt].OnTime = new Stopwatch();
                                    alarmList[cnt].StartTime = "";
                                    alarmList[cnt].Popup = false;
                                    alarmList[cnt].Solution_KR = "";
                                    alarmList[cnt].Solution_EN = "";
                                    alarmList[cnt].Solution_CN = "";
                                    alarmList[cnt].Cause_KR = "";
                                    alarmList[cnt].Cause_EN = "";
                                    alarmList[cnt].Cause_CN = "";
                                    alarmList[cnt].ImagePath = "";
                                    cnt++;
                                }

                            }
                            // Rows are cleared so that the SETTING sheet, if it comes later, is
                            // not mixed with alarm rows.
                            dt.Clear();
                        }

                        if (tableName == "SETTING")
                        {
                            OleDbDataAdapter oda = new OleDbDataAdapter($"SELECT * FROM [{tableName}$]", cn);
                            oda.Fill(dt);

                            // Same row-for-row sizing as the alarm list, counting only rows of the
                            // SETTING sheet.
                            Array.Resize(ref settingList, dt.Rows.Count);

                            int idxAddr = 0, idxMsgKr = 0, idxMsgEn = 0, idxMsgCn = 0, idxWord = 0;
                            int idxDecimal = 0, idxUnitKr = 0, idxDivide = 0;
                            for (int i = 0; i < dt.Columns.Count; i++)
                            {
                                if (dt.Columns[i].Caption == "Address") idxAddr = i;
                                if (dt.Columns[i].Caption == "DESCRIPTION 한글") idxMsgKr = i;
                                if (dt.Columns[i].Caption == "DESCRIPTION 영문") idxMsgEn = i;
                                if (dt.Columns[i].Caption == "DESCRIPTION 중문") idxMsgCn = i;
                                if (dt.Columns[i].Caption == "Word Size") idxWord = i;
                                // The caption must match this text exactly, including the
                                // parenthesised part.
                                if (dt.Columns[i].Caption == "Decimal Place(소수점)") idxDecimal = i;
                                if (dt.Columns[i].Caption == "기준 단위") idxUnitKr = i;
                                if (dt.Columns[i].Caption == "Divide") idxDivide = i;
                            }

                            int cnt = 0;
                            foreach (DataRow dr in dt.Rows)
                            {
                                if (dr.ItemArray[0].ToString().Length > 0)
                                {
                                    //list를 읽어서 정보를 넣는다.                                        
                                    settingList[cnt].DevAddress = dr.ItemArray[idxAddr].ToString();
                                    settingList[cnt].Msg_KR = dr.ItemArray[idxMsgKr].ToString();
                                    settingList[cnt].Msg_EN = dr.ItemArray[idxMsgEn].ToString();
                                    settingList[cnt].Msg_CN = dr.ItemArray[idxMsgCn].ToString();
                                    settingList[cnt].Unit = dr.ItemArray[idxUnitKr].ToString();

                                    // Cells that do not parse leave 0 through TryParse. A Divide
                                    // of 0 is then replaced by 1, so "2" stays 2 while an empty
                                    // cell becomes 1.
                                    Int32.TryParse(dr.ItemArray[idxWord].ToString(), out settingList[cnt].nWord);
                                    Int32.TryParse(dr.ItemArray[idxDecimal].ToString(), out settingList[cnt].nDecimals);
                                    Double.TryParse(dr.ItemArray[idxDivide].ToString(), out settingList[cnt].Divide);
                                    if (settingList[cnt].Divide == 0) settingList[cnt].Divide = 1;
                                    cnt++;
                                }
                                else
                                {
                                    //없으면(null) 공란으로 넣는다.
                                    settingList[cnt].DevAddress = "";
                                    settingList[cnt].Msg_KR = "";
                                    settingList[cnt].Msg_EN = "";
                                    settingList[cnt].Msg_CN = "";
                                    settingList[cnt].Unit = "";
                                    // Blank rows get one word, divisor 1 and no decimals, so code
                                    // that divides by Divide never sees zero from them.
                                    settingList[cnt].nWord = 1;
                                    settingList[cnt].Divide = 1;
                                    settingList[cnt].nDecimals = 0;
                                    cnt++;
                                }

                            }
                            dt.Clear();
                        }
                    }
                    return true;
                }
                else
                {
                    Log.E("Not exist: " + fPath, nameof(ParsePLCAlarmSettingAddress));
                    retCode = ePLCErrCode.MemMapPaser_SettingAlarm_LoadFail;
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.E("Perhaps Microsoft Access database engine 64bit problem: " + e.Message, nameof(ParsePLCAlarmSettingAddress));
                retCode = ePLCErrCode.MemMapPaser_SettingAlarm_LoadFail;
                return false;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }
            }
        }

        #region PLC MOTION THREAD
        public bool HasMotionAxes { get; set; }

        /// <summary>
        /// Starts the motion loop only when it is not already running. A second call while running
        /// does nothing.
        /// </summary>
        public void StartPLCMotionThread()
        {
            if (bThread_Run == false)
                Thread_Run();
        }

        public void StopPLCMotionThread()
        {
            Thread_Stop();
        }

        /// <summary>
        /// Creates the thread object only when none exists, waits 300 ms, then starts it if the
        /// flag is still clear. The flag is set before Start, so ThreadFunction does not leave its
        /// loop at once.
        /// </summary>
        private void Thread_Run()
        {
            if (Thread_aLive == null)
                Thread_aLive = new Thread(new ThreadStart(ThreadFunction));
            Thread.Sleep(300);
            if (bThread_Run == false)
            {
                bThread_Run = true;
                Thread_aLive.Start();
                Log.V("PLCMotion Thread: Start", nameof(Thread_Run));
            }
        }

        /// <summary>
        /// Clears the loop flag, waits two loop periods so the current pass can finish, then aborts
        /// the thread. The reference is always dropped: a finished Thread cannot be started again,
        /// so the next Thread_Run must create a new one.
        /// </summary>
        public void Thread_Stop()
        {
            if (bThread_Run)
            {
                bThread_Run = false;
                Thread.Sleep(loopPeriodMS * 2);
                Thread_aLive.Abort();
                Log.V("PLCMotion Thread: Stop", nameof(Thread_Stop));
            }
            Thread_aLive = null;
        }

        /// <summary>
        /// Calls UpdateMotion on every motor every loopPeriodMS while bThread_Run is set. An
        /// exception from one motor is logged, skips the rest of that pass, and leaves the loop
        /// running.
        /// </summary>
        private void ThreadFunction()
        {
            while (bThread_Run)
            {
                try
                {
                    if (bThreadStop == false)
                    {
                        foreach (var axisMotion in _plcMotorList)
                        {
                            axisMotion.UpdateMotion();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.E("Exceptoin: " + e.Message, nameof(ThreadFunction));
                }
                Thread.Sleep(loopPeriodMS);
            }
        }
        #endregion

        #region word size for comm.
        /// <summary>
        /// Transfer sizes in words, set by DoActivate. Bit areas are rounded up to whole words, and
        /// word areas count one word per entry. The update steps skip any area whose size is zero.
        /// </summary>
        public int BitInputWordSize { get; private set; } = 0;
        public int BitOutputWordSize { get; private set; } = 0;
        public int MBitInputWordSize { get; private set; } = 0;
        public int MBitOutputWordSize { get; private set; } = 0;
        public int WordInputWordSize { get; private set; } = 0;
        public int WordOutputWordSize { get; private set; } = 0;
        public int DWordInputWordSize { get; private set; } = 0;
        public int DWordOutputWordSize { get; private set; } = 0;
        /// <summary>
        /// Number of configured bits in each bit area, equal to the block's Count.
        /// </summary>
        public int BitInputSize { get; private set; } = 0;
        public int BitOutputSize { get; private set; } = 0;

        public int MBitInputSize { get; private set; } = 0;
        public int MBitOutputSize { get; private set; } = 0;
        #endregion
        #endregion


        #region Private Operation for Connection
        /// <summary>
        /// Buffer for one device area. For contiguous areas, Data[i] holds the value at address
        /// BaseAddress + i. Count is Data's length, and DevAddr is the start address as text for
        /// MXComponent transfers. Segments describes contiguous runs for word areas.
        /// </summary>
        internal class IOBlock<T>
        {
            internal int BaseAddress;
            internal int Count;
            internal T[] Data;
            internal string DevAddr;
            /// <summary>
            /// BaseAddress 100 gives "D100" or "M100" in decimal, and "B64" or "W64" in hex.
            /// </summary>
            internal void MakeDevAddr(char dev)  // dev = {'B','W','D','M'}
            {
                if (dev == 'D' || dev == 'M')
                    DevAddr = string.Format("{0}{1:D}", dev, BaseAddress);
                else
                    DevAddr = string.Format("{0}{1:X}", dev, BaseAddress);
            }
            /// <summary>
            /// Only InitWordBlock fills it, and only the D-area transfers walk it.
            /// </summary>
            internal List<IOBlockSegment> Segments = new List<IOBlockSegment>();
        }

        /// <summary>
        /// One contiguous run of a word area: its PLC start address, its start index in Data and
        /// its length in words.
        /// </summary>
        internal struct IOBlockSegment
        {
            public int PlcBaseAddress;
            public int DataOffset;
            public int Length;
        }


        public double DataUpdateRateUS { get; private set; }


        /// <summary>
        /// 물리적 BIT 신호를 Word Block 으로 논리화 시키는 메서드 이다
        /// </summary>
        /// <param name="config"></param>
        /// <param name="bitBlock"></param>
        private void InitBitBlock(IList<(int PlcAddr, AddrCommentList)> config, PLCBase.IOBlock<bool> bitBlock, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.B)
        {
            //연결중에 block의 수를 변경할 수는 없다
            if (config.Count > 0)
            {
                // The first entry's address becomes the base and the entry count the size. The
                // transfer reads or writes Count bits starting at BaseAddress, so the list is
                // taken to start at its lowest address with no gaps.
                int idxStart = config[0].PlcAddr;
                bitBlock.BaseAddress = idxStart;
                bitBlock.Count = config.Count;
            }
            else
            {
                // An empty list gives a zero-length buffer with BaseAddress still 0, and the
                // update steps skip the area.
                bitBlock.Count = 0;
            }

            //block 의 수만큼 data buffer를 건다
            bitBlock.Data = new bool[bitBlock.Count];

            //연결중에 default dev address를 변경할 수 없다.
            if (device == PLCBase.ePLCDevice.M)
                bitBlock.MakeDevAddr(DevM);
            else
                bitBlock.MakeDevAddr(DevB);
        }

        /// <summary>
        /// 물리적 WORD 신호를 Word Block 으로 논리화 시키는 메서드 이다
        /// </summary>
        /// <param name="config"></param>
        /// <param name="wordBlock"></param>
        private void InitWordBlock(IList<(int PlcAddr, AddrCommentList)> config, PLCBase.IOBlock<short> wordBlock, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.W)
        {
            // Rebuilds the segment list from the address list, starting a new segment wherever an
            // address is not the previous one plus 1. Addresses 100, 101, 102, 200, 201 give
            // segments (100, offset 0, length 3) and (200, offset 3, length 2), while Data holds
            // all five words in list order.
            wordBlock.Segments.Clear();
            if (config.Count > 0)
            {
                int idxStart = config[0].PlcAddr;
                wordBlock.BaseAddress = idxStart;
                wordBlock.Count = config.Count;
                wordBlock.Data = new short[wordBlock.Count];
                // split into blocks
                int segStart = config[0].PlcAddr;
                int segOffset = 0;
                int oldVerify = segStart;
                for (int j = 1; j < config.Count; j++)
                {
                    int verify = config[j].PlcAddr;
                    // Only an exact +1 step continues a segment. A repeated or descending address
                    // also starts a new one.
                    if (verify != (oldVerify + 1))
                    {
                        wordBlock.Segments.Add(new PLCBase.IOBlockSegment
                        {
                            PlcBaseAddress = segStart,
                            DataOffset = segOffset,
                            Length = j - segOffset
                        });
                        segStart = verify;
                        segOffset = j;
                    }
                    oldVerify = verify;
                }
                // The last run is closed after the loop, so a list with one address yields a
                // single segment of length 1.
                wordBlock.Segments.Add(new PLCBase.IOBlockSegment
                {
                    PlcBaseAddress = segStart,
                    DataOffset = segOffset,
                    Length = config.Count - segOffset
                });
            }
            else
            {
                wordBlock.Count = 0;
                // An empty list yields an empty buffer and no segments.
                wordBlock.Data = Array.Empty<short>();
            }

            //연결중에 default dev address를 변경할 수 없다
            if (device == PLCBase.ePLCDevice.D)
                wordBlock.MakeDevAddr(DevD);
            else
                wordBlock.MakeDevAddr(DevW);
        }
        /// <summary>
        /// True when every index from addrOffset to addrOffset + numOfData - 1 lies inside the
        /// block. With Count 10 and offset 8, two items pass (last index 9) but three fail. A count
        /// of zero or less always fails.
        /// </summary>
        private static bool InRange<T>(PLCBase.IOBlock<T> block, int addrOffset, int numOfData = 1)
        {
            if (numOfData <= 0)
                return false;
            return (0 <= addrOffset) && (addrOffset + numOfData - 1 < (block.Count));
        }

        /// <summary>
        /// PLC로 Write시 사용
        /// </summary>
        /// <param name="bitArray"></param>
        /// <param name="wordArray"></param>
        private void BitArrayToWordArray(bool[] bitArray, short[] wordArray)
        {
            // Packs bits into words, taking bit k of word j from bitArray[j*16 + k], so bits 1, 0,
            // 1 give word 5. It ORs into wordArray, so callers pass a freshly allocated, all-zero
            // buffer. Bits past the end of bitArray leave the high bits 0.
            int offset = 0;
            for (int j = 0; j < wordArray.Length; j++)
            {
                for (int k = 0; k < _wordSize && offset + k < bitArray.Length; k++)
                    wordArray[j] |= (short)((bitArray[offset + k] ? 1 : 0) << k);
                offset += _wordSize;
            }
        }

        /// <summary>
        /// Unpacks the same layout back into bits and stops at the end of bitArray, dropping the
        /// padding bits of the last word. Word 5 into three bits gives true, false, true.
        /// </summary>
        private void WordArrayToBitArray(short[] wordArray, bool[] bitArray)
        {
            int offset = 0;
            for (int j = 0; j < wordArray.Length; j++)
            {
                for (int k = 0; k < _wordSize && offset + k < bitArray.Length; k++)
                    bitArray[offset + k] = (wordArray[j] >> k & 1) == 1;
                offset += _wordSize;
            }
        }

        /// <summary>
        /// Turns raw words into display text. 16-bit formats the word as four hex digits and,
        /// unless IsHex, converts that text through Utils.Hex2short. 32-bit puts upperWord's digits
        /// before lowerWord's, so 0x0001 and 0x1170 give "00011170", then applies Utils.Hex2Int
        /// unless IsHex. Any exception is logged and yields an empty string.
        /// </summary>
        public string Conv_ReadData(eDataType eType, short lowerWord, short upperWord = 0, bool IsHex = false, bool bViewDot = false)
        {
            string result = "";
            try
            {
                switch (eType)
                {
                    case eDataType.Type_16Bit:
                        result = $"{lowerWord:X4}";
                        if (IsHex == false) result = AuroraDeviceCommon.Utils.Utils.Hex2short(result).ToString();
                        break;

                    case eDataType.Type_32Bit:
                        result = $"{upperWord:X4}" + $"{lowerWord:X4}";
                        if (IsHex == false) result = AuroraDeviceCommon.Utils.Utils.Hex2Int(result).ToString();
                        break;

                    case eDataType.Type_Ascii:
                        {
                            // For ASCII, chars[0] comes from the word's high byte and chars[1]
                            // from its low byte. The result puts the low byte's character first,
                            // matching the order in which WriteWordBlockForAscii packs two
                            // characters per word.
                            char[] chars = new char[2];
                            string[] strs = new string[2];
                            string hexStr = $"{lowerWord:X4}";
                            chars[0] = Convert.ToChar(AuroraDeviceCommon.Utils.Utils.Hex2Int(AuroraDeviceCommon.Utils.Utils.StrLeft(hexStr, 2)));
                            chars[1] = Convert.ToChar(AuroraDeviceCommon.Utils.Utils.Hex2Int(AuroraDeviceCommon.Utils.Utils.StrRight(hexStr, 2)));

                            // 출력할 수 없는 문자는 '.' 또는 공란으로 표시한다
                            string invalidStr = bViewDot ? "." : "";
                            for (int i = 0; i < 2; i++)
                            {
                                // Any character outside printable ASCII, space through '~',
                                // becomes "." when bViewDot is set and is omitted otherwise.
                                if (chars[i] > '~' || chars[i] < ' ') strs[i] = invalidStr;
                                else strs[i] = chars[i].ToString();
                            }
                            result = strs[1] + strs[0];
                        }
                        break;
                }
                return result;
            }
            catch (Exception e)
            {
                Log.E("Exception : " + e.Message, nameof(Conv_ReadData));
                return "";
            }
        }

        /// <summary>
        /// The private helpers only check the range and access the buffer. Activation and
        /// connection checks, logging and device selection live in the public overloads.
        /// </summary>
        private (int, bool) ReadBit(PLCBase.IOBlock<bool> ioblock, int addrOffset)
        {
            if (!InRange(ioblock, addrOffset, 1))
                return ((int)MMIError.ErrRange, false);
            return ((int)MMIError.ErrNone, ioblock.Data[addrOffset]);
        }

        private (int, short) ReadWord(PLCBase.IOBlock<short> ioblock, int addrOffset)
        {
            if (!InRange(ioblock, addrOffset, 1))
                return ((int)MMIError.ErrRange, 0);
            return ((int)MMIError.ErrNone, ioblock.Data[addrOffset]);
        }

        /// <summary>
        /// Returns a copy, so the caller's array does not change when the updater later overwrites
        /// the block.
        /// </summary>
        private (int retVal, short[] rData) ReadWordBlock(PLCBase.IOBlock<short> ioblock, int addrOffset, int wordSize)
        {
            if (!InRange(ioblock, addrOffset, wordSize))
                return ((int)MMIError.ErrRange, null);

            short[] data = new short[wordSize];
            Array.Copy(ioblock.Data, addrOffset, data, 0, wordSize);
            return ((int)MMIError.ErrNone, data);
        }

        /// <summary>
        /// The bit lock serialises this store with AllBitClear, the block writers and the output
        /// read-backs.
        /// </summary>
        private int WriteBit(PLCBase.IOBlock<bool> ioblock, int addrOffset, bool onOff)
        {
            if (!InRange(ioblock, addrOffset, 1))
                return (int)MMIError.ErrRange;

            lock (_lockBitInOut)
            {
                ioblock.Data[addrOffset] = onOff;
            }
            return (int)MMIError.ErrNone;
        }

        private int WriteWord(PLCBase.IOBlock<short> ioblock, int addrOffset, short shData)
        {
            if (!InRange(ioblock, addrOffset, 1))
                return (int)MMIError.ErrRange;

            lock (_lockWordInOut)
            {
                ioblock.Data[addrOffset] = shData;
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// A null or empty source returns -3000000 before the range check. Otherwise wdSize words
        /// are copied into the buffer under the word lock.
        /// </summary>
        private int WriteWordBlock(PLCBase.IOBlock<short> ioBlock, int addrOffset, int wdSize, short[] shArray)
        {
            if (shArray == null || shArray.Length == 0)
                return -3000000;
            if (!InRange(ioBlock, addrOffset, wdSize))
                return (int)MMIError.ErrRange;

            lock (_lockWordInOut)
            {
                Array.Copy(shArray, 0, ioBlock.Data, addrOffset, wdSize);
            }
            return (int)MMIError.ErrNone;
        }

        private (int retVal, bool[] rData) ReadBitBlock(PLCBase.IOBlock<bool> ioblock, int addrOffset, int bitSize)
        {
            if (!InRange(ioblock, addrOffset, bitSize))
                return ((int)MMIError.ErrRange, null);

            bool[] data = new bool[bitSize];
            Array.Copy(ioblock.Data, addrOffset, data, 0, bitSize);
            return ((int)MMIError.ErrNone, data);
        }

        /// <summary>
        /// Bit counterpart of WriteWordBlock: -3000000 for a null or empty array, ErrRange when out
        /// of range, otherwise a copy under the bit lock.
        /// </summary>
        private int WriteBitBlock(PLCBase.IOBlock<bool> ioBlock, int addrOffset, int bitSize, bool[] bArray)
        {
            if (bArray == null || bArray.Length == 0)
                return -3000000;
            if (!InRange(ioBlock, addrOffset, bitSize))
                return (int)MMIError.ErrRange;

            lock (_lockBitInOut)
            {
                Array.Copy(bArray, 0, ioBlock.Data, addrOffset, bitSize);
            }
            return (int)MMIError.ErrNone;
        }
        #endregion

        #region PLC Bit Read/Write Operations
        /// <summary>
        /// Returns the bit as of the last update, not a fresh value from the PLC. addrOffset is an
        /// index into the block, where 0 is the first configured address, not a PLC address. The
        /// default area is B input, and range errors in M areas are returned without being logged.
        /// </summary>
        public (int, bool) ReadBit(int addrOffset, ePLCDevice device = ePLCDevice.B, bool isInput = true)
        {
            if (IsActivated == false)
            {
                if(IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadBit));
                return ((int)MMIError.ErrPlcNotActivated, false);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadBit));
                return ((int)MMIError.ErrPlcNotConnected, false);
            }
            
            if (isInput == true)
            {
                if (device == ePLCDevice.M)
                    return ReadBit(MBitInputBlock, addrOffset);
                else
                {
                    var retVal = ReadBit(BitInputBlock, addrOffset);
                    if (retVal.Item1 == (int)MMIError.ErrRange)
                        Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadBit));
                    return retVal;
                }
                    
            }
            else
            {
                if (device == ePLCDevice.M)
                    return ReadBit(MBitOutputBlock, addrOffset);
                else
                {
                    var retVal = ReadBit(BitOutputBlock, addrOffset);
                    if (retVal.Item1 == (int)MMIError.ErrRange)
                        Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadBit));
                    return retVal;
                }
                    
            }
        }

        /// <summary>
        /// Out-parameter form of ReadBit; data is false whenever the result is an error.
        /// </summary>
        public int ReadBit(int addrOffset, out bool data, ePLCDevice device = ePLCDevice.B, bool isInput = true) // addr => 0xaaa0
        {
            var retResult = ReadBit(addrOffset, device, isInput);
            data = retResult.Item2;
            return retResult.Item1;
        }

        /// <summary>
        /// Sets a bit in the buffer, and the PLC receives it in the bit-output step of the next
        /// update. The default area is M output, whereas ReadBit defaults to B. Writes to input
        /// areas are accepted only in simulation, where they change what readers see. On a real PLC
        /// they return -15000, since the next input read would replace them.
        /// </summary>
        public int WriteBit(int addrOffset, bool onOff, ePLCDevice device = ePLCDevice.M, bool isOutput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteBit));
                return (int)MMIError.ErrPlcNotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteBit));
                return (int)MMIError.ErrPlcNotConnected;
            }

            //Write command는 Input에 할 수 없다.
            if (isOutput == true)
            {
                int res;
                if (device == ePLCDevice.M)
                    res = this.WriteBit(MBitOutputBlock, addrOffset, onOff);
                else
                    res = this.WriteBit(BitOutputBlock, addrOffset, onOff);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteBit));
                    return res;
                }
            }
            else
            {
                if (base.IsSimul == false)
                {
                    Log.E("Improper Write BitInput operation in real mode", nameof(WriteBit));
                    return -15000;
                }
                int res;
                if (device == ePLCDevice.M)
                    res = this.WriteBit(MBitInputBlock, addrOffset, onOff);
                else
                    res = this.WriteBit(BitInputBlock, addrOffset, onOff);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteBit));
                    return res;
                }
            }
            return (int)MMIError.ErrNone;
        }

        #endregion

        #region PLC Word Read/Write Operations

        /// <summary>
        /// The default area is W, and D selects the D block. addrOffset indexes Data, so with the
        /// gapped D list above, index 3 is address 200.
        /// </summary>
        public (int retVal, short value) ReadWord(int addrOffset, ePLCDevice device = ePLCDevice.W, bool isInput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadWord));
                return ((int)MMIError.ErrPlcNotActivated, 0);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadWord));
                return ((int)MMIError.ErrPlcNotConnected, 0);
            }

            if (isInput == true)
            {
                if (device == ePLCDevice.D)
                    return ReadWord(DWordInputBlock, addrOffset);
                else
                {
                    var retVal = ReadWord(WordInputBlock, addrOffset);
                    if (retVal.Item1 == (int)MMIError.ErrRange)
                        Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadWord));
                    return retVal;
                }
            }
            else
            {
                if (device == ePLCDevice.D)
                    return ReadWord(DWordOutputBlock, addrOffset);
                else
                {
                    var retVal = ReadWord(WordOutputBlock, addrOffset);
                    if (retVal.Item1 == (int)MMIError.ErrRange)
                        Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadWord));
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Out-parameter form; data is 0 whenever the result is an error.
        /// </summary>
        public int ReadWord(int addrOffset, out short data, ePLCDevice device = ePLCDevice.W, bool isInput = true) // addr => 0xaaa0
        {
            var retResult = ReadWord(addrOffset, device, isInput);
            data = retResult.Item2;
            return retResult.Item1;
        }

        /// <summary>
        /// Reads two consecutive buffer words as one 32-bit value, low word first: 0x1170 and
        /// 0x0001 give (1 &lt;&lt; 16) | 0x1170 = 70000. The low word is masked to 16 bits so its
        /// sign does not spread. The high word keeps its sign, so 0xFFFF there makes the result
        /// negative. On any error the value is 0.
        /// </summary>
        public (int retVal, int value) ReadDWord(int addrOffset, ePLCDevice device = ePLCDevice.W, bool isInput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadDWord));
                return ((int)MMIError.ErrPlcNotActivated, 0);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadDWord));
                return ((int)MMIError.ErrPlcNotConnected, 0);
            }

            (int retVal, short[] rData) retResult;
            if (isInput == true)
            {
                if (device == ePLCDevice.D)
                    retResult = ReadWordBlock(DWordInputBlock, addrOffset, 2);
                else
                    retResult = ReadWordBlock(WordInputBlock, addrOffset, 2);
                if (retResult.retVal == (int)MMIError.ErrRange)
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadDWord));
            }
            else
            {
                if (device == ePLCDevice.D)
                    retResult = ReadWordBlock(DWordOutputBlock, addrOffset, 2);
                else
                    retResult = ReadWordBlock(WordOutputBlock, addrOffset, 2);
                if (retResult.retVal == (int)MMIError.ErrRange)
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadDWord));
            }

            int data = retResult.rData == null ? 0 : ((retResult.rData[1] << _wordSize) | (retResult.rData[0] & (0xffff)));
            return (retResult.retVal, data);
        }

        /// <summary>
        /// Out-parameter form of the 32-bit read.
        /// </summary>
        public int ReadDWord(int addrOffset, out int data, ePLCDevice device = ePLCDevice.W, bool isInput = true) // addr => 0xaaa0
        {
            var retResult = ReadDWord(addrOffset, device, isInput);
            data = retResult.value;
            return retResult.retVal;
        }

        /// <summary>
        /// Divides the same two-word value by scaleDecimalPt, so 70000 with 100 gives 700.0. A
        /// scale smaller in magnitude than 0.001 is rejected with ErrRange before anything is read.
        /// </summary>
        public (int, double) ReadDWord(int addrOffset, double scaleDecimalPt, ePLCDevice device = ePLCDevice.W, bool isInput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadDWord));
                return ((int)MMIError.ErrPlcNotActivated, 0);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadDWord));
                return ((int)MMIError.ErrPlcNotConnected, 0);
            }

            if (Math.Abs(scaleDecimalPt) < 0.001)
            {
                Log.W($"Invalid denominator(zero divide): scaleDecimalPt: {scaleDecimalPt}", nameof(ReadDWord));
                return ((int)MMIError.ErrRange, 0);
            }

            (int retVal, short[] rData) retResult;

            if (isInput == true)
            {
                if (device == ePLCDevice.D)
                    retResult = ReadWordBlock(DWordInputBlock, addrOffset, 2);
                else
                    retResult = ReadWordBlock(WordInputBlock, addrOffset, 2);
                if (retResult.retVal == (int)MMIError.ErrRange)
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadDWord));
            }
            else
            {
                if (device == ePLCDevice.D)
                    retResult = ReadWordBlock(DWordOutputBlock, addrOffset, 2);
                else
                    retResult = ReadWordBlock(WordOutputBlock, addrOffset, 2);
                if (retResult.retVal == (int)MMIError.ErrRange)
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadDWord));
            }

            int iData = retResult.rData == null ? 0 : ((retResult.rData[1] << _wordSize) | (retResult.rData[0] & (0xffff)));
            double data = iData / scaleDecimalPt;
            return (retResult.retVal, data);
        }

        /// <summary>
        /// Returns a copy of wordSize words, or null with an error code. Only W areas log range
        /// errors.
        /// </summary>
        public (int retVal, short[] rData) ReadWordBlock(int addrOffset, int wordSize, ePLCDevice device = ePLCDevice.W, bool isInput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadWordBlock));
                return ((int)MMIError.ErrPlcNotActivated, null);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadWordBlock));
                return ((int)MMIError.ErrPlcNotConnected, null);
            }

            if (isInput == true)
            {
                var retResult = device == ePLCDevice.D
                    ? ReadWordBlock(DWordInputBlock, addrOffset, wordSize)
                    : ReadWordBlock(WordInputBlock, addrOffset, wordSize);
                if (retResult.retVal == (int)MMIError.ErrRange)
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadWordBlock));
                return retResult;
            }
            else
            {
                var retResult = device == ePLCDevice.D
                    ? ReadWordBlock(DWordOutputBlock, addrOffset, wordSize)
                    : ReadWordBlock(WordOutputBlock, addrOffset, wordSize);
                if (retResult.retVal == (int)MMIError.ErrRange)
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadWordBlock));
                return retResult;
            }

        }
        /// <summary>
        /// Out-parameter form; data is null whenever the result is an error.
        /// </summary>
        public int ReadWordBlock(int addrOffset, int wordSize, out short[] data, ePLCDevice device = ePLCDevice.W, bool isInput = true) // addr => 0xaaa0
        {
            var retResult = ReadWordBlock(addrOffset, wordSize, device, isInput);
            data = retResult.rData;
            return retResult.retVal;
        }

        /// <summary>
        /// The default area here is D, while ReadWord defaults to W. Callers addressing W must pass
        /// the device explicitly.
        /// </summary>
        public int WriteWord(int addrOffset, short shData, ePLCDevice device = ePLCDevice.D, bool isOutput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteWord));
                return (int)MMIError.ErrPlcNotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteWord));
                return (int)MMIError.ErrPlcNotConnected;
            }

            //Write command는 Input에 할 수 없다.
            if (isOutput == true)
            {
                int res;
                if (device == ePLCDevice.D)
                    res = this.WriteWord(DWordOutputBlock, addrOffset, shData);
                else
                    res = this.WriteWord(WordOutputBlock, addrOffset, shData);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteWord));
                    return res;
                }
            }
            else
            {
                if (base.IsSimul == false)
                {
                    Log.E("Improper Write WordInput operation in real mode", nameof(WriteWord));
                    return -15000;
                }
                int res;
                if (device == ePLCDevice.D)
                    res = this.WriteWord(DWordInputBlock, addrOffset, shData);
                else
                    res = this.WriteWord(WordInputBlock, addrOffset, shData);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteWord));
                    return res;
                }
            }

            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Splits iVal into two buffer words, low word first, and copies both in one Array.Copy
        /// under the word lock. For example, 70000 becomes 0x1170 and then 0x0001.
        /// </summary>
        public int WriteDWord(int addrOffset, int iVal, ePLCDevice device = ePLCDevice.W, bool isOutput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteDWord));
                return (int)MMIError.ErrPlcNotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteDWord));
                return (int)MMIError.ErrPlcNotConnected;
            }

            short[] shArray = new short[2];
            shArray[0] = (short)(iVal & (0xffff)); //Little Endian
            shArray[1] = (short)((iVal >> (_wordSize)) & (0xffff));

            if (isOutput == true)
            {
                int res;
                if (device == ePLCDevice.D)
                    res = this.WriteWordBlock(DWordOutputBlock, addrOffset, 2, shArray);
                else
                    res = this.WriteWordBlock(WordOutputBlock, addrOffset, 2, shArray);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteDWord));
                    return res;
                }
            }
            else
            {
                if (base.IsSimul == false)
                {
                    Log.E("Improper Write DWordInput operation in real mode", nameof(WriteDWord));
                    return -15000;
                }
                int res;
                if (device == ePLCDevice.D)
                    res = this.WriteWordBlock(DWordInputBlock, addrOffset, 2, shArray);
                else
                    res = this.WriteWordBlock(WordInputBlock, addrOffset, 2, shArray);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteDWord));
                    return res;
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Copies the first wordSize words of shArray into the buffer. It returns the buffer
        /// writer's result: ErrNone, ErrRange, or -3000000 for a null or empty array.
        /// </summary>
        public int WriteWordBlock(int addrOffset, int wordSize, short[] shArray, ePLCDevice device = ePLCDevice.W, bool isOutput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteWordBlock));
                return (int)MMIError.ErrPlcNotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteWordBlock));
                return (int)MMIError.ErrPlcNotConnected;
            }

            //Write command는 Input에 할 수 없다.
            int res;
            if (isOutput == true)
            {
                if (device == ePLCDevice.D)
                    res = WriteWordBlock(DWordOutputBlock, addrOffset, wordSize, shArray);
                else
                    res = WriteWordBlock(WordOutputBlock, addrOffset, wordSize, shArray);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")} to {wordSize}", nameof(WriteWordBlock));
                    return res;
                }
            }
            else
            {
                if (base.IsSimul == false)
                {
                    Log.E("Improper Write WordInput operation in real mode", nameof(WriteWordBlock));
                    return -15000;
                }
                if (device == ePLCDevice.D)
                    res = WriteWordBlock(DWordInputBlock, addrOffset, wordSize, shArray);
                else
                    res = WriteWordBlock(WordInputBlock, addrOffset, wordSize, shArray);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")} to {wordSize}", nameof(WriteWordBlock));
                    return res;
                }
            }
            return res;
        }
        #endregion

        #region PLC Bit Block Operation

        /// <summary>
        /// Returns a copy of bitSize bits, or null with an error code. Only B areas log range
        /// errors.
        /// </summary>
        public (int retVal, bool[] rData) ReadBitBlock(int addrOffset, int bitSize, ePLCDevice device = ePLCDevice.B, bool isInput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadBitBlock));
                return ((int)MMIError.ErrPlcNotActivated, null);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadBitBlock));
                return ((int)MMIError.ErrPlcNotConnected, null);
            }

            if (isInput == true)
            {
                if (device == ePLCDevice.M)
                    return ReadBitBlock(MBitInputBlock, addrOffset, bitSize);
                else
                {
                    var retVal = ReadBitBlock(BitInputBlock, addrOffset, bitSize);
                    if (retVal.Item1 == (int)MMIError.ErrRange)
                        Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadBitBlock));
                    return retVal;
                }
            }
            else
            {
                if (device == ePLCDevice.M)
                    return ReadBitBlock(MBitOutputBlock, addrOffset, bitSize);
                else
                {
                    var retVal = ReadBitBlock(BitOutputBlock, addrOffset, bitSize);
                    if (retVal.Item1 == (int)MMIError.ErrRange)
                        Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadBitBlock));
                    return retVal;
                }
            }
        }

        /// <summary>
        /// BitBlock 읽고 대응하는 Value 리턴
        /// </summary>
        /// <param name="addrOffset"></param>
        /// <param name="bitSize"></param>
        /// <param name="device"></param>
        /// <param name="isInput"></param>
        /// <returns></returns>
        public (int, ushort) ReadBitBlockVal(int addrOffset, int bitSize, ePLCDevice device = ePLCDevice.B, bool isInput = true)
        {
            // Reads up to 16 bits and packs them into a number, where bit i adds 2^i: true, false,
            // true gives 5. A range error returns 0. More than 16 bits logs an error, packs only
            // the first 16, and returns the value with the positive warning 10100.
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(ReadBitBlockVal));
                return ((int)MMIError.ErrPlcNotActivated, 0);
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not connected", nameof(ReadBitBlockVal));
                return ((int)MMIError.ErrPlcNotConnected, 0);
            }

            (int, bool[]) retResult;
            if (isInput == true)
            {
                if (device == ePLCDevice.M)
                    retResult = ReadBitBlock(MBitInputBlock, addrOffset, bitSize);
                else
                    retResult = ReadBitBlock(BitInputBlock, addrOffset, bitSize);
                if (retResult.Item1 == (int)MMIError.ErrRange)
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadBitBlockVal));
            }
            else
            {
                if (device == ePLCDevice.M)
                    retResult = ReadBitBlock(MBitOutputBlock, addrOffset, bitSize);
                else
                    retResult = ReadBitBlock(BitOutputBlock, addrOffset, bitSize);
                if (retResult.Item1 == (int)MMIError.ErrRange)
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(ReadBitBlockVal));
            }

            if (retResult.Item1 == (int)MMIError.ErrRange)
                return (retResult.Item1, 0);

            if (bitSize > _wordSize)
            {
                Log.E($"Invalid size({bitSize}): must be <= 16", nameof(ReadBitBlockVal));
                retResult.Item1 = 10100; // 경고값(양수) return
                bitSize = _wordSize;
            }

            (int, ushort) retVal = (retResult.Item1, 0);

            for (int i = 0; i < bitSize; i++)
                retVal.Item2 += (ushort) ((retResult.Item2[i] ? 1 : 0) * (int)Math.Pow(2, i));

            return retVal;
        }
        /// <summary>
        /// Copies bitSize values from bArray into the chosen bit buffer. Input areas are accepted
        /// only in simulation, and a null or empty array returns -3000000.
        /// </summary>
        public int WriteBitBlock(int addrOffset, int bitSize, bool[] bArray, ePLCDevice device = ePLCDevice.B, bool isOutput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteBitBlock));
                return (int)MMIError.ErrPlcNotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteBitBlock));
                return (int)MMIError.ErrPlcNotConnected;
            }

            //Write command는 Input에 할 수 없다.
            int res;
            if (isOutput == true)
            {
                if (device == ePLCDevice.M)
                    res = WriteBitBlock(MBitOutputBlock, addrOffset, bitSize, bArray);
                else
                    res = WriteBitBlock(BitOutputBlock, addrOffset, bitSize, bArray);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")} to {bitSize}", nameof(WriteBitBlock));
                    return res;
                }
            }
            else
            {
                if (base.IsSimul == false)
                {
                    Log.E("Improper Write BitInput block operation in real mode", nameof(WriteBitBlock));
                    return -15000;
                }
                if (device == ePLCDevice.M)
                    res = WriteBitBlock(MBitInputBlock, addrOffset, bitSize, bArray);
                else
                    res = WriteBitBlock(BitInputBlock, addrOffset, bitSize, bArray);
                if (res == (int)MMIError.ErrRange)
                {
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")} to {bitSize}", nameof(WriteBitBlock));
                    return res;
                }
            }
            return res;
        }

        /// <summary>
        /// Spreads the low bitSize bits of ushData over consecutive buffer bits, so 0x0005 with
        /// bitSize 3 writes true, false, true. A bitSize above 16 is cut to 16 and adds the warning
        /// 10101 to a successful result. A bitSize of 0 gives an empty array, so the inner write
        /// returns -3000000.
        /// </summary>
        public int WriteBitBlock(int addrOffset, int bitSize, ushort ushData, ePLCDevice device = ePLCDevice.B, bool isOutput = true)
        {
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteBitBlock));
                return (int)MMIError.ErrPlcNotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteBitBlock));
                return (int)MMIError.ErrPlcNotConnected;
            }

            // ushort - 16bit
            // bitSize - 비트 수만큼만 쓰기, writeBitBlock로 다시 넘김
            // return 0:성공, negative값 에러, positive 값 경고
            int retVal = 0;
            int tmpRetVal = 0;
            if (bitSize > _wordSize)
            {
                Log.E($"Invalid size({bitSize}): must be <= 16", nameof(WriteBitBlock));
                tmpRetVal = 10101;    // size 경고값
                bitSize = _wordSize;
            }
            bool[] _Array = new bool[bitSize];

            // bitSize만큼 넘김
            for (int i = 0; i < bitSize; i++)
                _Array[i] = ((ushData >> i & 1) == 1 ? 1 : 0) == 1 ? true : false;


            //Write command는 Input에 할 수 없다.
            if (isOutput == true)
            {
                if (device == ePLCDevice.M)
                    retVal = this.WriteBitBlock(MBitOutputBlock, addrOffset, bitSize, _Array);
                else
                    retVal = this.WriteBitBlock(BitOutputBlock, addrOffset, bitSize, _Array);
                if (retVal == (int)MMIError.ErrRange)
                {
                    Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")} to {bitSize}", nameof(WriteBitBlock));
                    return retVal;
                }
            }
            else
            {
                if (base.IsSimul == false)
                {
                    Log.E("Improper Write BitInput block operation in real mode", nameof(WriteBitBlock));
                    return -15000;
                }

                if (device == ePLCDevice.M)
                    retVal = this.WriteBitBlock(MBitInputBlock, addrOffset, bitSize, _Array);
                else
                    retVal = this.WriteBitBlock(BitInputBlock, addrOffset, bitSize, _Array);
                if (retVal == (int)MMIError.ErrRange)
                {
                    Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")} to {bitSize}", nameof(WriteBitBlock));
                    return retVal;
                }
            }
            // 0 on success, or 10101 when the size was cut to 16.
            return retVal + tmpRetVal;
        }
        /// <summary>
        /// Clears all BIT data, but affects all PLC OUTPUT bits immediately.
        /// </summary>
        public void AllBitClear(ePLCDevice device = ePLCDevice.B, bool isOutput = true)
        {
            // Mutex (2024.04.05)
            lock (_lockBitInOut)
            {
                // Zeroes the chosen bit buffer under the bit lock. The default is the B output
                // area, and only one area is cleared per call.
                if (isOutput == true)
                {
                    if (device == ePLCDevice.M)
                    {
                        for (int i = 0; i < MBitOutputBlock.Count; i++)
                            MBitOutputBlock.Data[i] = false;
                    }
                    else
                    {
                        // initialize all block bits
                        for (int i = 0; i < BitOutputBlock.Count; i++)
                            BitOutputBlock.Data[i] = false;
                    }
                }
                else
                {
                    if (device == ePLCDevice.M)
                    {
                        for (int i = 0; i < MBitInputBlock.Count; i++)
                            MBitInputBlock.Data[i] = false;
                    }
                    else
                    {
                        // initialize all block bits
                        for (int i = 0; i < BitInputBlock.Count; i++)
                            BitInputBlock.Data[i] = false;
                    }
                }
            }
        }
        #endregion

        #region PLC Async Operations

        //(2024.04.15) Forces an immediate manual data update
        protected void ManualDataUpdate()
        {
            // Runs one full DataUpdator cycle on the calling thread, advancing the same counters
            // as a timer tick.
            DataUpdator();
        }

        /// <summary>
        /// Packs strData[0] into sendWordSize words, two characters per word, with the first
        /// character in the low byte. A string shorter than sendWordSize*2 is padded with zero
        /// bytes. A longer string overruns the char array, throws, and returns Error_Exception.
        /// Input areas are accepted only in simulation.
        /// </summary>
        public eSendResult WriteWordBlockForAscii(int addrOffset, int sendWordSize, ref string[] strData, ePLCDevice device = ePLCDevice.W, bool isOutput = true)
        {
            char[] strD1 = new char[sendWordSize * 2];
            short[] shData = new short[sendWordSize];
            try
            {
                //char배열로 치환하여 저장한다 
                for (int i = 0; i < strData[0].Length; i++)
                {
                    strD1[i] = Convert.ToChar(strData[0].Substring(i, 1));
                }

                //ASCII를 Hex로 변경하여 shData에 2개씩 한 워드로 묶어서 저장한다 
                int ich = 0;
                for (int i = 0; i < sendWordSize; i++)
                {
                    ich = i * 2;
                    // The hex text puts the high byte first, so for "AB" it is "42" + "41", which
                    // parses to 0x4241.
                    string tempStr = $"{Convert.ToInt16(strD1[ich + 1]):X2}" + $"{Convert.ToInt16(strD1[ich]):X2}";
                    shData[i] = Int16.Parse(tempStr, System.Globalization.NumberStyles.AllowHexSpecifier);
                }

                int res;
                if (isOutput == true)
                {
                    if (device == ePLCDevice.D)
                        res = WriteWordBlock(DWordOutputBlock, addrOffset, sendWordSize, shData);
                    else
                        res = WriteWordBlock(WordOutputBlock, addrOffset, sendWordSize, shData);
                    if (res == (int)MMIError.ErrRange)
                    {
                        Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteWordBlockForAscii));
                    }
                }
                else
                {
                    if (base.IsSimul == true)
                    {
                        if (device == ePLCDevice.D)
                            res = WriteWordBlock(DWordInputBlock, addrOffset, sendWordSize, shData);
                        else
                            res = WriteWordBlock(WordInputBlock, addrOffset, sendWordSize, shData);
                        if (res == (int)MMIError.ErrRange)
                        {
                            Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteWordBlockForAscii));
                        }
                    }
                    else
                    {
                        Log.E($"Write WordInput in Real mode is wrong", nameof(WriteWordBlockForAscii));
                        return eSendResult.Error_Exception;
                    }
                }

                // Any non-zero write result, including a range error, is reported as
                // Error_Communication.
                if (res != 0)
                    return eSendResult.Error_Communication;
                return eSendResult.OK;
            }
            catch (Exception e)
            {
                Log.E("Exception: " + e.Message, nameof(WriteWordBlockForAscii));
                return eSendResult.Error_Exception;
            }
        }

        /// <summary>
        /// 문자열 데이타를 16Bit/32Bit 형식(Dec 또는 Hex)으로 변환하여 Word Block에 쓴다.
        /// </summary>
        public eSendResult WriteWordBlock(eDataType displayType, int addrOffset, int nCount, in string[] strData, ePLCDevice device = ePLCDevice.W, bool isHex = false, bool isOutput = true)
        {
            // Parses nCount strings as decimal or hex and writes them as 16-bit values (one word
            // each) or 32-bit values (two words each, low word first). Every string is checked
            // before anything is written, so the first bad one returns its error and leaves the
            // buffer unchanged.
            if (IsActivated == false)
            {
                if (IsLogModePLCDetail) Log.W("PLC is not activated", nameof(WriteWordBlock));
                return eSendResult.Error_NotActivated;
            }

            if (IsConnected == false)
            {
                if (IsLogModePLCDetail) Log.E("PLC is not connected", nameof(WriteWordBlock));
                return eSendResult.Error_NotConnect;
            }

            // shIdx advances only in the 32-bit branches. The array holds nCount ×
            // ((int)displayType + 1) words, so three values take 3 words as 16-bit and 6 as
            // 32-bit.
            int shIdx = 0;
            //shData배열 사이즈(전송모드에 따라)
            int shSiz1 = nCount * ((int)displayType + 1);
            //shData 배열                     
            Int16[] shData = new Int16[shSiz1];
            string strD1 = "";
            bool bTryParse;

            try
            {
                switch (displayType)
                {
                    case eDataType.Type_16Bit:
                        for (int i = 0; i < nCount; i++)
                        {
                            if (isHex == false)
                            {
                                if (AuroraDeviceCommon.Utils.Utils.IsNumeric(ref strData[i],false) == false) return eSendResult.Error_DataIsNumeric;
                                int temp0;
                                if (!Int32.TryParse(strData[i], out temp0))
                                    return eSendResult.Error_DataType;
                                // Decimal 16-bit values must lie within -32768 to 32767, so
                                // "40000" returns Error_DataRange instead of wrapping.
                                if (temp0 > short.MaxValue || temp0 < short.MinValue) return eSendResult.Error_DataRange;
                                shData[i] = (short)temp0;
                            }
                            else
                            {
                                // Hex 16-bit takes at most four digits, and the parse keeps two's
                                // complement: "FFFF" stores -1 and "8000" stores -32768.
                                if (strData[i]?.Length > 4) return eSendResult.Error_DataLength;
                                bTryParse = Int16.TryParse(strData[i], System.Globalization.NumberStyles.AllowHexSpecifier, null, out shData[i]);
                                if (!bTryParse) return eSendResult.Error_DataType;
                            }
                        }
                        break;

                    case eDataType.Type_32Bit:
                        for (int i = 0; i < nCount; i++)
                        {
                            if (isHex == false)
                            {
                                if (AuroraDeviceCommon.Utils.Utils.IsNumeric(ref strData[i], false) == false) return eSendResult.Error_DataIsNumeric;
                                long temp0;
                                if (!Int64.TryParse(strData[i], out temp0))
                                    return eSendResult.Error_DataType;
                                if (temp0 > 2147483647 || temp0 < -2147483648) return eSendResult.Error_DataRange;

                                // For example, "70000" becomes "00011170". The low half "1170" is
                                // stored first and the high half "0001" second, and "-1" becomes
                                // "FFFFFFFF", giving -1 in both words.
                                strD1 = $"{Int32.Parse(strData[i]):X8}";
                                shData[shIdx] = Int16.Parse(AuroraDeviceCommon.Utils.Utils.StrRight(strD1, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                                shIdx++;
                                shData[shIdx] = Int16.Parse(AuroraDeviceCommon.Utils.Utils.StrLeft(strD1, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                                shIdx++;
                            }
                            else
                            {
                                // Hex 32-bit takes up to eight digits, left-pads to eight and
                                // splits the same way: "1FFFF" becomes "0001FFFF", stored as -1
                                // and then 1.
                                if (strData[i]?.Length > 8) return eSendResult.Error_DataLength;
                                long temp0;
                                bTryParse = Int64.TryParse(strData[i], System.Globalization.NumberStyles.AllowHexSpecifier, null, out temp0);
                                if (!bTryParse) return eSendResult.Error_DataType;

                                strD1 = strData[i].PadLeft(8, '0');
                                shData[shIdx] = Int16.Parse(AuroraDeviceCommon.Utils.Utils.StrRight(strD1, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                                shIdx++;
                                shData[shIdx] = Int16.Parse(AuroraDeviceCommon.Utils.Utils.StrLeft(strD1, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                                shIdx++;
                            }
                        }
                        break;
                }


                int res;
                if (isOutput == true)
                {
                    // The total word count, nCount or twice nCount, is passed as the size, and the
                    // buffer writer checks it against the block.
                    if (device == ePLCDevice.D)
                        res = WriteWordBlock(DWordOutputBlock, addrOffset, (short)shSiz1, shData);
                    else
                        res = WriteWordBlock(WordOutputBlock, addrOffset, (short)shSiz1, shData);

                    if (res == (int)MMIError.ErrRange)
                        Log.E($"Out: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteWordBlock));
                }
                else
                {
                    if (base.IsSimul == true)
                    {
                        if (device == ePLCDevice.D)
                            res = WriteWordBlock(DWordInputBlock, addrOffset, (short)shSiz1, shData);
                        else
                            res = WriteWordBlock(WordInputBlock, addrOffset, (short)shSiz1, shData);

                        if (res == (int)MMIError.ErrRange)
                            Log.E($"In: Out of Range: 0x{addrOffset.ToString("X4")}", nameof(WriteWordBlock));
                    }
                    else
                    {
                        Log.E($"Write WordInput in Real mode is wrong", nameof(WriteWordBlock));
                        return eSendResult.Error_Exception;
                    }
                }

                if (res != 0)
                    return eSendResult.Error_Communication;

                return eSendResult.OK;
            }
            catch (Exception e)
            {
                Log.E("Exception: " + e.Message, nameof(WriteWordBlock));
                return eSendResult.Error_Exception;
            }
        }

        #region DataUpdator operation

        /// <summary>
        /// Refreshes the B input buffer with one request of BitInputWordSize words starting at
        /// BaseAddress. UpdatePointer is set before the connection check, so it reports this step
        /// even when the step is skipped. A failed request clears IsConnected, counts an RB
        /// failure, leaves the buffer unchanged and returns -4000000. In simulation nothing is
        /// read, and the buffer keeps whatever was written into it.
        /// </summary>
        private int ReadBitInputFromPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnReadBI;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (BitInputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[BitInputWordSize];
                short size = (short)BitInputWordSize;
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    // MelsecNet takes the size in bytes, so 3 words become 6. MXComponent is given
                    // the word count.
                    size = (short)(BitInputWordSize * 2);
                    isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.B, (short)BitInputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.ReceiveFromPLC(in BitInputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfRBFail++;
                    Log.E($"fail to receive Bit data from PLC: address: B{BitInputBlock.BaseAddress:X4}, size: {size}", nameof(ReadBitInputFromPLC));
                    return -4000000;
                }
                // Unpacked outside the bit lock. The padding bits of the last word are discarded.
                WordArrayToBitArray(buffer, BitInputBlock.Data);
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Same as ReadBitInputFromPLC for the M area. It shares the OnReadBI step and the RB
        /// failure counter.
        /// </summary>
        private int ReadMBitInputFromPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnReadBI;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (MBitInputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[MBitInputWordSize];
                short size = (short)MBitInputWordSize;
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(MBitInputWordSize * 2);
                    isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.M, (short)MBitInputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.ReceiveFromPLC(in MBitInputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfRBFail++;
                    Log.E($"fail to receive Bit data from PLC: address: M{MBitInputBlock.BaseAddress:X4}, size: {size}", nameof(ReadMBitInputFromPLC));
                    return -4000000;
                }
                WordArrayToBitArray(buffer, MBitInputBlock.Data);
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Reads the whole W input area in one request and copies the words into the buffer
        /// unchanged. A failure counts an RW failure.
        /// </summary>
        private int ReadWordInputFromPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnReadWI;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (WordInputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[WordInputWordSize];
                short size = (short)WordInputWordSize;
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(WordInputWordSize * 2);
                    isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.W, (short)WordInputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.ReceiveFromPLC(in WordInputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfRWFail++;
                    Log.E($"fail to receive Word data from PLC: address: W{WordInputBlock.BaseAddress:X4}, size: {size}", nameof(ReadWordInputFromPLC));
                    return -4000000;
                }
                buffer.CopyTo(WordInputBlock.Data, 0);
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Reads the D inputs with one request per segment, so addresses in the gaps are never
        /// read. Segments (100, 0, 3) and (200, 3, 2) mean two requests, the second copied into
        /// Data[3..4]. The first failing segment ends the step, and segments read earlier keep
        /// their new data.
        /// </summary>
        private int ReadDWordInputFromPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnReadWI;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (DWordInputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                foreach (var segment in DWordInputBlock.Segments)
                {
                    short[] buffer = new short[segment.Length];
                    short size = (short)segment.Length;
                    bool isOk = false;
                    if (NetworkType == ePLCNetType.MelsecNet)
                    {
                        size = (short)(segment.Length * 2);
                        isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.D, (short)segment.PlcBaseAddress, ref size, ref buffer[0]);
                    }
                    else if (NetworkType == ePLCNetType.MXComponent)
                    {
                        string devAddr = $"D{segment.PlcBaseAddress}";
                        isOk = PLCNet.ReceiveFromPLC(in devAddr, segment.Length, ref buffer);
                    }
                    if (isOk == false)
                    {
                        IsConnected = false;
                        PLCUpdatorInfo.NumberOfRWFail++;
                        Log.E($"fail to receive Word data from PLC: address: D{segment.PlcBaseAddress:D}, size: {size}", nameof(ReadDWordInputFromPLC));
                        return -4000000;
                    }
                    Array.Copy(buffer, 0, DWordInputBlock.Data, segment.DataOffset, segment.Length);
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Packs the whole B output buffer into a new zeroed word array and sends it in one
        /// request, reading Data outside the bit lock. A failure clears IsConnected and counts a WB
        /// failure.
        /// </summary>
        private int WriteBitOutputToPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnWriteBO;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (BitOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[BitOutputWordSize];
                short size = (short)BitOutputWordSize;
                BitArrayToWordArray(BitOutputBlock.Data, buffer);
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(BitOutputWordSize * 2);
                    isOk = PLCNet.SendToPLC((short)ePLCDevice.B, (short)BitOutputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.SendToPLC(in BitOutputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfWBFail++;
                    Log.E($"Fail to Write Bit data to PLC: address: B{BitOutputBlock.BaseAddress:X4}, size: {size}", nameof(WriteBitOutputToPLC));
                    return -4000000;
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Same as WriteBitOutputToPLC for the M area, sharing the OnWriteBO step and the WB
        /// failure counter.
        /// </summary>
        private int WriteMBitOutputToPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnWriteBO;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (MBitOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[MBitOutputWordSize];
                short size = (short)MBitOutputWordSize;
                BitArrayToWordArray(MBitOutputBlock.Data, buffer);
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(MBitOutputWordSize * 2);
                    isOk = PLCNet.SendToPLC((short)ePLCDevice.M, (short)MBitOutputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.SendToPLC(in MBitOutputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfWBFail++;
                    Log.E($"Fail to Write Bit data to PLC: address: M{MBitOutputBlock.BaseAddress:X4}, size: {size}", nameof(WriteMBitOutputToPLC));
                    return -4000000;
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Copies the W output buffer into a separate array before sending, so the request carries
        /// the values as they were at that moment. A failure counts a WW failure.
        /// </summary>
        private int WriteWordOutputToPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnWriteWO;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (WordOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[WordOutputWordSize];
                short size = (short)WordOutputWordSize;
                Array.Copy(WordOutputBlock.Data, 0, buffer, 0, WordOutputWordSize);
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(WordOutputWordSize * 2);
                    isOk = PLCNet.SendToPLC((short)ePLCDevice.W, (short)WordOutputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.SendToPLC(in WordOutputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfWWFail++;
                    Log.E($"fail to write Word data to PLC: address: W{WordOutputBlock.BaseAddress:X4}, size: {size}", nameof(WriteWordOutputToPLC));
                    return -4000000;
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Sends the D outputs with one request per segment, each taken from its own slice of Data.
        /// The first failing segment ends the step.
        /// </summary>
        private int WriteDWordOutputToPLC()
        {
            PLCUpdatorInfo.UpdatePointer = OnWriteWO;
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (DWordOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                foreach (var segment in DWordOutputBlock.Segments)
                {
                    short[] buffer = new short[segment.Length];
                    Array.Copy(DWordOutputBlock.Data, segment.DataOffset, buffer, 0, segment.Length);
                    short size = (short)segment.Length;
                    bool isOk = false;
                    if (NetworkType == ePLCNetType.MelsecNet)
                    {
                        size = (short)(segment.Length * 2);
                        isOk = PLCNet.SendToPLC((short)ePLCDevice.D, (short)segment.PlcBaseAddress, ref size, ref buffer[0]);
                    }
                    else if (NetworkType == ePLCNetType.MXComponent)
                    {
                        string devAddr = $"D{segment.PlcBaseAddress}";
                        isOk = PLCNet.SendToPLC(in devAddr, size, ref buffer);
                    }
                    if (isOk == false)
                    {
                        IsConnected = false;
                        PLCUpdatorInfo.NumberOfWWFail++;
                        Log.E($"fail to write Word data to PLC: address: D{segment.PlcBaseAddress:D}, size: {size}", nameof(WriteDWordOutputToPLC));
                        return -4000000;
                    }
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Called only by DoActivate, to load the PLC's current B outputs into the buffer. Unlike
        /// the update steps, it leaves UpdatePointer alone. The unpack runs under the bit lock, and
        /// a failure counts as an RB failure.
        /// </summary>
        private int ReadBitOutputFromPLC()
        {
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (BitOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[BitOutputWordSize];
                short size = (short)BitOutputWordSize;
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(BitOutputWordSize * 2);
                    isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.B, (short)BitOutputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.ReceiveFromPLC(in BitOutputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfRBFail++;
                    Log.E($"fail to receive Bit Output data from PLC: address: B{BitOutputBlock.BaseAddress:X4}, size: {size}", nameof(ReadBitOutputFromPLC));
                    return -4000000;
                }
                lock (_lockBitInOut)
                {
                    WordArrayToBitArray(buffer, BitOutputBlock.Data);
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Same read-back for the M output area.
        /// </summary>
        private int ReadMBitOutputFromPLC()
        {
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (MBitOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[MBitOutputWordSize];
                short size = (short)MBitOutputWordSize;
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(MBitOutputWordSize * 2);
                    isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.M, (short)MBitOutputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.ReceiveFromPLC(in MBitOutputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfRBFail++;
                    Log.E($"fail to receive Bit Output data from PLC: address: M{MBitOutputBlock.BaseAddress:X4}, size: {size}", nameof(ReadMBitOutputFromPLC));
                    return -4000000;
                }
                lock (_lockBitInOut)
                {
                    WordArrayToBitArray(buffer, MBitOutputBlock.Data);
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Read-back of the W output area. The copy runs under the word lock, and a failure counts
        /// as an RW failure.
        /// </summary>
        private int ReadWordOutputFromPLC()
        {
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (WordOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                short[] buffer = new short[WordOutputWordSize];
                short size = (short)WordOutputWordSize;
                bool isOk = false;
                if (NetworkType == ePLCNetType.MelsecNet)
                {
                    size = (short)(WordOutputWordSize * 2);
                    isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.W, (short)WordOutputBlock.BaseAddress, ref size, ref buffer[0]);
                }
                else if (NetworkType == ePLCNetType.MXComponent)
                {
                    isOk = PLCNet.ReceiveFromPLC(in WordOutputBlock.DevAddr, size, ref buffer);
                }
                if (isOk == false)
                {
                    IsConnected = false;
                    PLCUpdatorInfo.NumberOfRWFail++;
                    Log.E($"fail to receive Word Output data from PLC: address: W{WordOutputBlock.BaseAddress:X4}, size: {size}", nameof(ReadWordOutputFromPLC));
                    return -4000000;
                }
                lock (_lockWordInOut)
                {
                    Array.Copy(buffer, WordOutputBlock.Data, WordOutputWordSize);
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// Read-back of the D output area, one request and one locked copy per segment.
        /// </summary>
        private int ReadDWordOutputFromPLC()
        {
            if (IsConnected == false) return (int)MMIError.ErrPlcNotConnected;
            if (DWordOutputWordSize <= 0) return (int)MMIError.ErrNone;

            if (IsSimul == false)
            {
                foreach (var segment in DWordOutputBlock.Segments)
                {
                    short[] buffer = new short[segment.Length];
                    short size = (short)segment.Length;
                    bool isOk = false;
                    if (NetworkType == ePLCNetType.MelsecNet)
                    {
                        size = (short)(segment.Length * 2);
                        isOk = PLCNet.ReceiveFromPLC((short)ePLCDevice.D, (short)segment.PlcBaseAddress, ref size, ref buffer[0]);
                    }
                    else if (NetworkType == ePLCNetType.MXComponent)
                    {
                        string devAddr = $"D{segment.PlcBaseAddress}";
                        isOk = PLCNet.ReceiveFromPLC(in devAddr, segment.Length, ref buffer);
                    }
                    if (isOk == false)
                    {
                        IsConnected = false;
                        PLCUpdatorInfo.NumberOfRWFail++;
                        Log.E($"fail to receive Word Output data from PLC: address: D{segment.PlcBaseAddress:D}, size: {size}", nameof(ReadDWordOutputFromPLC));
                        return -4000000;
                    }
                    lock (_lockWordInOut)
                    {
                        Array.Copy(buffer, 0, DWordOutputBlock.Data, segment.DataOffset, segment.Length);
                    }
                }
            }
            return (int)MMIError.ErrNone;
        }

        /// <summary>
        /// 한 사이클 동안 Bit/Word Input을 읽고 Word/Bit Output을 PLC에 쓴다.
        /// </summary>
        private void DataUpdator()
        {
            // On a real PLC the steps run in a fixed order: B then M inputs, W then D inputs, W
            // then D word outputs, and finally B then M bit outputs. Word values written by
            // callers therefore reach the PLC before the bit outputs of the same cycle. Step
            // results are not checked, so after a failure every later step returns at once while
            // the counters still advance.
            if (IsSimul == false)
            {
                PLCUpdatorInfo.UpdatePointer = RBStart;
                ReadBitInputFromPLC();
                ReadMBitInputFromPLC();
                PLCUpdatorInfo.UpdatePointer = AfterReadBI;
                // Incremented whether or not the reads succeeded, so the counters count attempted
                // steps.
                PLCUpdatorInfo.NumberOfReadBit++;

                ReadWordInputFromPLC();
                ReadDWordInputFromPLC();
                PLCUpdatorInfo.UpdatePointer = AfterReadWI;
                PLCUpdatorInfo.NumberOfReadWord++;

                WriteWordOutputToPLC();
                WriteDWordOutputToPLC();
                PLCUpdatorInfo.UpdatePointer = AfterWriteWO;
                PLCUpdatorInfo.NumberOfWriteWord++;

                WriteBitOutputToPLC();
                WriteMBitOutputToPLC();
                PLCUpdatorInfo.UpdatePointer = RWEnd;
                PLCUpdatorInfo.NumberOfWriteBit++;
            }
            else
            {
                // Simulation only moves the pointer and counters, so the Wait* helpers still see
                // cycles pass.
                PLCUpdatorInfo.UpdatePointer = RBStart;
                PLCUpdatorInfo.UpdatePointer = AfterReadBI;
                PLCUpdatorInfo.NumberOfReadWord++;
                PLCUpdatorInfo.UpdatePointer = AfterReadWI;
                PLCUpdatorInfo.NumberOfReadBit++;
                PLCUpdatorInfo.UpdatePointer = AfterWriteWO;
                PLCUpdatorInfo.NumberOfWriteBit++;
                PLCUpdatorInfo.UpdatePointer = RWEnd;
                PLCUpdatorInfo.NumberOfWriteWord++;
            }
            // Incremented last, so a change in this counter means a whole cycle has finished.
            PLCUpdatorInfo.NumberOfUpdateCycle++;
        }


        /// <summary>
        /// Latch Condidion for Polling to WriteBit
        /// Read/Write Word AddressList 위치값
        /// </summary>
        public ushort LatchForUpdatePointer => PLCUpdatorInfo.UpdatePointer;

        /// <summary>
        /// 전체 업데이트 사이클 카운터
        /// </summary>
        public ulong LatchForUpdateCycle => PLCUpdatorInfo.NumberOfUpdateCycle;

        /// <summary>
        /// Waits until NumberOfWriteBit passes its value at entry plus waitCycle. The test is
        /// strictly greater, so from a count of 40, waitCycle 1 returns once the count reaches 42.
        /// A waitCycle of zero or less is treated as 1.
        /// </summary>
        public bool WaitWriteBitUpdateUntil(int waitCycle, int timeOutMS, out int elapsedMS)
        {
            elapsedMS = timeOutMS;

            #region polling time 한계 만들기

            // A 50 ms update rate polls every 5 ms. A 20 ms rate would give 2 and is raised to 4.
            int loopPeriodMS = (int)(CurConfigUpdateRateMS * 0.1);
            if (loopPeriodMS < 4) loopPeriodMS = 4; // Minumim Limit 4ms

            #endregion

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            if (waitCycle <= 0)
            {
                waitCycle = 1;
            }
            ulong targetCycle = PLCUpdatorInfo.NumberOfWriteBit + (ulong)waitCycle;
            while (stopwatch.ElapsedMilliseconds < timeOutMS)
            {
                //지정된 업데이트 싸이클의 10%만큼 루프를 돌며 기다린다
                if (PLCUpdatorInfo.NumberOfWriteBit > targetCycle)
                {
                    elapsedMS = (int)stopwatch.ElapsedMilliseconds;
                    stopwatch.Stop();
                    return true;
                }
                Thread.Sleep(loopPeriodMS);
            }
            elapsedMS = (int)stopwatch.ElapsedMilliseconds;
            stopwatch.Stop();
            return false;
        }

        /// <summary>
        /// Returns the NumberOfWriteWord counter, to be passed back later as the latch for
        /// WaitWriteBitUpdate.
        /// </summary>
        public ulong LatchForWriteBitUpdate => PLCUpdatorInfo.NumberOfWriteWord;
        /// <summary>
        /// Compares the latch with NumberOfWriteBit at entry. If they differ, the target is that
        /// count plus 1; if equal, the count itself. It returns once NumberOfWriteBit exceeds the
        /// target: latch 10 with count 12 gives target 13, met at 14, and latch 12 with count 12
        /// gives target 12, met at 13.
        /// </summary>
        public bool WaitWriteBitUpdate(ulong latchedWriteBitUpdate, out int elapsedMS, int timeOutMS = 1000)
        {
            elapsedMS = timeOutMS;

            #region polling time 한계 만들기

            int loopPeriodMS = (int)(CurConfigUpdateRateMS * 0.1);
            if (loopPeriodMS < 4) loopPeriodMS = 4; // Minumim Limit 4ms

            #endregion

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ulong currentUpdate = PLCUpdatorInfo.NumberOfWriteBit;
            //아직 갱신되지 않았을 경우
            ulong targetCycle = (latchedWriteBitUpdate - currentUpdate) > 0 ? currentUpdate + 1 : currentUpdate;
            while (stopwatch.ElapsedMilliseconds < timeOutMS)
            {
                //지정된 업데이트 싸이클의 10%만큼 루프를 돌며 기다린다
                if (PLCUpdatorInfo.NumberOfWriteBit > targetCycle)
                {
                    elapsedMS = (int)stopwatch.ElapsedMilliseconds;
                    stopwatch.Stop();
                    return true;
                }
                Thread.Sleep(loopPeriodMS);
            }
            elapsedMS = (int)stopwatch.ElapsedMilliseconds;
            stopwatch.Stop();
            return false;
        }

        /// <summary>
        /// Returns the NumberOfWriteBit counter, to be passed back as the latch for
        /// WaitReadWordUpdate.
        /// </summary>
        public ulong LatchForReadWordUpdate => PLCUpdatorInfo.NumberOfWriteBit;
        /// <summary>
        /// Same target rule as WaitWriteBitUpdate, applied to NumberOfReadWord. A latch differing
        /// from the current count waits for two more word reads, and an equal one waits for one.
        /// </summary>
        public bool WaitReadWordUpdate(ulong latchedReadWordUpdate, out int elapsedMS, int timeOutMS = 1000)
        {
            elapsedMS = timeOutMS;

            #region polling time 한계 만들기

            int loopPeriodMS = (int)(CurConfigUpdateRateMS * 0.1);
            if (loopPeriodMS < 4) loopPeriodMS = 4; // Minumim Limit 4ms

            #endregion

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ulong currentUpdate = PLCUpdatorInfo.NumberOfReadWord;
            //아직 갱신되지 않았을 경우
            ulong targetCycle = (latchedReadWordUpdate - currentUpdate) > 0 ? currentUpdate + 1 : currentUpdate;
            while (stopwatch.ElapsedMilliseconds < timeOutMS)
            {
                //지정된 업데이트 싸이클의 10%만큼 루프를 돌며 기다린다
                if (PLCUpdatorInfo.NumberOfReadWord > targetCycle)
                {
                    elapsedMS = (int)stopwatch.ElapsedMilliseconds;
                    stopwatch.Stop();
                    return true;
                }
                Thread.Sleep(loopPeriodMS);
            }
            elapsedMS = (int)stopwatch.ElapsedMilliseconds;
            stopwatch.Stop();
            return false;
        }

        /// <summary>
        /// Waits for NumberOfReadWord to rise once from its value at entry, which means the next
        /// word-input step has run.
        /// </summary>
        public bool WaitReadWordUpdate(out int elapsedMS, int timeOutMS = 1000)
        {
            elapsedMS = timeOutMS;

            #region polling time 한계 만들기

            int loopPeriodMS = (int)(CurConfigUpdateRateMS * 0.1);
            if (loopPeriodMS < 4) loopPeriodMS = 4; // Minumim Limit 4ms

            #endregion

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ulong currentUpdate = PLCUpdatorInfo.NumberOfReadWord;
            //아직 갱신되지 않았을 경우
            ulong targetCycle = currentUpdate;
            while (stopwatch.ElapsedMilliseconds < timeOutMS)
            {
                //지정된 업데이트 싸이클의 10%만큼 루프를 돌며 기다린다
                if (PLCUpdatorInfo.NumberOfReadWord > targetCycle)
                {
                    elapsedMS = (int)stopwatch.ElapsedMilliseconds;
                    stopwatch.Stop();
                    return true;
                }
                Thread.Sleep(loopPeriodMS);
            }
            elapsedMS = (int)stopwatch.ElapsedMilliseconds;
            stopwatch.Stop();
            return false;
        }

        /// <summary>
        /// Returns the NumberOfReadBit counter.
        /// </summary>
        public ulong LatchForWriteWordUpdate => PLCUpdatorInfo.NumberOfReadBit;
        /// <summary>
        /// Decides from a latched UpdatePointer whether to wait. Pointers RBStart through
        /// AfterReadWI (0 to 4) and RWEnd (8) return true at once. For pointers 5 to 7 it polls
        /// until NumberOfUpdateCycle exceeds the latched cycle plus 1, so a latched cycle of 50
        /// returns at 52.
        /// </summary>
        public bool WaitWriteWordUpdate(ushort latchedUpdatePointer, ulong latchedUpdateCycle, out int elapsedMS, int timeOutMS = 1000)
        {
            switch (latchedUpdatePointer)
            {
                //word 송신 전이거나 사이클이 끝난 경우는 기다리지 않는다.
                case RBStart:
                case OnReadBI:
                case AfterReadBI:
                case OnReadWI:
                case AfterReadWI:
                case RWEnd:
                    elapsedMS = 0;
                    return true;
            }

            //word 송신 중 또는 송신 후(UpdatePointer 5,6,7)에는 다음번 사이클을 기다린다

            #region polling time 한계 만들기

            int loopPeriodMS = (int)(CurConfigUpdateRateMS * 0.1);
            if (loopPeriodMS < 4) loopPeriodMS = 4; // Minumim Limit 4ms

            #endregion
            elapsedMS = 0;

            var oStopWatch = new Stopwatch();

            oStopWatch.Start();
            while (oStopWatch.ElapsedMilliseconds < timeOutMS)
            {
                if (PLCUpdatorInfo.NumberOfUpdateCycle > latchedUpdateCycle + 1)
                {
                    elapsedMS = (int)oStopWatch.ElapsedMilliseconds;
                    oStopWatch.Stop();
                    return true;
                }

                Thread.Sleep(loopPeriodMS);
            }
            elapsedMS = (int)oStopWatch.ElapsedMilliseconds;
            oStopWatch.Stop();
            return false;
        }
        /// <summary>
        /// Waits for NumberOfWriteWord to rise once from its value at entry, which means the next
        /// word-output step has run.
        /// </summary>
        public bool WaitWriteWordUpdate(out int elapsedMS, int timeOutMS = 1000)
        {

            #region polling time 한계 만들기

            int loopPeriodMS = (int)(CurConfigUpdateRateMS * 0.1);
            if (loopPeriodMS < 4) loopPeriodMS = 4; // Minumim Limit 4ms

            #endregion
            elapsedMS = timeOutMS;

            var oStopWatch = new Stopwatch();

            oStopWatch.Start();
            ulong currentUpdate = PLCUpdatorInfo.NumberOfWriteWord;
            //아직 갱신되지 않았을 경우
            ulong latchedWriteWordUpdate = currentUpdate;
            while (oStopWatch.ElapsedMilliseconds < timeOutMS)
            {
                if (PLCUpdatorInfo.NumberOfWriteWord > latchedWriteWordUpdate)
                {
                    elapsedMS = (int)oStopWatch.ElapsedMilliseconds;
                    oStopWatch.Stop();
                    return true;
                }

                Thread.Sleep(loopPeriodMS);
            }
            elapsedMS = (int)oStopWatch.ElapsedMilliseconds;
            oStopWatch.Stop();
            return false;
        }

        /// <summary>
        /// Returns the address range of a list, highest minus lowest plus 1, whatever the list's
        /// order or gaps: addresses 5, 9, 7 give 5, and an empty list gives 0.
        /// </summary>
        public static int Length<T>(T io) where T : IList<(int PlcAddr, AddrCommentList)> =>
            io.Count == 0 ? 0 : io.OrderBy(x => x.PlcAddr).Last().PlcAddr - io.OrderBy(x => x.PlcAddr).First().PlcAddr + 1;

        #endregion
        #endregion
    }
}
