/*
 * A view model for the automated-trading settings page that holds bindable options and raises a
 * change notification from its setters. The constructor sets defaults, reads the alert flag and
 * the reject cap from the registry, and turns sound off when no audio output device exists.
 * Initialize must run first: it stores the broker settings object and copies its values into the
 * properties, and SaveSettings later writes them back to that same object. Several properties are
 * views over other state: emulation enums as list indices, one sync-dialog mode split into a
 * checkbox and radio booleans, and a real-time data flag gated by sync mode and portfolio context.
 * Dispose releases the held COM references.
 */
using System;
using System.Linq;
using BrineLia;
using torlelio.interop;
using myNS = BeldeRia.PreferencesTrading.ViewModel;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using BrineLia;

namespace BeldeRia.AutoTrading.ViewModel
{
	/// <summary>
	/// Most setters notify every time, even with an unchanged value; the emulation and sync-dialog
	/// mode setters notify only when the value actually changes.
	/// </summary>
	public class AutoTradingSettingsVM : BaseViewModel
	{
		#region Members
		private bool _isConfirm = true;
		public bool IsConfirm
		{
			get
			{
				return _isConfirm;
			}
			set
			{
				_isConfirm = value;
				OnPropertyChanged<bool>(() => IsConfirm);
			}
		}

		private bool _isReplacePartialFill = true;
		public bool IsReplacePartialFill
		{
			get
			{
				return _isReplacePartialFill;
			}
			set
			{
				_isReplacePartialFill = value;
				OnPropertyChanged<bool>(() => IsReplacePartialFill);
			}
		}

		private bool _isReport = true;
		public bool IsReport
		{
			get
			{
				return _isReport;
			}
			set
			{
				_isReport = value;
				OnPropertyChanged<bool>(() => IsReport);
			}
		}

		private bool _isShowAlerts = false;
		public bool IsShowAlerts
		{
			get
			{
				return _isShowAlerts;
			}
			set
			{
				_isShowAlerts = value;
				OnPropertyChanged<bool>(() => IsShowAlerts);
			}
		}


		private bool _isOptMode = true;
		public bool IsOptMode
		{
			get
			{
				return _isOptMode;
			}
			set
			{
				_isOptMode = value;
				OnPropertyChanged<bool>(() => IsOptMode);
			}
		}

		private bool _isCancelMarket = true;
		public bool IsCancelMarket
		{
			get
			{
				return _isCancelMarket;
			}
			set
			{
				_isCancelMarket = value;
				OnPropertyChanged<bool>(() => IsCancelMarket);
			}
		}


		/// <summary>
		/// Held in seconds here, but the broker settings store milliseconds: Initialize divides by
		/// 1000 and SaveSettings multiplies by 1000, so 45500 ms reads as 45 and saves back as
		/// 45000.
		/// </summary>
		private uint _cancelMarketSeconds = 30;
		public uint CancelMarketSeconds
		{
			get
			{
				return _cancelMarketSeconds;
			}
			set
			{
				_cancelMarketSeconds = value;
				OnPropertyChanged<uint>(() => CancelMarketSeconds);
			}
		}


		private bool _isPlayAudio = true;
		public bool IsPlayAudio
		{
			get
			{
				return _isPlayAudio;
			}
			set
			{
				_isPlayAudio = value;
				OnPropertyChanged<bool>(() => IsPlayAudio);
			}
		}

		private bool _isEnableAudio = true;
		public bool IsEnableAudio
		{
			get
			{
				return _isEnableAudio;
			}
			set
			{
				_isEnableAudio = value;
				OnPropertyChanged<bool>(() => IsEnableAudio);
			}
		}


		private string _audioPath;
		public string AudioPath
		{
			get
			{
				return _audioPath;
			}
			set
			{
				_audioPath = value;
				OnPropertyChanged<string>(() => AudioPath);
				// IsAudioExist is computed from the path, so it must be re-announced here or
				// anything bound to it would keep the old answer.
				OnPropertyChanged<bool>(() => IsAudioExist);
			}
		}

		/// <summary>
		/// Checks the disk on every read, so the answer can change without any setter running.
		/// </summary>
		public bool IsAudioExist
		{
			get
			{
				bool isValid = false;
				// Null, empty or whitespace paths count as missing without touching the file
				// system.
				if (!string.IsNullOrWhiteSpace(AudioPath))
				{
					// The lowercased extension only has to contain "wav": an existing
					// "D:\s\Beep.WAV" gives ".wav" and true, and an existing ".mp3" file gives
					// false.
					isValid = (System.IO.File.Exists(AudioPath) &&
						System.IO.Path.GetExtension(AudioPath).ToLowerInvariant().Contains("wav"));
				}
				return isValid;
			}
		}

		private bool _isCantWaitStop = true;
		public bool IsCantWaitStop
		{
			get
			{
				return _isCantWaitStop;
			}
			set
			{
				_isCantWaitStop = value;
				OnPropertyChanged<bool>(() => IsCantWaitStop);
			}
		}


