/*
 * Presents the live state of one PLC connection to a WPF view: the sizes of its bit, M-bit, word
 * and double-word areas, its failure and reconnection counts, its running time and update rate,
 * and rolling statistics over recent rate samples. A 50 ms dispatcher timer polls the PLC object
 * on each tick. The view's visibility command starts and stops that timer. While statistics are
 * not paused, each tick fills a bounded queue of rate samples; once the queue is full, it reports
 * mean, minimum and standard deviation, then swaps the oldest sample for the newest. The queue can
 * be saved to a numbered CSV file, and two XAML user controls and a bindable word row follow.
 */
namespace AuroraPLC.Views
{
    using Aurora;
    using Aurora.Api;
    using Aurora.View;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using MathNet.Numerics.Statistics;

    public class UCPLCDeviceViewModel : NotifyPropertyChangedBase
    {
        private static readonly Logger Log = new Logger("PLC Device View");

        #region Properties

        private int _numBitInput;
        private int _numBitOutput;
        private int _numMBitInput;
        private int _numMBitOutput;
        private int _numWordInput;
        private int _numWordOutput;
        private int _numDWordInput;
        private int _numDWordOutput;
        private double _updateRate;
        private string _networkType;
        private string _operationMode;
        private string _elapsedTime;
        /// <summary>
        /// Last running time read from the PLC's update timer. Only OnMonitoring writes this field,
        /// elapsedYear, elapsedDay and sbElaspedTime, and it reuses them on every tick.
        /// </summary>
        private TimeSpan tsElaspedTime;
        private int _numReadBitFail;
        private int _numWriteBitFail;
        private int _numReadWordFail;
        private int _numWriteWordFail;
        private int _numReconnection;

        public int NumBitInput
        {
            get => _numBitInput;
            set => SetProperty(ref _numBitInput, value, nameof(NumBitInput));
        }

        public int NumBitOutput
        {
            get => _numBitOutput;
            set => SetProperty(ref _numBitOutput, value, nameof(NumBitOutput));
        }

        public int NumMBitInput
        {
            get => _numMBitInput;
            set => SetProperty(ref _numMBitInput, value, nameof(NumMBitInput));
        }

        public int NumMBitOutput
        {
            get => _numMBitOutput;
            set => SetProperty(ref _numMBitOutput, value, nameof(NumMBitOutput));
        }

        public int NumWordInput
        {
            get => _numWordInput;
            set => SetProperty(ref _numWordInput, value, nameof(NumWordInput));
        }

        public int NumWordOutput
        {
            get => _numWordOutput;
            set => SetProperty(ref _numWordOutput, value, nameof(NumWordOutput));
        }

        public int NumDWordInput
        {
            get => _numDWordInput;
            set => SetProperty(ref _numDWordInput, value, nameof(NumDWordInput));
        }

        public int NumDWordOutput
        {
            get => _numDWordOutput;
            set => SetProperty(ref _numDWordOutput, value, nameof(NumDWordOutput));
        }

        public double UpdateRate
        {
            get => _updateRate;
            set => SetProperty(ref _updateRate, value, nameof(UpdateRate));
        }

        public string NetworkType
        {
            get => _networkType;
            set => SetProperty(ref _networkType, value, nameof(NetworkType));
        }

        public string OperationMode
        {
            get => _operationMode;
            set => SetProperty(ref _operationMode, value, nameof(OperationMode));
        }

        public string ElapsedTime
        {
            get => _elapsedTime;
            set => SetProperty(ref _elapsedTime, value, nameof(ElapsedTime));
        }

        public int NumReadBitFail
        {
            get => _numReadBitFail;
            set => SetProperty(ref _numReadBitFail, value, nameof(NumReadBitFail));
        }

        public int NumWriteBitFail
        {
            get => _numWriteBitFail;
            set => SetProperty(ref _numWriteBitFail, value, nameof(NumWriteBitFail));
        }

        public int NumReadWordFail
        {
            get => _numReadWordFail;
            set => SetProperty(ref _numReadWordFail, value, nameof(NumReadWordFail));
        }

        public int NumWriteWordFail
        {
            get => _numWriteWordFail;
            set => SetProperty(ref _numWriteWordFail, value, nameof(NumWriteWordFail));
        }

