/*
 * View model for a word-register monitor panel. At construction it builds one input list and one
 * output list of WordValue rows from the PLC's configured word (W) or double-word (D) entries,
 * then subscribes to device activation, permission and language events. While the view is visible,
 * a 250 ms DispatcherTimer reads every row's word from the PLC and formats it as 16-bit, paired
 * 32-bit, ASCII or hex text. Selecting an input or output row sets IsThisInput and
 * SelectedWordItem, and ChangeWordValue uses both to write the entered WORD_DATA back. Rows live
 * in InputMaps and OutputMaps under key 0, the only key the constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;			//Observable
using System.Reactive.Linq;		//Observable.First()
using System.Windows.Input;
using System.Windows.Threading;	//Dispatcher

using Aurora;
using Aurora.View;
using Aurora.Api;
using static Aurora.Api.Logger;
using static Aurora.Api.EventBaseMessage;

namespace AuroraPLC.Views
{
	public class UCPLCWordViewModel : NotifyPropertyChangedBase
	{
		private Logger Log = new Logger("PLC Mon. Word");

		#region Public Properties

		public string WORD_DATA { get => _WORD_DATA; set => SetProperty(ref _WORD_DATA, value); }
		private string _WORD_DATA;
		public List<WordValue> DigitalInputs { get; set; } = new List<WordValue>();
		public List<WordValue> DigitalOutputs { get; set; } = new List<WordValue>();

		public ICommand CMD_VisibleChanged { get; }
		public ICommand CMD_ChangeValue { get; }

		/// <summary>
		/// These strings are matched literally by the switches in DataViewTypePLCMonitoring and
		/// ChangeWordValue; the constructor selects "16Bit" for both sides.
		/// </summary>
		public List<string> DataViewTypeList { get; set; } = new List<string>() { "16Bit", "32BitOdd", "32BitEven", "ASCII" };
		public string DataViewTypeInput { get; set; }
		public string DataViewTypeOutput { get; set; }

		public bool IsCheckedDataViewHexInput { get => _isCheckedDataViewHexInput; set => SetProperty(ref _isCheckedDataViewHexInput, value); }
		private bool _isCheckedDataViewHexInput = false;
		public bool IsCheckedDataViewHexOutput { get => _isCheckedDataViewHexOutput; set => SetProperty(ref _isCheckedDataViewHexOutput, value); }
		private bool _isCheckedDataViewHexOutput = false;

		public bool IsThisInput { get; private set; }


		/// <summary>
		/// Shared selection written by both the input and the output selection setters;
		/// ChangeWordValue reads it for the target offset.
		/// </summary>
		WordValue selectedWordItem;
		public WordValue SelectedWordItem
		{
			get
			{
				return selectedWordItem;
			}
			set
			{
				selectedWordItem = value;
			}
		}

		WordValue selectedInputItem;
		public WordValue SelectedInputItem
		{
			get
			{
				return selectedInputItem;
			}
			set
			{
				// Input and output selections are mutually exclusive: picking an input row clears
				// the output selection and notifies it, and IsThisInput records which side
				// ChangeWordValue writes to.
				selectedOutputItem = null;
				NotifyPropertyChanged("SelectedOutputItem");
				selectedInputItem = value;

            	IsThisInput = true;

				// The backing field is set directly, so only SelectedWordAddress, which is derived
				// from it, is raised.
				selectedWordItem = value;
				NotifyPropertyChanged("SelectedWordAddress");
			}
		}


		WordValue selectedOutputItem;
		public WordValue SelectedOutputItem
		{
			get
			{
				return selectedOutputItem;
			}
			set
			{
				// Mirror of the input setter: clears the input selection and marks the selection
				// as an output.
				selectedInputItem = null;
				NotifyPropertyChanged("SelectedInputItem");
				selectedOutputItem = value;

            	IsThisInput = false;

				selectedWordItem = value;
				NotifyPropertyChanged("SelectedWordAddress");
			}
		}


		public string SelectedWordAddress
		{
			get
			{
				return SelectedWordItem?.Address;
			}
		}

		private int selectedInputIndex = 0;
		public int SelectedInputIndex
		{
			get
			{
				return selectedInputIndex;
			}
			set
			{
				if (selectedInputIndex != value)
				{
					selectedInputIndex = value;
					// DigitalInputs has a plain auto-setter, so the change is raised here
					// explicitly.
					DigitalInputs = InputMaps[value];
					NotifyPropertyChanged(nameof(DigitalInputs));
				}
			}
		}

		private int selectedOutputIndex = 0;
		public int SelectedOutputIndex
		{
			get
			{
				return selectedOutputIndex;
			}
			set
			{
				if (selectedOutputIndex != value)
				{
					selectedOutputIndex = value;
					// Same swap for outputs; the value is used directly as an OutputMaps key.
					DigitalOutputs = OutputMaps[value];
					NotifyPropertyChanged(nameof(DigitalOutputs));
				}
			}
		}

		public Dictionary<int, List<WordValue>> InputMaps = new Dictionary<int, List<WordValue>>();
		public Dictionary<int, List<WordValue>> OutputMaps = new Dictionary<int, List<WordValue>>();

		private bool isActivated = false;
		public bool IsActivated
		{
			get
			{
				return isActivated;
			}
			set
			{
				if (isActivated != value)
				{
					isActivated = value;
					NotifyPropertyChanged(nameof(IsActivated));
				}
			}
		}

		bool _changeButtonEnable;
		public bool ChangeButtonEnable
		{
			get
			{
				return _changeButtonEnable;
			}
			set
			{
				SetProperty(ref _changeButtonEnable, value);
			}
		}
		#endregion

		/// <summary>
		/// _deviceName picks the D (double-word) or W (word) branch everywhere; isVisible gates
		/// language updates; curLanguage records the language the descriptions were built with.
		/// </summary>
		private IDeviceEntry DeviceManager;
		private readonly PLCBase _plc;
		private PLCBase.ePLCDevice _deviceName;
		readonly DispatcherTimer MonitorTimer;
		bool	isVisible;
		PLCBase.eLangType curLanguage;

		public UCPLCWordViewModel(IAuroraEnvironment aurora, string deviceId, ePLCNetType plcNetType, PLCBase.ePLCDevice device = PLCBase.ePLCDevice.W)
		{
			DeviceManager = aurora.DeviceManager;

			CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
			CMD_ChangeValue = new DelegateCommand(ChangeWordValue);

			_deviceName = device;
            _plc = DeviceManager[deviceId] as PLCBase;

			//init.
			List<WordValue> inputList = new List<WordValue>();
			List<WordValue> outputList = new List<WordValue>();
			// Empty lists go into key 0 first because LoadWordFromConfig fills them through these
			// map entries.
			InputMaps.Add(0, inputList);
			OutputMaps.Add(0, outputList);
			isVisible = false;
			// Must be set before LoadWordFromConfig, which picks each row's comment language from
			// it.
			curLanguage = PLCBase.Language;

			LoadWordFromConfig();

            //Monitoring device status.
            Observable.Merge(
                  aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED"),
                  aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                  .Select(msg => msg.Param as string)	// for filtering
                  .Where(x => x == deviceId)
                  .ObserveOnDispatcher()
                  .Subscribe(x => OnDeviceActiveChanged());

			// Unlike the activation and language subscriptions, this one has no
			// ObserveOnDispatcher, so UpdateWriteState runs on whatever thread raises the event.
			aurora.EventObservable
				.AsObservable("SYS_PERMISSION_CHANGED")
				.Subscribe(x => UpdateWriteState());

			// Reduces a culture name to its lowercase language part, e.g. "en-US" becomes "en" and
			// "ko-KR" becomes "ko", for the switch in UpdateLanguage.
			aurora.EventObservable
				.AsObservable("AURORA_SYS_LANGUAGE_CHANGED")
				.Select(msg => msg.Param.ToString().Split('-').First().ToLower())
				.ObserveOnDispatcher()
				.Subscribe(lan => UpdateLanguage(lan));

			// Both properties point at the same list objects held in the maps, so row updates made
			// through either are the same rows.
			DigitalInputs = InputMaps[0];
			DigitalOutputs = OutputMaps[0];

			DataViewTypeInput = DataViewTypeList[0];
			DataViewTypeOutput = DataViewTypeList[0];

			// Monitoring timer
			MonitorTimer = new DispatcherTimer();
			// The timer is created stopped; only VisibleChanged and UpdateLanguage start it.
			this.MonitorTimer.Tick += this.OnMonitoring;
			this.MonitorTimer.Interval = TimeSpan.FromMilliseconds(250);
		}

		/// <summary>
		/// Ignored while hidden; VisibleChanged catches up on the next show by comparing
		/// curLanguage. A language other than "en" or "ko" leaves descriptions as they are but
		/// still restarts the timer.
		/// </summary>
		private void UpdateLanguage(string lan)
		{
			if (!isVisible)
				return;

			MonitorTimer.Stop();

			switch (lan)
			{
				case "en":
					UpdateViewLanguage(PLCBase.eLangType.English);
					break;
				case "ko":
					UpdateViewLanguage(PLCBase.eLangType.Korean);
					break;
				default:
					break;
			}

			MonitorTimer.Start();
		}

		/// <summary>
		/// Rewrites descriptions by position: row n takes the comment of the nth entry in
		/// WordInputs/DWordInputs, matching the order in which LoadWordFromConfig built the rows.
		/// Unlike the load, comments are not trimmed here.
		/// </summary>
		private void UpdateViewLanguage(PLCBase.eLangType langType)
		{
			int index = 0;
			switch (langType)
			{
				case PLCBase.eLangType.English:
					foreach (var item in DigitalInputs)
					{
						if (_deviceName == PLCBase.ePLCDevice.D)
						{
							item.Description = _plc.DWordInputs[index].Comment.Comment_EN;
						}
						else
						{
							item.Description = _plc.WordInputs[index].Comment.Comment_EN;
						}
						index++;
					}


					index = 0;
					foreach (var item in DigitalOutputs)
					{
						if (_deviceName == PLCBase.ePLCDevice.D)
						{
							item.Description = _plc.DWordOutputs[index].Comment.Comment_EN;
						}
						else
						{
							item.Description = _plc.WordOutputs[index].Comment.Comment_EN;
						}
						index++;
					}

					break;
				case PLCBase.eLangType.Korean:
					foreach (var item in DigitalInputs)
					{
						if (_deviceName == PLCBase.ePLCDevice.D)
						{
							item.Description = _plc.DWordInputs[index].Comment.Comment_KR;
						}
						else
						{
							item.Description = _plc.WordInputs[index].Comment.Comment_KR;
						}
						index++;
					}
					index = 0;
					foreach (var item in DigitalOutputs)
					{
						if (_deviceName == PLCBase.ePLCDevice.D)
						{
							item.Description = _plc.DWordOutputs[index].Comment.Comment_KR;
						}
						else
						{
							item.Description = _plc.WordOutputs[index].Comment.Comment_KR;
						}
						index++;
					}

					break;
				default:
					break;
			}
			// PLCBase.Language is set through the type, so every reader of it sees the new
			// language, not only this view.
			PLCBase.Language = langType;
			curLanguage = langType;
		}

		#region Access Control
		void UpdateWriteState()
		{
			// The change button follows PLCStatic.IsViewEnabled; it is re-evaluated on every
			// monitoring tick and on each visibility change as well as on permission events.
			if(PLCStatic.IsViewEnabled)
			{
				ChangeButtonEnable = true;
			}
			else
			{
				ChangeButtonEnable = false;
			}
		}
		#endregion

        /// <summary>
        /// obj is cast straight to bool, so the command must pass a boolean. On show, descriptions
        /// are refreshed if the language recorded in curLanguage differs from the one derived from
        /// ApplicationExt.CurLang.
        /// </summary>
        void VisibleChanged(object obj)
        {
			UpdateWriteState();
			isVisible = (bool)obj;
			if (isVisible)
			{
				//check current language has changed. 
				if(curLanguage != _plc.GetLangTypeFrom(ApplicationExt.CurLang)) UpdateViewLanguage(PLCBase.Language);
				MonitorTimer.Start();
			}
			else
			{
				MonitorTimer.Stop();
			}
		}

		/// <summary>
		/// The state is read from the PLC rather than from the event. Deactivation disables the
		/// change button, but activation does not enable it; that waits for UpdateWriteState on the
		/// next tick or show.
		/// </summary>
		void OnDeviceActiveChanged()
		{
			IsActivated = _plc.IsActivated;

			if(!IsActivated)
				ChangeButtonEnable = false;
		}

		/// <summary>
		/// D rows use the list index as addrOffset and label "D" plus the decimal offset. W rows
		/// use the offset minus the smallest configured offset and label "W" plus four hex digits,
		/// e.g. entries 0x100, 0x101 and 0x105 give offsets 0, 1, 5 and labels W0100, W0101, W0105.
		/// </summary>
		private void LoadWordFromConfig()
		{
			if(_deviceName == PLCBase.ePLCDevice.D)
			{
				List<WordValue> inputList = InputMaps[0];
				for (int i = 0; i < _plc.DWordInputs.Count; i++)
				{
					var pair = _plc.DWordInputs[i];
					var addOffset = pair.Item1;
					string commentStr = null;
					switch (curLanguage)
					{
						case PLCBase.eLangType.English:
							commentStr = pair.Comment.Comment_EN;
							break;
						case PLCBase.eLangType.Korean:
							commentStr = pair.Comment.Comment_KR;
							break;
					}
					// A missing comment, or a language other than English or Korean, leaves the
					// description null.
					commentStr = commentStr?.Trim();

                    string addrStr = "D" + addOffset.ToString();
					var data = new WordValue
					{
						Address = addrStr,
						Description = commentStr,
						addrOffset = i,
						Use = true
					};

                    inputList.Add(data);
				}
				List<WordValue> outputList = OutputMaps[0];
				for (int i = 0; i < _plc.DWordOutputs.Count; i++)
				{
					var pair = _plc.DWordOutputs[i];
					var addOffset = pair.Item1;
					string commentStr = null;
					switch (curLanguage)
					{
						case PLCBase.eLangType.English:
							commentStr = pair.Comment.Comment_EN;
							break;
						case PLCBase.eLangType.Korean:
							commentStr = pair.Comment.Comment_KR;
							break;
					}
					commentStr = commentStr?.Trim();

                    string addrStr = "D" + addOffset.ToString();
					var data = new WordValue
					{
						Address = addrStr,
						Description = commentStr,
						addrOffset = i,
						Use = true
					};

                    outputList.Add(data);
				}
			}
			else 	// WORD DEVICE
			{
				// The smallest offset is found by sorting; it falls back to 0 only when the list
				// is empty, in which case the loop below does nothing.
				int minAddr = _plc.WordInputs.Count != 0 ? _plc.WordInputs.OrderBy(x => x.Item1).First().Item1 : 0;
				foreach (var pair in _plc.WordInputs)
				{
					var addOffset = pair.Item1;
					string commentStr = null;
					switch (curLanguage)
					{
						case PLCBase.eLangType.English:
							commentStr = pair.Comment.Comment_EN;
							break;
						case PLCBase.eLangType.Korean:
							commentStr = pair.Comment.Comment_KR;
							break;
					}
					commentStr = commentStr?.Trim();

					List<WordValue> inputList = InputMaps[0];
                    string addrStr = "W" + addOffset.ToString("X4");
					var data = new WordValue
					{
						Address = addrStr,
						Description = commentStr,
						addrOffset = addOffset - minAddr,
						Use = true
					};

                    inputList.Add(data);
				}

				minAddr = _plc.WordOutputs.Count != 0 ? _plc.WordOutputs.OrderBy(x => x.Item1).First().Item1 : 0;
				foreach (var pair in _plc.WordOutputs)
				{
					var addOffset = pair.Item1;
					string commentStr = null;
					switch (curLanguage)
					{
						case PLCBase.eLangType.English:
							commentStr = pair.Comment.Comment_EN;
							break;
						case PLCBase.eLangType.Korean:
							commentStr = pair.Comment.Comment_KR;
							break;
					}
					commentStr = commentStr?.Trim();

					List<WordValue> outputList = OutputMaps[0];
                    string addrStr = "W" + addOffset.ToString("X4");
					var data = new WordValue
					{
						Address = addrStr,
						Description = commentStr,
						addrOffset = addOffset - minAddr,
						Use = true
					};

                    outputList.Add(data);
				}
			}
		}

        /// <summary>
        /// Skipped while the PLC is inactive, so rows keep their last shown values.
        /// </summary>
        void OnMonitoring(object sender, EventArgs e)
        {
            if (!_plc.IsActivated)
                return;

			UpdateWriteState();

			DataViewTypePLCMonitoring(DigitalInputs, true);
			DataViewTypePLCMonitoring(DigitalOutputs, false);
        }

		/// <summary>
		/// Runs two passes: first it reads every row's word into tmpData in list order, discarding
		/// the read return codes; then it formats each row by the selected view type. Pairing for
		/// the 32-bit views follows list position, not PLC address.
		/// </summary>
		void DataViewTypePLCMonitoring(List<WordValue> IOList, bool IsInput)
		{
			int i = 0;
			if(IOList.Count <= 0)
				return;

			short[] tmpData = new short[IOList.Count];
			foreach (var word in IOList)
			{
				if(_deviceName == PLCBase.ePLCDevice.D)
				{
					(_, tmpData[i++]) = _plc.ReadWord(word.addrOffset, PLCBase.ePLCDevice.D, IsInput);
				}
				else
				{
					(_, tmpData[i++]) = _plc.ReadWord(word.addrOffset, PLCBase.ePLCDevice.W, IsInput);
				}
			}
			i = 0;

			var dataViewType = IsInput ? DataViewTypeInput : DataViewTypeOutput;
			bool isViewHex = IsInput ? IsCheckedDataViewHexInput : IsCheckedDataViewHexOutput;

			string tempStr = String.Empty;
			var word32String = tempStr;
			try
			{
				foreach (var word in IOList)
				{
                    switch (dataViewType)
                    {
                        case "32BitOdd":
                            // Rows at even positions (0, 2, ...) are blanked and disabled. An odd
                            // row i shows tmpData[i] combined with tmpData[i+1]; with four rows,
                            // row 1 pairs words 1 and 2, and row 3 pairs word 3 with a default
                            // second word.
                            if (i % 2 == 0)
                            {
                                word.Word = "";
                                word.Use = false;
                                break;
                            }
                            word.Use = true;
                            // The last row has no following word, so the default short (0) is
                            // passed as the second half.
                            if (i + 1 < tmpData.Length)
                            {
                                word32String = _plc.Conv_ReadData(
                                    PLCBase.eDataType.Type_32Bit, tmpData[i], tmpData[i + 1], isViewHex, false
                                );
                            }
                            else
                            {
                                word32String = _plc.Conv_ReadData(
                                    PLCBase.eDataType.Type_32Bit, tmpData[i], default, isViewHex, false
                                );
                            }

                            if (word32String != word.Word)
                                word.Word = word32String;
                            break;

                        // Mirror of 32BitOdd: even rows show the pair starting at their own word,
                        // and odd rows are blanked and disabled.
                        case "32BitEven":
                            if (i % 2 == 0)
                            {
                                word.Use = true;

                                if (i + 1 < tmpData.Length)
                                {
                                    word32String = _plc.Conv_ReadData(
                                        PLCBase.eDataType.Type_32Bit, tmpData[i], tmpData[i + 1], isViewHex, false
                                    );
                                }
                                else
                                {
                                    word32String = _plc.Conv_ReadData(
                                        PLCBase.eDataType.Type_32Bit, tmpData[i], default, isViewHex, false
                                    );
                                }

                                if (word32String != word.Word)
                                    word.Word = word32String;
                            }
                            else
                            {
                                word.Use = false;
                                word.Word = "";
                            }
                            break;

                        case "ASCII":
                            word.Use = true;
                            // Each row converts only its own word, and the hex checkbox is ignored
                            // for ASCII.
                            word32String = _plc.Conv_ReadData(PLCBase.eDataType.Type_Ascii, tmpData[i], default, false, true);
                            if (word32String != word.Word)
                                word.Word = word32String;
                            break;

                        // Covers "16Bit" and any unmatched string: a signed decimal, or four hex
                        // digits when hex is checked, e.g. -1 shows as "-1" or "FFFF".
                        default:
                            word.Use = true;
                            word.Word = isViewHex ? tmpData[i].ToString("X4") : tmpData[i].ToString();
                            break;
                    }

                    i++;
				}
			}
			catch (Exception ex)
			{
				// An exception stops formatting, so the remaining rows keep their previous text
				// until the next tick.
				Log.E("Exception: " + ex.Message, nameof(DataViewTypePLCMonitoring));
			}
		}

		/// <summary>
		/// Returns without writing if the PLC is inactive, if an input row is selected on a real
		/// (non-simulated) PLC, or if there is no selection or no text. The last WriteWordBlock
		/// argument is false only for a simulated input row and true otherwise.
		/// </summary>
		void ChangeWordValue(object obj)
		{
			if (!_plc.IsActivated)
				return;

			if (!_plc.IsSimul && IsThisInput) 	// PLC to Aurora: Input can't ChangeValue
			    return;

            if (SelectedWordItem == null || WORD_DATA == null)
                return;

			PLCBase.eSendResult eRtn = PLCBase.eSendResult.OK;
            // One value is written for the 16-bit and 32-bit paths; only the ASCII path recomputes
            // the count, as words.
            int write_Cnt = 1;
			string[] write_data = new string[]{WORD_DATA};
			var dataViewType = IsThisInput ? DataViewTypeInput : DataViewTypeOutput;
			bool isViewHex = IsThisInput ? IsCheckedDataViewHexInput : IsCheckedDataViewHexOutput;

			switch (dataViewType)
			{
				case "16Bit":
					if (_plc.IsSimul && IsThisInput) //Simul: Input 16bit write,	Real: Output 16bit write.
					{
						eRtn = _plc.WriteWordBlock(PLCBase.eDataType.Type_16Bit, SelectedWordItem.addrOffset, write_Cnt, in write_data, _deviceName, isViewHex, false);
					}
					else
					{
						eRtn = _plc.WriteWordBlock(PLCBase.eDataType.Type_16Bit, SelectedWordItem.addrOffset, write_Cnt, in write_data, _deviceName, isViewHex, true);
					}
					break;

				case "ASCII":
                    // Empty text becomes two NUL characters, so exactly one word is written.
                    if(write_data[0].Length == 0) write_data[0] = "\0\0"; // if there is no input, insert null-spacing
                    // Two characters fit in one word, rounded up: "ABC" gives 3 / 2.0 = 1.5, so 2
                    // words.
                    write_Cnt = (int)Math.Ceiling((double)(write_data[0].Length / 2.0));	//conv to word length.
					if (_plc.IsSimul && IsThisInput)
                    {
                        // The block must end at or before the last row's offset, e.g. starting at
                        // 8 with 2 words needs a last offset of at least 9.
                        if (DigitalInputs.Last().addrOffset < SelectedWordItem.addrOffset + write_Cnt-1)	//address check
                        {
                            Log.E("ASCII write is impossible: Out of Word Input address range", nameof(ChangeWordValue));
							// Leaving through break keeps eRtn at OK, so only this log line is
							// written.
							break;
                        }
                        eRtn = _plc.WriteWordBlockForAscii(SelectedWordItem.addrOffset, write_Cnt, ref write_data, _deviceName, false);
					}
					else
					{
                        if (DigitalOutputs.Last().addrOffset < SelectedWordItem.addrOffset + write_Cnt - 1)	//address check
                        {
                            Log.E("ASCII write is impossible: Out of Word Output address range", nameof(ChangeWordValue));
							break;
                        }
                        eRtn = _plc.WriteWordBlockForAscii(SelectedWordItem.addrOffset, write_Cnt, ref write_data, _deviceName, true);
					}
					break;

				// Covers 32BitOdd and 32BitEven. A 32-bit value also takes the word after the
				// selected one, so selecting the last row's offset is rejected.
				default:
					if (_plc.IsSimul && IsThisInput) //Simul: Input 32bit write,	Real: Output 32bit write.
					{
						if (DigitalInputs.Last().addrOffset == SelectedWordItem.addrOffset)	//out of range: upper word
						{
							Log.E("32bit write is impossible: upper word is out of address range", nameof(ChangeWordValue));
							break;
						}

						eRtn = _plc.WriteWordBlock(PLCBase.eDataType.Type_32Bit, SelectedWordItem.addrOffset, write_Cnt, in write_data, _deviceName, isViewHex, false);
					}
					else
					{
						if (DigitalOutputs.Last().addrOffset == SelectedWordItem.addrOffset)	//out of range: upper word
						{
							Log.E("32bit write is impossible: upper word is out of address range", nameof(ChangeWordValue));
							break;
						}

						eRtn = _plc.WriteWordBlock(PLCBase.eDataType.Type_32Bit, SelectedWordItem.addrOffset, write_Cnt, in write_data, _deviceName, isViewHex, true);
					}
					break;
			}

			// Write results are reported only through the log; OK and unknown codes are silent.
			switch (eRtn)
            {
				case PLCBase.eSendResult.OK:
					break;
				case PLCBase.eSendResult.Error_NotActivated:
					Log.E("PLC is not activated", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_NotConnect:
					Log.E("PLC is not connected", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_Communication:
					Log.E("PLC Comm Error", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_DataIsNumeric:
					Log.E("Only numeric input is allowed", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_DataRange:
					Log.E("Out of input range", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_DataLength:
					Log.E("Out of input max. length", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_DataType:
					Log.E("Input data type is invalid", nameof(ChangeWordValue));
					break;
				case PLCBase.eSendResult.Error_Exception:
					Log.E("Exception is occured", nameof(ChangeWordValue));
					break;
				default:
					break;
			}
		}
	}
}