		/// <summary>
		/// The active reject limit; Initialize fills it from the broker value, or from
		/// RejectMaxCount when the broker value is zero.
		/// </summary>
		private uint _rejectCount = 100;
		public uint RejectCount
		{
			get
			{
				return _rejectCount;
			}
			set
			{
				_rejectCount = value;
				OnPropertyChanged<uint>(() => RejectCount);
			}
		}

		/// <summary>
		/// Upper bound for RejectCount; preInit reads it from the registry and caps it at 99999,
		/// and Initialize can raise it to match a larger broker value.
		/// </summary>
		private uint _rejectMaxCount = 100;
		public uint RejectMaxCount
		{
			get
			{
				return _rejectMaxCount;
			}
			set
			{
				_rejectMaxCount = value;
				OnPropertyChanged<uint>(() => RejectMaxCount);
			}
		}

		/// <summary>
		/// Display names for the three stop emulation modes, listed as Native, EmulateBidAsk,
		/// EmulateTrade; the Selected index properties convert through the same helper class.
		/// </summary>
		private string[] _eStopOrdersEmulations = new string[]{myNS.EPriceOrdersEmulationHelper.ToString(myNS.EStopOrdersEmulation.Native)
			, myNS.EPriceOrdersEmulationHelper.ToString(myNS.EStopOrdersEmulation.EmulateBidAsk)
			, myNS.EPriceOrdersEmulationHelper.ToString(myNS.EStopOrdersEmulation.EmulateTrade)};

		public string[] EStopOrdersEmulations
		{
			get { return _eStopOrdersEmulations; }
		}

		/// <summary>
		/// Filled in preInit with every ELimitOrdersEmulation value, in declaration order.
		/// </summary>
		private myNS.ELimitOrdersEmulation[] _eLimitOrdersEmulations;
		public myNS.ELimitOrdersEmulation[] ELimitOrdersEmulations
		{
			get { return _eLimitOrdersEmulations; }
		}

		private myNS.EStopOrdersEmulation _stopOrders;
		public myNS.EStopOrdersEmulation StopOrders
		{
			get
			{
				return _stopOrders;
			}
			set
			{
				// Only the index property is announced, because the view binds to the index and
				// not to the enum.
				if (_stopOrders != value)
				{
					_stopOrders = value;
					OnPropertyChanged(() => StopOrdersSelected);
				}
			}
		}

		/// <summary>
		/// Exposes the stop mode as a list index; Initialize and SaveSettings exchange this index,
		/// as a uint, with the broker settings.
		/// </summary>
		public int StopOrdersSelected
		{
			get
			{
				return myNS.EPriceOrdersEmulationHelper.ToIndex(StopOrders);
			}
			set
			{
				StopOrders = myNS.EPriceOrdersEmulationHelper.FromIndexForStop(value);
			}
		}

		private myNS.EStopOrdersEmulation _stopLimitOrders;
		public myNS.EStopOrdersEmulation StopLimitOrders
		{
			get
			{
				return _stopLimitOrders;
			}
			set
			{
				if (_stopLimitOrders != value)
				{
					_stopLimitOrders = value;
					OnPropertyChanged(() => StopLimitOrdersSelected);
				}
			}
		}

		public int StopLimitOrdersSelected
		{
			get
			{
				return myNS.EPriceOrdersEmulationHelper.ToIndex(StopLimitOrders);
			}
			set
			{
				// Stop-limit orders use the stop enum type, so the stop conversion applies here as
				// well.
				StopLimitOrders = myNS.EPriceOrdersEmulationHelper.FromIndexForStop(value);
			}
		}

		private myNS.ELimitOrdersEmulation _limitOrders;
		public myNS.ELimitOrdersEmulation LimitOrders
		{
			get
			{
				return _limitOrders;
			}
			set
			{
				if (_limitOrders != value)
				{
					_limitOrders = value;
					OnPropertyChanged(() => LimitOrdersSelected);
				}
			}
		}

		public int LimitOrdersSelected
		{
			get
			{
				return myNS.EPriceOrdersEmulationHelper.ToIndex(LimitOrders);
			}
			set
			{
				// Limit orders have their own enum, so the limit-specific conversion is used.
				LimitOrders = myNS.EPriceOrdersEmulationHelper.FromIndexForLimit(value);
			}
		}

		private bool _isConvertUnexecEntryOrders = true;
		public bool IsConvertUnexecEntryOrders
		{
			get
			{
				return _isConvertUnexecEntryOrders;
			}
			set
			{
				_isConvertUnexecEntryOrders = value;
				OnPropertyChanged<bool>(() => IsConvertUnexecEntryOrders);
			}
		}

		/// <summary>
		/// Passed to and from the broker settings unchanged, with no range check in this class.
		/// </summary>
		private int _convertUnexecEntryOrdersSeconds = 30;
		public int ConvertUnexecEntryOrdersSeconds
		{
			get
			{
				return _convertUnexecEntryOrdersSeconds;
			}
			set
			{
				_convertUnexecEntryOrdersSeconds = value;
				OnPropertyChanged<int>(() => ConvertUnexecEntryOrdersSeconds);
			}
		}