        public int NumReconnection
        {
            get => _numReconnection;
            set => SetProperty(ref _numReconnection, value, nameof(NumReconnection));
        }

        /// <summary>
        /// Size of the rolling window of rate samples; it defaults to 100.
        /// </summary>
        private int _numOfMaxRateSample = 100;
        public int NumOfMaxRateSample
        {
            get => _numOfMaxRateSample;
            // Values below 10 are raised to 10, so setting 5 stores 10. Any accepted change
            // discards the samples already collected by replacing the queue, resets the status
            // text and hides the CSV button, so the window refills from empty.
            set
            {
                if (value != _numOfMaxRateSample)
                {
                    if (value < 10)
                    {
                        value = 10;
                    }

                    RateQueueStatus = rateDataCollecting;
                    MonitorTimer.Stop();
                    IsSaveAsCSVVisible = false;

                    // The constructor argument is only an initial capacity, not a limit. The bound
                    // is enforced by the count check in OnMonitoring.
                    rateHzBuffer = new Queue<double>(value);

                    MonitorTimer.Start();
                    SetProperty(ref _numOfMaxRateSample, value, nameof(NumOfMaxRateSample));
                }
            }
        }

        private double _MeanRateHz;
        public double MeanRateHz { get => _MeanRateHz; set => SetProperty(ref _MeanRateHz, value, nameof(MeanRateHz)); }

        private double _MinRateHz;
        public double MinRateHz { get => _MinRateHz; set => SetProperty(ref _MinRateHz, value, nameof(MinRateHz)); }

        private double _StdRateHz;
        public double StdRateHz { get => _StdRateHz; set => SetProperty(ref _StdRateHz, value, nameof(StdRateHz)); }

        private const string rateDataCollecting = "Data collecting...";
        private const string rateDataReady = "Data is ready";
        private string _RateQueueStatus; 
        public string RateQueueStatus { get => _RateQueueStatus; set => SetProperty(ref _RateQueueStatus, value, nameof(RateQueueStatus)); }

        /// <summary>
        /// Starts paused, so no samples are collected until the user clears the pause.
        /// </summary>
        private bool _isStatPauseChecked = true;
        public bool IsStatPauseChecked { get => _isStatPauseChecked; set => SetProperty(ref _isStatPauseChecked, value, nameof(IsStatPauseChecked)); }

        private bool _isSaveAsCSVVisible = false;
        public bool IsSaveAsCSVVisible { get => _isSaveAsCSVVisible; set => SetProperty(ref _isSaveAsCSVVisible, value, nameof(IsSaveAsCSVVisible)); }

        /// <summary>
        /// FIFO window of update-rate samples in Hz. It grows to NumOfMaxRateSample and then stays
        /// at that size.
        /// </summary>
        private Queue<double> rateHzBuffer;

        #endregion

        #region Commands

        public ICommand CMD_SaveAsCSV { get; }
        public ICommand CMD_VisibleChanged { get; }

        #endregion

        #region Declaration

        private readonly PLCBase _plcBase;
        readonly DispatcherTimer MonitorTimer;
        /// <summary>
        /// Ticks every 50 ms, so up to 20 samples a second. With the default window of 100, filling
        /// takes about 5 seconds.
        /// </summary>
        const double monitorTimerMS = 50.0;

        int elapsedYear;
        int elapsedDay;
        StringBuilder sbElaspedTime = new StringBuilder(30);
        /// <summary>
        /// Grows by one per save, starting at 0, giving PLCNetRateData_0.csv, PLCNetRateData_1.csv
        /// and so on. It restarts with each new instance, so earlier files with the same name get
        /// overwritten.
        /// </summary>
        private int _fileIndex = 0;

        #endregion

