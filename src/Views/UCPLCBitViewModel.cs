/*
 * Lists the bits of one PLC device area (B or M) as input and output rows, polls their states
 * while the view is visible, and toggles a selected bit on command. The constructor resolves the
 * PLC, builds the rows into InputMaps[0] and OutputMaps[0] through LoadBitFromConfig, and
 * subscribes to activation, permission and language events. VisibleChanged starts and stops a 250
 * ms dispatcher timer whose tick reads every shown row by its address offset. The filtered view
 * properties rebuild shared scratch collections on each read. Selecting an input or output row
 * fills the shared selected bit and IsThisInput, which ChangeBitValue uses to decide what to
 * write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reactive.Linq;

using Aurora;
using Aurora.Api;
using Aurora.View;
using System.Reactive.Concurrency;
using static AuroraPLC.PLCBase;

namespace AuroraPLC.Views
{
    public class UCPLCBitViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Rows currently shown for inputs. The constructor points this at InputMaps[0], so the
        /// rows LoadBitFromConfig adds there are the same objects that are polled and relabelled.
        /// </summary>
        public ObservableCollection<BITValue> DigitalInputs { get; set; } = new ObservableCollection<BITValue>();

        public ObservableCollection<BITValue> DigitalOutputs { get; set; } = new ObservableCollection<BITValue>();

        /// <summary>
        /// Scratch collections reused by the view getters. They are cleared and refilled on every
        /// read, so bindings keep getting the same instance back.
        /// </summary>
        public ObservableCollection<BITValue> DigitalInputsTest { get; set; } = new ObservableCollection<BITValue>();
        public ObservableCollection<BITValue> DigitalOutputsTest { get; set; } = new ObservableCollection<BITValue>();


        public ObservableCollection<BITValue> DigitalInputsView
        {
            get
            {
                // The filter is split on '|' and any non-empty token matches a row whose
                // description contains it, ignoring case. For example, "valve|door" keeps rows
                // mentioning either word, each row once, ordered by token and then by row. A
                // filter of "|" gives only empty tokens and falls through to the next branch.
                if(!string.IsNullOrEmpty(this.FilterInputDescription) && this.FilterInputDescription.Split('|').Any(x=>x.Length > 0))
                {
                    DigitalInputsTest.Clear();
                    this.FilterInputDescription.Split('|').Where(token => !string.IsNullOrEmpty(token)).ToList().ForEach(filterDesc =>
                    {
                        // The Contains check keeps a row that matches several tokens from being
                        // added more than once.
                        DigitalInputs.Where(x => !DigitalInputsTest.Contains(x) && x.Description.ToLower().Contains(filterDesc.ToLower())).ToList().ForEach(z => DigitalInputsTest.Add(z));
                    });
                    return DigitalInputsTest;
                }
                else if (IsInputShowDescriptionExist)
                {
                    
                    DigitalInputsTest.Clear();
                    // A null description is not equal to "" and so is kept. Only rows whose
                    // description is exactly empty are dropped.
                    DigitalInputs.Where(x => x.Description != "").ToList()
                        .ForEach(z => DigitalInputsTest.Add(z));

                    return DigitalInputsTest;
                }
                
                else
                {
                    return DigitalInputs;
                }
            }
        }

        public bool IsThisInput { get; private set; }

        public ObservableCollection<BITValue> DigitalOutputsView
        {
            get
            {
                // Unlike the input getter, only null or "" skips this branch. A filter such as "|"
                // yields no usable tokens, so this returns an emptied collection.
                if (!string.IsNullOrEmpty(this.FilterOutputDescription))
                {
                    DigitalOutputsTest.Clear();
                    this.FilterOutputDescription.Split('|').Where(token => !string.IsNullOrEmpty(token)).ToList().ForEach(filterDesc =>
                    {
                        DigitalOutputs.Where(x => !DigitalOutputsTest.Contains(x) && x.Description.ToLower().Contains(filterDesc.ToLower())).ToList().ForEach(z => DigitalOutputsTest.Add(z));
                    });
                    return DigitalOutputsTest;
                }
                else if (IsOutputShowDescriptionExist && string.IsNullOrEmpty(this.FilterOutputDescription))
                {
                    DigitalOutputsTest.Clear();
                    DigitalOutputs.Where(x => x.Description != "").ToList()
                        .ForEach(z => DigitalOutputsTest.Add(z));

                    return DigitalOutputsTest;
                }
                else
                {
                    return DigitalOutputs;
                }
            }
        }




        private Logger Log = new Logger("PLC Mon. Bit");

        private bool _isInputShowDescriptionExist;
        public bool IsInputShowDescriptionExist
        {
            get { return _isInputShowDescriptionExist; }
            set
            {
                // The view property is notified as well, so the bound list reads its getter again
                // and the filtered collection is rebuilt.
                if(_isInputShowDescriptionExist != value)
                {
                    SetProperty(ref _isInputShowDescriptionExist, value, nameof(IsInputShowDescriptionExist));
                    NotifyPropertyChanged(nameof(DigitalInputsView));
                }
            }
        }

        private bool _isOutputShowDescriptionExist;
        public bool IsOutputShowDescriptionExist
        {
            get { return _isOutputShowDescriptionExist; }
            set
            {
                if (_isOutputShowDescriptionExist != value)
                {
                    SetProperty(ref _isOutputShowDescriptionExist, value, nameof(IsOutputShowDescriptionExist));
                    NotifyPropertyChanged(nameof(DigitalOutputsView));
                }
            }
        }

        private string _FilterInputDescription;
        public string FilterInputDescription
        {
            get { return _FilterInputDescription; }
            set
            {
                // Changing the filter text notifies DigitalInputsView, whose getter redoes the
                // whole filter pass against the current DigitalInputs.
                if(_FilterInputDescription != value)
                {
                    SetProperty(ref _FilterInputDescription, value, nameof(FilterInputDescription));
                    NotifyPropertyChanged(nameof(DigitalInputsView));
                }
            }
        }

        private string _FilterOutputDescription;
        public string FilterOutputDescription
        {
            get { return _FilterOutputDescription; }
            set
            {
                if (_FilterOutputDescription != value)
                {
                    SetProperty(ref _FilterOutputDescription, value, nameof(FilterOutputDescription));
                    NotifyPropertyChanged(nameof(DigitalOutputsView));
                }
            }
        }



        private int selectedInputIndex = 0;
        private int selectedOutputIndex = 0;

        /// <summary>
        /// The index is used as a key into InputMaps. The constructor adds only key 0, so any other
        /// value needs a matching entry in the map before it is selected.
        /// </summary>
        public int SelectedInputIndex
        {
            get => selectedInputIndex;
            set
            {
                if (selectedInputIndex != value)
                {
                    selectedInputIndex = value;
                    DigitalInputs = InputMaps[value];
                    NotifyPropertyChanged(nameof(DigitalInputs));
                }
            }
        }

        public int SelectedOutputIndex
        {
            get => selectedOutputIndex;
            set
            {
                if (selectedOutputIndex != value)
                {
                    selectedOutputIndex = value;
                    DigitalOutputs = OutputMaps[value];
                    NotifyPropertyChanged(nameof(DigitalOutputs));
                }
            }
        }

        private BITValue selectedBitItem;

        public BITValue SelectedBitItem
        {
            get { return selectedBitItem; }
            set
            {
                selectedBitItem = value;
            }
        }


        private BITValue selectedInputItem;
        /// <summary>
        /// The output selection is cleared through its field, not its setter, so the two setters do
        /// not clear each other in turn. The notification then tells the other list to drop its
        /// highlight. IsThisInput and the shared selectedBitItem record which list the bit came
        /// from for ChangeBitValue.
        /// </summary>
        public BITValue SelectedInputItem
        {
            get
            {
                return selectedInputItem;
            }
            set
            {
                selectedOutputItem = null; NotifyPropertyChanged(nameof(SelectedOutputItem));
                selectedInputItem = value;
                IsThisInput = true;
                selectedBitItem = value; 
                NotifyPropertyChanged(nameof(SelectedBitAddress));

            }
        }

        private BITValue selectedOutputItem;
        public BITValue SelectedOutputItem
        {
            get {
                return selectedOutputItem;
            }
            set
            {
                // The input selection is cleared the same way, and IsThisInput becomes false so
                // ChangeBitValue writes the output status.
                selectedInputItem = null; NotifyPropertyChanged(nameof(SelectedInputItem));
                selectedOutputItem = value;
                IsThisInput = false;
                selectedBitItem = value;
                NotifyPropertyChanged(nameof(SelectedBitAddress));


            }
        }

        /// <summary>
        /// Returns null when nothing is selected. It is refreshed only by the two selection
        /// setters, because SelectedBitItem's own setter raises no change.
        /// </summary>
        public string SelectedBitAddress => SelectedBitItem?.Address;

        private bool isActivated = false;

        public bool IsActivated
        {
            get => isActivated;
            set
            {
                if (isActivated != value)
                {
                    isActivated = value;
                    NotifyPropertyChanged(nameof(IsActivated));
                }
            }
        }

        /// <summary>
        /// When this is false, UpdateLanguage ignores language events. VisibleChanged compares
        /// languages again when the view is shown.
        /// </summary>
        bool isVisible;

        /// <summary>
        /// Selects which comment, English or Korean, LoadBitFromConfig and the visibility check
        /// use.
        /// </summary>
        private eLangType curLanguage;

        private bool _changeButtonEnable;
        public bool ChangeButtonEnable
        {
            get => _changeButtonEnable;
            set => SetProperty(ref _changeButtonEnable, value);
        }

        private IDeviceEntry DeviceManager;

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_CalculateFlatness { get; }
        public ICommand CMD_ChangeValue { get; }

        /// <summary>
        /// Row collections keyed by page index. SelectedInputIndex and SelectedOutputIndex swap
        /// DigitalInputs and DigitalOutputs to the entry with that key.
        /// </summary>
        public Dictionary<int, ObservableCollection<BITValue>> InputMaps = new Dictionary<int, ObservableCollection<BITValue>>();
        public Dictionary<int, ObservableCollection<BITValue>> OutputMaps = new Dictionary<int, ObservableCollection<BITValue>>();

        private readonly PLCBase _plc;
        private PLCBase.ePLCDevice _deviceName;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so OnMonitoring can set row properties
        /// that are bound to the view.
        /// </summary>
        private readonly DispatcherTimer MonitorTimer;




        /// <summary>
        /// The order of steps matters. _deviceName, _plc, both maps and curLanguage must be set
        /// before LoadBitFromConfig, because that method reads all of them.
        /// </summary>
        public UCPLCBitViewModel(IAuroraEnvironment aurora, string deviceId, ePLCNetType plcNetType, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.B)
        {
            DeviceManager = aurora.DeviceManager;

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_ChangeValue = new DelegateCommand(ChangeBitValue);
            

            _deviceName = device;
            // The as cast gives null when the entry is not a PLCBase. Every later method
            // dereferences _plc, so deviceId must name a PLCBase device.
            _plc = DeviceManager[deviceId] as PLCBase;

            ObservableCollection<BITValue> BitInput = new ObservableCollection<BITValue>();
            ObservableCollection<BITValue> BitOutput = new ObservableCollection<BITValue>();
            
            InputMaps.Add(0, BitInput);
            OutputMaps.Add(0, BitOutput);
            

            isVisible = false;

            curLanguage = PLCBase.Language;

            LoadBitFromConfig();

            // Activation and deactivation events for this device id alone are merged and handled
            // on the dispatcher. Both events go to the same handler, which reads the current state
            // from _plc.
            Observable.Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED"), aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Select(msg => msg.Param as string).Where(x => x == deviceId)
                .ObserveOnDispatcher().Subscribe(x => OnDeviceActiveChanged());

            aurora.EventObservable.AsObservable("SYS_PERMISSION_CHANGED")
                    .Subscribe(x => UpdateWriteState());
            // The culture name is cut at the first '-' and lower-cased, so "en-US" becomes "en"
            // and "ko-KR" becomes "ko".
            aurora.EventObservable.AsObservable("AURORA_SYS_LANGUAGE_CHANGED")
    .Select(msg => msg.Param.ToString().Split('-').First().ToLower())
    .ObserveOnDispatcher().Subscribe(lan => UpdateLanguage(lan));

            DigitalInputs = InputMaps[0];
            DigitalOutputs = OutputMaps[0];

            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            // Polls four times a second. The timer is only created here and starts when
            // VisibleChanged receives true.
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(250d);
        }


        private void UpdateLanguage(string lan)
        {
            if (!isVisible)
                return;

            // Polling is paused while descriptions are rewritten and then resumed. A code other
            // than "en" or "ko" leaves the descriptions as they are but still restarts the timer.
            MonitorTimer.Stop();

            switch (lan)
            {
                case "en":
                    UpdateViewLanguage(eLangType.English);
                    break;
                case "ko":
                    UpdateViewLanguage(eLangType.Korean);
                    break;
            }

            MonitorTimer.Start();
        }

        /// <summary>
        /// Rows are matched to the PLC table by position: the i-th row takes the comment of the
        /// i-th table entry. This depends on the rows being built by enumerating the same table in
        /// the same order, as LoadBitFromConfig does. Comments are assigned untrimmed here, while
        /// LoadBitFromConfig trims them.
        /// </summary>
        private void UpdateViewLanguage(eLangType langType)
        {
            int i = 0;
            switch (langType)
            {
                case eLangType.English:
                    foreach (BITValue bit in DigitalInputs)
                    {
                        if (_deviceName == ePLCDevice.M)
                        {
                            bit.Description = _plc.MBitInputs[i].Item2.Comment_EN;
                        }
                        else
                        {
                            bit.Description = _plc.BitInputs[i].Item2.Comment_EN;
                        }
                        i++;
                    }
                    i = 0;

                    foreach (BITValue bit in DigitalOutputs)
                    {
                        if (_deviceName == ePLCDevice.M)
                        {
                            bit.Description = _plc.MBitOutputs[i].Item2.Comment_EN;
                        }
                        else
                        {
                            bit.Description = _plc.BitOutputs[i].Item2.Comment_EN;
                        }
                        i++;
                    }
                    break;
                case eLangType.Korean:
                    foreach (BITValue bit in DigitalInputs)
                    {
                        if(_deviceName == ePLCDevice.M)
                        {
                            bit.Description = _plc.MBitInputs[i].Item2.Comment_KR;
                        }
                        else
                        {
                            bit.Description = _plc.BitInputs[i].Item2.Comment_KR;
                        }
                        i++;
                    }
                    i = 0;

                    foreach (BITValue bit in DigitalOutputs)
                    {
                        if (_deviceName == ePLCDevice.M)
                        {
                            bit.Description = _plc.MBitOutputs[i].Item2.Comment_KR;
                        }
                        else
                        {
                            bit.Description = _plc.BitOutputs[i].Item2.Comment_KR;
                        }
                        i++;
                    }
                    break;
            }

            // The language is set through the PLCBase type, so it is shared beyond this view
            // model. It is also what VisibleChanged reapplies later.
            PLCBase.Language = langType;
            curLanguage = langType;
        }

        /// <summary>
        /// Copies PLCStatic.IsViewEnabled into ChangeButtonEnable. This runs on permission events,
        /// on every visibility change and on every tick while the PLC is active.
        /// </summary>
        private void UpdateWriteState()
        {
            if (PLCStatic.IsViewEnabled)
                ChangeButtonEnable = true;
            else
                ChangeButtonEnable = false;
        }

        private void VisibleChanged(object obj)
        {
            UpdateWriteState();
            // obj must be a boxed bool, otherwise the cast throws.
            isVisible = (bool)obj;
            if (isVisible)
            {
                // When curLanguage differs from the application's current language, the rows are
                // relabelled with PLCBase.Language, not with the language just compared against.
                if ((PLCBase.eLangType)curLanguage != _plc.GetLangTypeFrom(ApplicationExt.CurLang))
                {
                    UpdateViewLanguage(PLCBase.Language);
                }
                MonitorTimer.Start();
            }
            else
                MonitorTimer.Stop();
        }

        private void OnDeviceActiveChanged()
        {
            // The false set here stays until the next UpdateWriteState call. That happens on a
            // tick once the device is active again, on a permission event, or on a visibility
            // change.
            IsActivated = _plc.IsActivated;
            if (!IsActivated)
            {
                ChangeButtonEnable = false;
            }

        }

        /// <summary>
        /// Builds one row per table entry, in the table's own order. addrOffset is the entry's
        /// address minus the lowest address in that table. For example, B addresses 0x100, 0x101
        /// and 0x10F give offsets 0, 1 and 15. An empty table gives a start of 0 and no rows. If
        /// curLanguage is neither English nor Korean, the description stays null.
        /// </summary>
        private void LoadBitFromConfig()
        {

            // MBit Input
            if (_deviceName == ePLCDevice.M)
            {
                // OrderBy is used only to find the lowest address; the rows themselves are not
                // sorted.
                int startInputTempMAddr = _plc.MBitInputs.Count != 0 ? _plc.MBitInputs.OrderBy(x => x.Item1).First().Item1 : 0;
                foreach (var bbb in _plc.MBitInputs)
                {
                    var addr = bbb.Item1;

                    string comment = null;
                    switch (curLanguage)
                    {
                        case eLangType.English:
                            comment = bbb.Item2.Comment_EN;
                            break;
                        case eLangType.Korean:
                            comment = bbb.Item2.Comment_KR;
                            break;
                    }

                    // Trimming keeps padded comments from breaking the empty-description check; a
                    // null comment stays null.
                    comment = comment?.Trim();

                    // M addresses are written in decimal, so address 255 becomes "M255".
                    InputMaps[0].Add(new BITValue()
                    {
                        Address = "M" + addr.ToString(),
                        Description = comment,
                        addrOffset = addr - startInputTempMAddr,
                        Use = true
                    });
                }

                // MBit Output
                startInputTempMAddr = _plc.MBitOutputs.Count != 0 ? _plc.MBitOutputs.OrderBy(x => x.Item1).First().Item1 : 0;
                foreach (var aaa in _plc.MBitOutputs)
                {
                    var addr = aaa.Item1;

                    string comment = null;
                    switch (curLanguage)
                    {
                        case eLangType.English:
                            comment = aaa.Item2.Comment_EN;
                            break;
                        case eLangType.Korean:
                            comment = aaa.Item2.Comment_KR;
                            break;
                    }

                    comment = comment?.Trim();

                    OutputMaps[0].Add(new BITValue()
                    {
                        Address = "M" + addr.ToString(),
                        Description = comment,
                        addrOffset = addr - startInputTempMAddr,
                        Use = true
                    });
                }
            }
            else
            {
                int startInputTempAddr = _plc.BitInputs.Count != 0 ? _plc.BitInputs.OrderBy(x => x.Item1).First().Item1 : 0;
                foreach (var tmp in _plc.BitInputs)
                {
                    var addr = tmp.Item1;

                    string comment = null;
                    switch (curLanguage)
                    {
                        case eLangType.English:
                            comment = tmp.Item2.Comment_EN;
                            break;
                        case eLangType.Korean:
                            comment = tmp.Item2.Comment_KR;
                            break;
                    }

                    comment = comment?.Trim();

                    // "X4" gives four upper-case hex digits, so address 255 becomes "B00FF".
                    InputMaps[0].Add(new BITValue()
                    {
                        Address = "B" + addr.ToString("X4"),
                        Description = comment,
                        addrOffset = addr - startInputTempAddr,
                        Use = true
                    });
                }

                // Output
                startInputTempAddr = _plc.BitOutputs.Count != 0 ? _plc.BitOutputs.OrderBy(x => x.Item1).First().Item1 : 0;
                foreach (var tmp in _plc.BitOutputs)
                {
                    var addr = tmp.Item1;

                    string comment = null;
                    switch (curLanguage)
                    {
                        case eLangType.English:
                            comment = tmp.Item2.Comment_EN;
                            break;
                        case eLangType.Korean:
                            comment = tmp.Item2.Comment_KR;
                            break;
                    }

                    comment = comment?.Trim();

                    OutputMaps[0].Add(new BITValue()
                    {
                        Address = "B" + addr.ToString("X4"),
                        Description = comment,
                        addrOffset = addr - startInputTempAddr,
                        Use = true
                    });

                }
            }
        }

        /// <summary>
        /// Does nothing while the PLC is inactive. Otherwise it reads the bit at each shown row's
        /// offset and stores Item2 of the returned tuple as the status, passing true for inputs and
        /// false for outputs. Each tick makes one read per shown row.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if (!_plc.IsActivated)
                return;

            UpdateWriteState();

            foreach (var bit in DigitalInputs)
            {
                if (_deviceName == ePLCDevice.M)
                {
                    bit.InPutStatus = (_plc.ReadBit(bit.addrOffset, ePLCDevice.M, true)).Item2;
                }
                else
                {
                    bit.InPutStatus = (_plc.ReadBit(bit.addrOffset, ePLCDevice.B, true)).Item2;
                }
            }

            foreach (var bit in DigitalOutputs)
            {
                if (_deviceName == ePLCDevice.M)
                {
                    bit.OutPutStatus = (_plc.ReadBit(bit.addrOffset, ePLCDevice.M, false)).Item2;
                }
                else
                {
                    bit.OutPutStatus = (_plc.ReadBit(bit.addrOffset, ePLCDevice.B, false)).Item2;
                }
            }
        }

        /// <summary>
        /// Toggles the selected bit by writing the negation of its last polled status, so the value
        /// written is only as fresh as the last tick. Nothing is written when the PLC is inactive
        /// or no row is selected. An input is written only in simulation; an output is written
        /// whenever the PLC is active.
        /// </summary>
        private void ChangeBitValue(object obj)
        {
            if (!_plc.IsActivated)
                return;

            if (SelectedBitItem == null)
                return;

            if ((!_plc.IsSimul) && IsThisInput)
                return;

            if (_deviceName == ePLCDevice.M)
            {
                // The last WriteBit argument is false when writing an input and true when writing
                // an output.
                if (_plc.IsSimul && IsThisInput)
                {
                    _plc.WriteBit(SelectedBitItem.addrOffset, !SelectedBitItem.InPutStatus, PLCBase.ePLCDevice.M, false);
                }
                else
                {
                    _plc.WriteBit(SelectedBitItem.addrOffset, !SelectedBitItem.OutPutStatus, PLCBase.ePLCDevice.M, true);
                }

            }
            else
            {
                // The B area follows the same choice as the M branch above; only the device passed
                // to WriteBit differs.
                if (_plc.IsSimul && IsThisInput)
                {
                    _plc.WriteBit(SelectedBitItem.addrOffset, !SelectedBitItem.InPutStatus, PLCBase.ePLCDevice.B, false);
                }
                else
                {
                    _plc.WriteBit(SelectedBitItem.addrOffset, !SelectedBitItem.OutPutStatus, PLCBase.ePLCDevice.B, true);
                }
            }
        }
    }
}