		private bool _isConvertUnexecExitOrders = true;
		public bool IsConvertUnexecExitOrders
		{
			get
			{
				return _isConvertUnexecExitOrders;
			}
			set
			{
				_isConvertUnexecExitOrders = value;
				OnPropertyChanged<bool>(() => IsConvertUnexecExitOrders);
			}
		}

		private int _convertUnexecExitOrdersSeconds = 30;
		public int ConvertUnexecExitOrdersSeconds
		{
			get
			{
				return _convertUnexecExitOrdersSeconds;
			}
			set
			{
				_convertUnexecExitOrdersSeconds = value;
				OnPropertyChanged<int>(() => ConvertUnexecExitOrdersSeconds);
			}
		}

		private bool _isConvertPartialEntryOrders = true;
		public bool IsConvertPartialEntryOrders
		{
			get
			{
				return _isConvertPartialEntryOrders;
			}
			set
			{
				_isConvertPartialEntryOrders = value;
				OnPropertyChanged<bool>(() => IsConvertPartialEntryOrders);
			}
		}

		private int _convertPartialEntryOrdersSeconds = 30;
		public int ConvertPartialEntryOrdersSeconds
		{
			get
			{
				return _convertPartialEntryOrdersSeconds;
			}
			set
			{
				_convertPartialEntryOrdersSeconds = value;
				OnPropertyChanged<int>(() => ConvertPartialEntryOrdersSeconds);
			}
		}

		private bool _isConvertPartialExitOrders = true;
		public bool IsConvertPartialExitOrders
		{
			get
			{
				return _isConvertPartialExitOrders;
			}
			set
			{
				_isConvertPartialExitOrders = value;
				OnPropertyChanged<bool>(() => IsConvertPartialExitOrders);
			}
		}

		private int  _convertPartialExitOrdersSeconds = 30;
		public int ConvertPartialExitOrdersSeconds
		{
			get
			{
				return _convertPartialExitOrdersSeconds;
			}
			set
			{
				_convertPartialExitOrdersSeconds = value;
				OnPropertyChanged<int>(() => ConvertPartialExitOrdersSeconds);
			}
		}

		private bool _isRecalcMarketPosChange = true;
		public bool IsRecalcMarketPosChange
		{
			get
			{
				return _isRecalcMarketPosChange;
			}
			set
			{
				_isRecalcMarketPosChange = value;
				OnPropertyChanged<bool>(() => IsRecalcMarketPosChange);
			}
		}

		private bool _isRecalcOrderFilled = true;
		public bool IsRecalcOrderFilled
		{
			get
			{
				return _isRecalcOrderFilled;
			}
			set
			{
				_isRecalcOrderFilled = value;
				OnPropertyChanged<bool>(() => IsRecalcOrderFilled);
			}
		}

		private bool _isRecalcOrderRejected = true;
		public bool IsRecalcOrderRejected
		{
			get
			{
				return _isRecalcOrderRejected;
			}
			set
			{
				_isRecalcOrderRejected = value;
				OnPropertyChanged<bool>(() => IsRecalcOrderRejected);
			}
		}

		private bool _isRealTimeDataBroker = true;
		public bool IsRealTimeDataBroker
		{
			get
			{
				// Outside sync mode, or when opened from portfolio settings, this always reads
				// false, whatever the stored field holds.
				if (IsFromPortfolioSettings || !IsModeSelectionConfirmationSynck)
				{
					return false;
				}
				return _isRealTimeDataBroker;
			}
			set
			{
				// While gated, the incoming value is dropped, but the notification still fires so
				// a bound checkbox goes back to false.
				if (IsModeSelectionConfirmationSynck && !IsFromPortfolioSettings)
				{
					_isRealTimeDataBroker = value;
				}
				OnPropertyChanged<bool>(() => IsRealTimeDataBroker);
			}
		}

		private bool _isModeSelectionConfirmationSynck = true;
		public bool IsModeSelectionConfirmationSynck
		{
			get
			{
				return _isModeSelectionConfirmationSynck;
			}
			set
			{
				_isModeSelectionConfirmationSynck = value;
				OnPropertyChanged<bool>(() => IsModeSelectionConfirmationSynck);
				// IsRealTimeDataBroker reads this flag, so it is re-announced whenever the flag
				// changes.
				OnPropertyChanged<bool>(() => IsRealTimeDataBroker);
			}
		}