        /// <summary>
        /// The timer is created here but not started; VisibleChanged(true) starts it. ElapsedTime
        /// gets a placeholder until the first tick.
        /// </summary>
        public UCPLCDeviceViewModel(IAuroraEnvironment aurora, PLCBase plc)
        {
            this.CMD_VisibleChanged = new DelegateCommand(this.VisibleChanged);
            this.CMD_SaveAsCSV = new DelegateCommand(this.SaveAsCSV);

            _plcBase = plc;
            NetworkType = _plcBase.NetworkType.ToString();
            OperationMode = _plcBase.IsSimul ? "Simul" : "Real";

            ElapsedTime = string.Format("00Y,000D,00:00:00.00 [s]");

            NumBitInput = _plcBase.BitInputSize;
            NumBitOutput = _plcBase.BitOutputSize;

            NumMBitInput = _plcBase.MBitInputSize;
            NumMBitOutput = _plcBase.MBitOutputSize;

            NumWordInput = _plcBase.WordInputWordSize;
            NumWordOutput = _plcBase.WordOutputWordSize;

            NumDWordInput = _plcBase.DWordInputWordSize;
            NumDWordOutput = _plcBase.DWordOutputWordSize;

            IsStatPauseChecked = true;
            rateHzBuffer = new Queue<double>(NumOfMaxRateSample);
            RateQueueStatus = rateDataCollecting;

            IsSaveAsCSVVisible = false;

            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(monitorTimerMS);            
        }

        private void VisibleChanged(object obj)
        {
            // The command parameter must be a boxed bool; any other value makes this cast throw.
            bool IsVisible = (bool)obj;

            if (IsVisible)
            {
                // Re-reads the area sizes from the PLC object each time the view is shown, so
                // changes made since construction appear.
                NumBitInput = _plcBase.BitInputSize;
                NumBitOutput = _plcBase.BitOutputSize;

                NumMBitInput = _plcBase.MBitInputSize;
                NumMBitOutput = _plcBase.MBitOutputSize;

                NumWordInput = _plcBase.WordInputWordSize;
                NumWordOutput = _plcBase.WordOutputWordSize;

                NumDWordInput = _plcBase.DWordInputWordSize;
                NumDWordOutput = _plcBase.DWordOutputWordSize;

                MonitorTimer.Start();
            }
            else
            {
                // On hide, polling stops, statistics are paused and the samples are cleared. The
                // next showing therefore collects from empty.
                MonitorTimer.Stop();
                IsSaveAsCSVVisible = false;
                IsStatPauseChecked = true;
                rateHzBuffer.Clear();
                RateQueueStatus = rateDataCollecting;
            }
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // When the PLC is not activated, the tick returns early and every shown value keeps
            // its last state.
            if (_plcBase.IsActivated == false) return;

            NumReadBitFail = (int)_plcBase.PLCUpdatorInfo.NumberOfRBFail;
            NumWriteBitFail = (int)_plcBase.PLCUpdatorInfo.NumberOfWBFail;
            NumReadWordFail = (int)_plcBase.PLCUpdatorInfo.NumberOfRWFail;
            NumWriteWordFail = (int)_plcBase.PLCUpdatorInfo.NumberOfWWFail;
            NumReconnection = (int)_plcBase.PLCUpdatorInfo.NumberOfReconnection;

            tsElaspedTime = _plcBase._dataUpdateTimer.TotalRunningTime;

            // Years are counted as 365-day blocks, ignoring leap days. For example, 400 days gives
            // 1 year and 35 days.
            elapsedYear = tsElaspedTime.Days / 365;
            elapsedDay = tsElaspedTime.Days - (elapsedYear * 365);

            sbElaspedTime.Clear();

            // The year and day fields appear only when they are nonzero. For example, 1 day, 2 h,
            // 3 min and 4.005 s formats as "  1D,02:03:04.005 [s]", with the day count padded to
            // width 3.
            if (elapsedYear != 0)
            {
                sbElaspedTime.AppendFormat($"{elapsedYear,2:##}Y,{elapsedDay,3:###}D,{tsElaspedTime.Hours:00}:{tsElaspedTime.Minutes:00}:{tsElaspedTime.Seconds:00}.{tsElaspedTime.Milliseconds:000} [s]");
            }
            else if (elapsedDay != 0)
            {
                sbElaspedTime.AppendFormat($"{elapsedDay,3:###}D,{tsElaspedTime.Hours:00}:{tsElaspedTime.Minutes:00}:{tsElaspedTime.Seconds:00}.{tsElaspedTime.Milliseconds:000} [s]");
            }
            else
            {
                sbElaspedTime.AppendFormat($"{tsElaspedTime.Hours:00}:{tsElaspedTime.Minutes:00}:{tsElaspedTime.Seconds:00}.{tsElaspedTime.Milliseconds:000} [s]");
            }

            ElapsedTime = sbElaspedTime.ToString();
            // ActualUpdateRateMS is a period in milliseconds, so a period of 20 ms gives 50 Hz.
            // Because this is double division, a period of 0 gives infinity rather than an
            // exception.
            UpdateRate = 1000.0 / _plcBase._dataUpdateTimer.ActualUpdateRateMS;

            if (IsStatPauseChecked == false)
            {
                // Fill phase. The status shows the count, such as "Data collecting... (37)". When
                // the count reaches the limit, the status turns ready and saving is offered.
                // Statistics are first computed on the tick after that.
                if (rateHzBuffer.Count < NumOfMaxRateSample)
                {
                    rateHzBuffer.Enqueue(UpdateRate);

                    RateQueueStatus = $"{rateDataCollecting} ({rateHzBuffer.Count})";

                    if (rateHzBuffer.Count == NumOfMaxRateSample)
                    {
                        RateQueueStatus = rateDataReady;
                        IsSaveAsCSVVisible = true;
                    }
                }
                else
                {
                    // Statistics are computed before the window slides, so they describe the
                    // samples up to the previous tick. MathNet's StandardDeviation is the sample
                    // (n−1) form.
                    MeanRateHz = rateHzBuffer.Sum() / rateHzBuffer.Count;
                    MinRateHz = rateHzBuffer.Min();
                    StdRateHz = rateHzBuffer.StandardDeviation();

                    // Dequeuing before enqueuing keeps the count fixed at NumOfMaxRateSample.
                    rateHzBuffer.Dequeue();
                    rateHzBuffer.Enqueue(UpdateRate);
                }
            }
        }