		/// <summary>
		/// The single stored mode behind the five public dialog booleans; the two helper fields
		/// remember the last choice made inside each group.
		/// </summary>
		private EMarketPosSyncDlgShowMode _marketPosSyncDlgShowMode;
		private EMarketPosSyncDlgShowMode MarketPosSyncDlgShowMode
		{
			get
			{
				return _marketPosSyncDlgShowMode;
			}
			set
			{
				if (_marketPosSyncDlgShowMode != value)
				{
					_marketPosSyncDlgShowMode = value;
					// Records which sub-choice was picked, so switching the group back later
					// restores it.
					switch (_marketPosSyncDlgShowMode)
					{
						case EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlg:
							_isShowAssingInitialMarketAlwaysHelper = false;
							break;
						case EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlgAlways:
							_isShowAssingInitialMarketAlwaysHelper = true;
							break;
						case EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseFlat:
						case EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseChartMP:
						case EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_GetBrokerMP:
							_eMPSDSM_DontShowDlg_Helper = _marketPosSyncDlgShowMode;
							break;
					}

					// A mode change can flip any of the five booleans, so all of them are
					// announced.
					OnPropertyChanged<bool>(() => IsShowAssingInitialMarket);
					OnPropertyChanged<bool>(() => IsShowAssingInitialMarketAlways);
					OnPropertyChanged<bool>(() => IsAssignInitialMarketFlat);
					OnPropertyChanged<bool>(() => IsAssignInitialMarketSameAsChart);
					OnPropertyChanged<bool>(() => IsAssignInitialMarketActual);
				}
			}
		}

		/// <summary>
		/// Remembers whether the "always" variant was last chosen, so the dialog option can be
		/// turned off and on again without losing it.
		/// </summary>
		private bool _isShowAssingInitialMarketAlwaysHelper = false;

		public bool IsShowAssingInitialMarket
		{
			get
			{
				// True for either show-dialog variant.
				return MarketPosSyncDlgShowMode == EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlg
						|| MarketPosSyncDlgShowMode == EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlgAlways;
			}
			set
			{
				// Example: mode is DontShowDlg_UseChartMP with the always-helper false; setting
				// true gives ShowDlg, and setting false again returns to UseChartMP through the
				// don't-show helper.
				MarketPosSyncDlgShowMode = value ?
					(_isShowAssingInitialMarketAlwaysHelper ? EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlgAlways : EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlg)
					: _eMPSDSM_DontShowDlg_Helper;
			}
		}

		public bool IsShowAssingInitialMarketAlways
		{
			get
			{
				// The helper keeps this checkbox ticked while a don't-show mode is active, so the
				// earlier choice stays visible.
				return MarketPosSyncDlgShowMode == EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlgAlways || _isShowAssingInitialMarketAlwaysHelper;
			}
			set
			{
				// Either value selects a show-dialog mode, so setting false while in a don't-show
				// mode switches to ShowDlg.
				MarketPosSyncDlgShowMode = value
					? EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlgAlways
					: EMarketPosSyncDlgShowMode.eMPSDSM_ShowDlg;
			}
		}

		/// <summary>
		/// Last don't-show choice; it starts as UseFlat, so turning the dialog off before any radio
		/// choice is made selects flat.
		/// </summary>
		private EMarketPosSyncDlgShowMode _eMPSDSM_DontShowDlg_Helper = EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseFlat;

		public bool IsAssignInitialMarketFlat
		{
			get
			{
				// The OR with the helper keeps the remembered radio button checked while a
				// show-dialog mode is active.
				return MarketPosSyncDlgShowMode == EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseFlat || _eMPSDSM_DontShowDlg_Helper == EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseFlat;
			}
			set
			{
				// Only true is acted on; a radio button is cleared when a sibling is set to true,
				// so false needs no handling.
				if (value)
				{
					MarketPosSyncDlgShowMode = EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseFlat;
				}
			}
		}

		public bool IsAssignInitialMarketSameAsChart
		{
			get
			{
				return MarketPosSyncDlgShowMode == EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseChartMP || _eMPSDSM_DontShowDlg_Helper == EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseChartMP;
			}
			set
			{
				if (value)
				{
					MarketPosSyncDlgShowMode = EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_UseChartMP;
				}
			}
		}

		public bool IsAssignInitialMarketActual
		{
			get
			{
				return MarketPosSyncDlgShowMode == EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_GetBrokerMP || _eMPSDSM_DontShowDlg_Helper == EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_GetBrokerMP;
			}
			set
			{
				if (value)
				{
					MarketPosSyncDlgShowMode = EMarketPosSyncDlgShowMode.eMPSDSM_DontShowDlg_GetBrokerMP;
				}
			}
		}
		#endregion
		#region member BrokerPlugins
		/// <summary>
		/// Plugin names offered for selection; Initialize replaces the contents with the list the
		/// broker settings return.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<string> BrokerPlugins { get; set; }
		private int _brokerPluginsSelected;
		/// <summary>
		/// Index into BrokerPlugins, announced together with IsBrokerPluginsSettingsEnabled because
		/// that getter sends the selected name to the broker.
		/// </summary>
		public int BrokerPluginsSelected
		{
			get { return _brokerPluginsSelected; }
			set
			{
				_brokerPluginsSelected = value;
				OnPropertyChanged<int>(() => BrokerPluginsSelected);
				OnPropertyChanged<bool>(() => IsBrokerPluginsSettingsEnabled);
			}
		}
		public bool IsBrokerPluginsEnabled
		{
			get
			{
				// Null or an empty list disables plugin selection, and SaveSettings then leaves
				// the system name alone.
				return BrokerPlugins != null && BrokerPlugins.Any();
			}
		}
		/// <summary>
		/// Reading this has effects: when plugins exist and a handler is available, it writes the
		/// selected name into the broker settings and queries the handler and the trading property.
		/// The result is true unless the list is empty or one of those calls throws.
		/// </summary>
		public bool IsBrokerPluginsSettingsEnabled
		{
			get
			{
				bool res = false;
				res = IsBrokerPluginsEnabled;
				if (res)
				{
					try
					{
						//set system name to broker plugin
						if (BrokerHandler != null)
						{
							// An index past the end of the list makes ElementAt throw, and the
							// catch below turns that into false.
							_brokerSettings.put_SystemName(BrokerPlugins.ElementAt(BrokerPluginsSelected));
							BrokerHandler.IsPluginHaveProperties();
							if (_autoTradingProperty != null)
							{
								_autoTradingProperty.IsPluginHaveSettings();
							}
						}
					}
					catch (Exception)
					{
						res = false;
					}
				}
				return res;
			}
		}
		#endregion


		private bool _isRepeat;
		public bool IsRepeat
		{
			get
			{
				return _isRepeat;
			}
			set
			{
				_isRepeat = value;
				OnPropertyChanged<bool>(() => IsRepeat);
			}
		}

		/// <summary>
		/// The setter does not re-announce IsRealTimeDataBroker; Initialize does that once at its
		/// end.
		/// </summary>
		private bool _isFromPortfolioSettings;
		public bool IsFromPortfolioSettings
		{
			get
			{
				return _isFromPortfolioSettings;
			}
			set
			{
				_isFromPortfolioSettings = value;
				OnPropertyChanged<bool>(() => IsFromPortfolioSettings);
			}
		}

		private bool _isDefault;
		public bool IsDefault
		{
			get
			{
				return _isDefault;
			}
			set
			{
				_isDefault = value;
				OnPropertyChanged<bool>(() => IsDefault);
			}
		}

		#region member _brokerSettings
		IBrokerSettings _brokerSettings { get; set; }

		#endregion
		#region member _autoTradingProperty
		IAutoTradingProperty _autoTradingProperty { get; set; }

		#endregion

		private IMCBrokerHandler _brokerHandler = null;
		/// <summary>
		/// Resolved lazily by casting the broker settings object and then cached. It stays null
		/// while no settings object is set or the object does not implement the handler interface,
		/// so the next read tries again.
		/// </summary>
		private IMCBrokerHandler BrokerHandler
		{
			get
			{
				if (_brokerHandler == null)
				{
					if (_brokerSettings != null)
					{
						_brokerHandler = _brokerSettings as IMCBrokerHandler;
					}
				}

				return _brokerHandler;
			}
		}

		/// <summary>
		/// Registry subkey passed to RegHelpers for the alert flag and the reject cap.
		/// </summary>
		private const string RegTraderServer = @"TraderServer";
		private const string RegMCCharting = @"MC\MCCharting";

		#region Sound
		/// <summary>
		/// Flag bits for the Windows PlaySound call, combined with bitwise OR; only SND_ASYNC and
		/// SND_FILENAME are used here.
		/// </summary>
		[Flags]
		public enum SoundFlags
		{
			SND_SYNC = 0x0000,
			SND_ASYNC = 0x0001,
			SND_NODEFAULT = 0x0002,
			SND_MEMORY = 0x0004,
			SND_LOOP = 0x0008,
			SND_NOSTOP = 0x0010,
			SND_PURGE = 0x0040,
			SND_APPLICATION = 0x0080,
			SND_NOWAIT = 0x02000,
			SND_ALIAS = 0x00010000,
			SND_ALIAS_ID = 0x00110000,
			SND_FILENAME = 0x00020000,
			SND_RESOURCE = 0x00040004,
		}

		/// <summary>
		/// Returns the number of waveform output devices; zero means there is nothing to play sound
		/// on.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("winmm.dll", SetLastError = true)]
		private static extern uint waveOutGetNumDevs();

		/// <summary>
		/// Plays a sound; with SND_FILENAME the string is treated as a file path.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("winmm.dll", SetLastError = true)]
		private static extern bool PlaySound(string pszSound, UIntPtr hmod, uint fdwSound);
		#endregion Sound


		#region Construction/Initialization
		/// <summary>
		/// Field initializers supply defaults first, then preInit replaces some of them with
		/// registry and device values.
		/// </summary>
		public AutoTradingSettingsVM() : base(null)
		{
			preInit();
		}