        private void SaveAsCSV(object obj)
        {
            // Setting the pause first stops later ticks from changing the queue while it is
            // written out.
            IsStatPauseChecked = true;
            Thread.Sleep(100);

            // A missing DATA_PATH key gives null, which the interpolation renders as empty. The
            // file path then starts at "\External\PLC".
            string path = ConfigurationManager.AppSettings["DATA_PATH"];
            string filePath = string.Format($"{path}\\External\\PLC\\PLCNetRateData_{_fileIndex++}.csv");
            
            // Builds a header line, then one sample per line with three decimals in the current
            // culture. Lines are separated by "\n", with no trailing newline.
            string data = "Net Rate[Hz]";

            foreach (var iter in rateHzBuffer)
            {
                data = $"{data}\n{iter.ToString("F3")}";
            }

            try
            {
                // Deleting before appending makes the write an overwrite. Any exception, such as a
                // missing directory, is shown as an error toast and not rethrown.
                if (File.Exists(filePath)) File.Delete(filePath);
                File.AppendAllText(filePath, data);

                MessageUtil.ShowSaveSuccessDialog();
                Log.V($"Save as CSV is success", "SaveAsCSV");
            }
            catch (Exception ex)
            {
                MessageUtil.ShowErrorToast($"Save is failed: {ex.Message}", Log);
            }            
        }
    }

    /// <summary>
    /// Interaction logic for UCPLCWord.xaml
    /// </summary>
    public partial class UCPLCWord : UserControl
    {
        public UCPLCWord()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for UCPLCWordSmall.xaml
    /// </summary>
    public partial class UCPLCWordSmall : UserControl
    {
        public UCPLCWordSmall()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Bindable row for a word entry. Word and Description notify only on a real change, and Use
    /// notifies through SetProperty and defaults to true. Address and addrOffset are plain
    /// properties without notification, so the view does not see changes to them after binding.
    /// </summary>
    public class WordValue : NotifyPropertyChangedBase
    {
        private string _word;
        private string _description;
        public string Word 
        { 
            get => _word; 
            set
            {
                if (_word != value)
                {
                    _word = value;
                    NotifyPropertyChanged(nameof(Word));
                }
            }
        }
        public string Address { get; set; }
        public string Description 
        { 
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged(nameof(Description));
                }
            }
        }
        public int addrOffset { get; set; }
        private bool _use = true;
        public bool Use
        {
            get => _use;
            set
            {
                SetProperty(ref _use, value, nameof(Use));
            }
        }
    }
}