		private void preInit()
		{
			// Every ELimitOrdersEmulation value, used as the source for the limit emulation list.
			_eLimitOrdersEmulations = (myNS.ELimitOrdersEmulation[])Enum.GetValues(typeof(myNS.ELimitOrdersEmulation)).Cast<myNS.ELimitOrdersEmulation>().ToArray();
			// Initial list, used until Initialize replaces it with the broker's list.
			BrokerPlugins = new ObservableCollection<string> { "Interactive Brokers", //InteractiveBrokersPlugin
																"LMAX"       //LMAXPlugin
			};
			// At this point no broker settings are set, so the settings-enabled getter this setter
			// triggers does not reach any COM object.
			BrokerPluginsSelected = 0;
			OnPropertyChanged<bool>(() => IsBrokerPluginsEnabled);

			#region read values from registry

			//Read current reject value
			string regString = string.Empty;
			//reject alert window
			bool isShowAlertsVal = false;
			// Reads ShowAlerts under TraderServer\GlobalMessenger with "False" as the default;
			// text that does not parse as a bool leaves the flag false.
			RegHelpers.ReadRegistryString(string.Format(@"{0}\{1}", RegTraderServer, @"GlobalMessenger"), @"ShowAlerts", ref regString, Boolean.FalseString);
			bool.TryParse(regString, out isShowAlertsVal);
			IsShowAlerts = isShowAlertsVal;

			//AT playing wav files
			IsEnableAudio = waveOutGetNumDevs() != 0;
			// With no output device, sound playback is forced off, and Initialize and SaveSettings
			// skip the sound values so the stored ones stay untouched.
			if (!IsEnableAudio)
			{ 
				IsPlayAudio = false;  
			}

			//max reject
			UInt32 uRes = 100;
			RegHelpers.ReadRegistryString(RegTraderServer, "AT_MaxRejectsLimit", ref regString, "100");
			// If the text does not parse, RejectMaxCount keeps its default of 100; a stored
			// "250000" is capped to 99999.
			if (UInt32.TryParse(regString, out uRes))
			{
				if (uRes > 99999)
				{
					uRes = 99999;
				}
				RejectMaxCount = uRes;
			}

			#endregion
		}
		#endregion Initialization

		#region InitializeControls
		/// <summary>
		/// Must run before SaveSettings or ShowBrokerSettings, because those do nothing or find no
		/// handler until the broker settings are stored here.
		/// </summary>
		public void Initialize(ref IBrokerSettings brokerSettings, ref IAutoTradingProperty autoTradingProperty, bool isFromPortfolioSettings)
		{
			IsFromPortfolioSettings = isFromPortfolioSettings;
			_autoTradingProperty = autoTradingProperty;

			_brokerSettings = brokerSettings;

			int integerValue = 0;
			string stringValue = string.Empty;
			_brokerSettings.get_ConfirmWndShow(out integerValue);
			// The broker stores flags as integers; any positive value counts as on.
			IsConfirm = integerValue > 0;

			_brokerSettings.get_StatusWndShow(out integerValue);
			IsReport = integerValue > 0;

			_brokerSettings.get_OptimizeSendOrdersMode(ref integerValue);
			IsOptMode = integerValue > 0;

			_brokerSettings.get_CancelMarketOrders(ref integerValue);
			IsCancelMarket = integerValue > 0;

			UInt32 time = 0;
			_brokerSettings.get_CancelMarketTimeOut(ref time);
			// Example: a stored timeout of 30000 ms with cancel on gives 30 seconds; with cancel
			// off the seconds default to 40.
			CancelMarketSeconds = (uint)(IsCancelMarket ? time / 1000 : 40);
			IsCancelMarket = true;

			// Sound values are read only when an output device exists, matching the guard in
			// SaveSettings.
			if (IsEnableAudio)
			{
				_brokerSettings.get_PlaySound(out integerValue);
				IsPlayAudio = integerValue > 0;

				_brokerSettings.get_SoundFilePath(out stringValue);
				AudioPath = stringValue;

				_brokerSettings.get_RepeatSound(out integerValue);
				IsRepeat = integerValue > 0;
			}

			_brokerSettings.get_StopAT_If_not_Wait(ref integerValue);
			IsCantWaitStop = integerValue > 0;

			_brokerSettings.get_ATRejectLimit(ref time);
			// The value is unsigned, so this branch means zero, and the limit falls back to the
			// cap, for example 100.
			if (time <= 0)
			{
				RejectCount = RejectMaxCount;
			}
			else
			{
				// Example: a stored limit of 200 with a cap of 100 raises the cap to 200 and saves
				// it to the registry before RejectCount is set.
				if (time > RejectMaxCount)
				{
					RejectMaxCount = time;
					RegHelpers.SaveRegistryString(RegTraderServer, "AT_MaxRejectsLimit", RejectMaxCount.ToString());
				}
				RejectCount = time;
			}

			_brokerSettings.get_Emulate_Stop(ref time);
			// Stored emulation values are list indices, converted to enums by the Selected
			// setters.
			StopOrdersSelected = (int)time;

			_brokerSettings.get_Emulate_Stop_Limit(ref time);
			StopLimitOrdersSelected = (int)time;

			_brokerSettings.get_Emulate_Limit(ref time);
			LimitOrdersSelected = (int)time;

			_brokerSettings.get_ConvertLimitEntryToMarket(out integerValue);
			IsConvertUnexecEntryOrders = integerValue > 0;
			_brokerSettings.get_ConvertEntryInterval(out integerValue);
			ConvertUnexecEntryOrdersSeconds = integerValue;

			_brokerSettings.get_ConvertLimitExitToMarket(ref integerValue);
			IsConvertUnexecExitOrders = integerValue > 0;
			_brokerSettings.get_ConvertExitInterval(out integerValue);
			ConvertUnexecExitOrdersSeconds = integerValue;

			_brokerSettings.get_ConvertPartFillEntryToMarket(out integerValue);
			IsConvertPartialEntryOrders = integerValue > 0;
			_brokerSettings.get_ConvertPartFillEntryInterval(out integerValue);
			ConvertPartialEntryOrdersSeconds = integerValue;

			_brokerSettings.get_ConvertPartFillExitToMarket(ref integerValue);
			IsConvertPartialExitOrders = integerValue > 0;
			_brokerSettings.get_ConvertPartFillExitInterval(out integerValue);
			ConvertPartialExitOrdersSeconds = integerValue;

			_brokerSettings.get_RecalcOnMPChangeEvent(out integerValue);
			IsRecalcMarketPosChange = integerValue > 0;
			_brokerSettings.get_RecalcOnOrderFillEvent(out integerValue);
			IsRecalcOrderFilled = integerValue > 0;
			_brokerSettings.get_RecalcOnOrderRejectEvent(out integerValue);
			IsRecalcOrderRejected = integerValue > 0;

			_brokerSettings.get_IsRealTimeFromBroker(out integerValue);
			// Written straight to the field: the property setter would drop the value whenever the
			// sync flag or the portfolio flag is gating it.
			_isRealTimeDataBroker = integerValue > 0;

			_brokerSettings.get_SyncMode(out integerValue);
			IsModeSelectionConfirmationSynck = integerValue > 0;

			// Goes through the private setter so the helper fields follow the loaded mode; a value
			// equal to the current one causes no update.
			MarketPosSyncDlgShowMode = _brokerSettings.get_MarketPosSyncDlgMode();

			//Broker Plugins
			_brokerSettings.get_SystemName(out stringValue);
			// Reset before reloading; if no name in the list matches the stored system name, the
			// first entry stays selected.
			BrokerPluginsSelected = 0;
			object returned = null;
			_brokerSettings.GetSystemsList(out returned);
			BrokerPlugins.Clear();
			// Any other return type leaves the list empty, which disables plugin selection.
			if (returned != null && returned is string[])
			{
				foreach (var plug in returned as string[])
				{
					BrokerPlugins.Add(plug);
					// With duplicate names, the last match wins.
					if (stringValue == plug)
					{
						BrokerPluginsSelected = BrokerPlugins.Count - 1;
					}
				}
			}

			// These depend on values changed above through fields or list mutation, so they are
			// announced explicitly.
			OnPropertyChanged<bool>(() => IsRealTimeDataBroker);
			OnPropertyChanged<bool>(() => IsBrokerPluginsEnabled);
		}
		#endregion

		#region WriteSettings

		/// <summary>
		/// Does nothing before Initialize or after Dispose, because the settings reference is null
		/// then.
		/// </summary>
		public void SaveSettings()
		{
			if (_brokerSettings != null)
			{
				_brokerSettings.put_ConfirmWndShow(this.IsConfirm ? 1 : 0);
				_brokerSettings.put_StatusWndShow(this.IsReport ? 1 : 0);
				_brokerSettings.put_OptimizeSendOrdersMode(this.IsOptMode ? 1 : 0);
				_brokerSettings.put_CancelMarketOrders(this.IsCancelMarket ? 1 : 0);
				// Converted back to milliseconds, the unit read in Initialize.
				_brokerSettings.put_CancelMarketTimeOut(CancelMarketSeconds * 1000);

				if (IsEnableAudio)
				{
					_brokerSettings.put_PlaySound(this.IsPlayAudio ? 1 : 0);
					_brokerSettings.put_SoundFilePath(this.AudioPath);
					_brokerSettings.put_RepeatSound(this.IsRepeat ? 1 : 0);
				}

				_brokerSettings.put_StopAT_If_not_Wait(this.IsCantWaitStop ? 1 : 0);
				_brokerSettings.put_ATRejectLimit(this.RejectCount);

				_brokerSettings.put_Emulate_Stop((uint)StopOrdersSelected);
				_brokerSettings.put_Emulate_Stop_Limit((uint)StopLimitOrdersSelected);
				_brokerSettings.put_Emulate_Limit((uint)LimitOrdersSelected);

				_brokerSettings.put_ConvertLimitEntryToMarket(IsConvertUnexecEntryOrders ? 1 : 0);
				_brokerSettings.put_ConvertEntryInterval(ConvertUnexecEntryOrdersSeconds);

				_brokerSettings.put_ConvertLimitExitToMarket(IsConvertUnexecExitOrders ? 1 : 0);
				_brokerSettings.put_ConvertExitInterval(ConvertUnexecExitOrdersSeconds);

				_brokerSettings.put_ConvertPartFillEntryToMarket(IsConvertPartialEntryOrders ? 1 : 0);
				_brokerSettings.put_ConvertPartFillEntryInterval(ConvertPartialEntryOrdersSeconds);

				_brokerSettings.put_ConvertPartFillExitToMarket(IsConvertPartialExitOrders ? 1 : 0);
				_brokerSettings.put_ConvertPartFillExitInterval(ConvertPartialExitOrdersSeconds);

				_brokerSettings.put_RecalcOnMPChangeEvent(IsRecalcMarketPosChange ? 1 : 0);
				_brokerSettings.put_RecalcOnOrderFillEvent(IsRecalcOrderFilled ? 1 : 0);
				_brokerSettings.put_RecalcOnOrderRejectEvent(IsRecalcOrderRejected ? 1 : 0);

				// Uses the gated getter, so 0 is saved whenever sync mode is off or the page was
				// opened from portfolio settings.
				_brokerSettings.put_IsRealTimeFromBroker(IsRealTimeDataBroker ? 1 : 0);
				_brokerSettings.put_SyncMode(IsModeSelectionConfirmationSynck ? 1 : 0);
				_brokerSettings.put_MarketPosSyncDlgMode(this.MarketPosSyncDlgShowMode);

				if (IsBrokerPluginsEnabled)
				{
					// Stores the selected plugin's name as the system name.
					_brokerSettings.put_SystemName(BrokerPlugins.ElementAt(BrokerPluginsSelected));
				}
			}
		}

		#endregion

		#region ShowBrokerSettings
		public void ShowBrokerSettings(IntPtr hwnd)
		{
			// This check already pushes the selected name to the broker; the name is set again
			// below before the property window opens.
			if (IsBrokerPluginsSettingsEnabled)
			{
				//set system name to broker plugin
				if (BrokerHandler != null)
				{
					_brokerSettings.put_SystemName(BrokerPlugins.ElementAt(BrokerPluginsSelected));
					// The window handle is passed to the broker handler as an unsigned integer.
					BrokerHandler.ShowTraderProperty((uint)(int)hwnd);
				}
			}
		}
		#endregion

		#region Commands
		//Test Audio File Command
		public System.Windows.Input.ICommand TestFilePlayCommand
		{
			get
			{
				// Each read of this property creates a new command object.
				return new BaseCommand(() =>
				{
					try
					{
						if (IsAudioExist)
						{
							// Asynchronous playback returns at once, so the UI thread is not held
							// for the length of the sound.
							PlaySound(AudioPath, UIntPtr.Zero, (uint)(SoundFlags.SND_ASYNC | SoundFlags.SND_FILENAME));
						}
					}
					catch (Exception ex)
					{
						Trace.TraceError(ex.Message);
					}
				});
			}
		}

		//File for Audio setup
		public System.Windows.Input.ICommand GetFilePlayCommand
		{
			get
			{
				// The command parameter is the element that invoked it and is used to find the
				// owner window.
				return new BaseCommand((x) =>
				{
					Microsoft.Win32.OpenFileDialog cFileDlgAudio = new Microsoft.Win32.OpenFileDialog();
					// The dialog starts at the current file only when that file exists and is a
					// wave file.
					if (IsAudioExist)
					{
						cFileDlgAudio.FileName = AudioPath;
						cFileDlgAudio.InitialDirectory = System.IO.Path.GetDirectoryName(AudioPath);
					}
					cFileDlgAudio.Multiselect = false;
					cFileDlgAudio.Filter = "Wave files|*.wav";

					Window ownerWnd = null;
					// A parameter that is not a UI element leaves the owner null.
					if (x is UIElement)
					{
						ownerWnd = Window.GetWindow(x as UIElement);
					}

					bool? res = cFileDlgAudio.ShowDialog(ownerWnd);
					// ShowDialog returns a nullable bool; only an explicit true accepts the chosen
					// file.
					if (res.HasValue && res.Value)
					{
						AudioPath = cFileDlgAudio.FileName;
					}
				});
			}
		}

		public System.Windows.Input.ICommand SettingsBrokerPluginCommand
		{
			get
			{
				return new BaseCommand((x) =>
				{
					IntPtr frameHandle = IntPtr.Zero;
					// Converts the invoking element into a native window handle for the broker's
					// property window.
					UIHelper.GetHwndFromUI(x as UIElement, out frameHandle);
					ShowBrokerSettings(frameHandle);
				}
							   );
			}
		}
		#endregion


		#region Dispose

		public override void Dispose()
		{
			// References are released and cleared, so a later SaveSettings does nothing and
			// BrokerHandler resolves to null.
			COMUtils.ReleaseComRef(_brokerSettings);
			_brokerSettings = null;
			COMUtils.ReleaseComRef(_brokerHandler);
			_brokerHandler = null;
			COMUtils.ReleaseComRef(_autoTradingProperty);
			_autoTradingProperty = null;
		}

		#endregion
	}

}
