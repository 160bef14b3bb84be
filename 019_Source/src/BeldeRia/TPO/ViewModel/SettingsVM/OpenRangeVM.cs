/*
 * Backs the open-range tab of the TPO settings by mirroring an IStickElement. The constructor
 * copies the element's active flag, size, color, width and extension flag into properties, then
 * subscribes to its own PropertyChanged. From then on, any edit writes changed values back and
 * pushes them through the element's ISettingsRepository. Dispose unsubscribes and releases the COM
 * references.
 */
using BeldeRia.Properties;
using torlelio.interop;
using BrineLia;
using BrineLia;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using VisualLibrary.Controls.TabControlExt;
using BeldeRia.TPO.Interfaces;

namespace BeldeRia.TPO.ViewModel.SettingsVM
{
	public class OpenRangeVM: BaseViewModel, ITPOBaseItem, ITabControlLeft
	{
		private bool _isSelectedEnable = true;

		public bool IsSelectedEnable
		{
			get { return _isSelectedEnable; }
			private set { _isSelectedEnable = value; OnPropertyChanged(() => IsSelectedEnable); }
		}

		private bool _isSelected;

		public bool IsSelected
		{
			get { return _isSelected; }
			// Also raises IsEnabled, which reads and writes IsSelected.
			set { _isSelected = value; OnPropertyChanged(() => IsSelected); OnPropertyChanged(() => IsEnabled); }
		}

		private bool _isOpen;

		public bool IsOpen
		{
			get { return _isOpen; }
			set { _isOpen = value; OnPropertyChanged(() => IsOpen); }
		}

		public string Name
		{
			get { return BeldeRia.Properties.TPOResource.TAB_OR; }
		}

		private int _numOfMinutes = 60;

		public event ViewItem EventViewItem;

		/// <summary>
		/// Each read builds a new command that raises EventViewItem with this item.
		/// </summary>
		public ICommand ViewItemCommand
		{
			get
			{
				return new BaseCommand(() =>
					{
						if (EventViewItem != null)
						{
							EventViewItem(this);
						}
					});
			}
		}


		public bool IsEnabled 
		{ 
			get { return IsSelected; } 
			set { IsSelected = value; }
		}

		public int NumOfMinutes
		{
			get { return _numOfMinutes; }
			set { _numOfMinutes = value; OnPropertyChanged(() => NumOfMinutes); }
		}

		private bool _isLines;

		public bool IsLines
		{
			get { return _isLines; }
			set { _isLines = value; OnPropertyChanged(() => IsLines); }
		}

		private Color _oRColor = Colors.Red;

		public Color ORColor
		{
			get { return _oRColor; }
			set { _oRColor = value; OnPropertyChanged(() => ORColor); }
		}

		private int _sizeThickness = 1;

		public int SizeThickness
		{
			get { return _sizeThickness; }
			set { _sizeThickness = value; OnPropertyChanged(() => SizeThickness); }
		}

		private int[] _sizesThickness = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

		public int[] SizesThickness
		{
			get { return _sizesThickness; }
			set { _sizesThickness = value; OnPropertyChanged(() => SizesThickness); }
		}


		private IStickElement _orSettings { get; set; }
		private ISettingsRepository _settingsRepository;

		/// <summary>
		/// Casts the element to ISettingsRepository on first use and caches it; with no element it
		/// stays null, and a failed cast is retried on the next read.
		/// </summary>
		private ISettingsRepository SettingsRepository
		{
			get
			{
				if (_orSettings != null && _settingsRepository == null)
				{
					_settingsRepository = _orSettings as ISettingsRepository;
				}
				return _settingsRepository;
			}
		}

		/// <summary>
		/// isInit blocks SaveToContainer while fields load, and the handler is subscribed only
		/// afterwards, so loading never writes back; the stored color is read as BGR with opaque
		/// alpha.
		/// </summary>
		public OpenRangeVM(IStickElement orSettings = null)
		{
			isInit = true;
			_orSettings = orSettings;
			if (_orSettings != null)
			{
				IsSelected = _orSettings.Active;
				NumOfMinutes = _orSettings.size;
				ORColor = ColorHelper.IntToMediaColor(_orSettings.color, AlphaType.Opaque, ARGBScheme.BGR);
				SizeThickness = _orSettings.Width;
				IsLines = _orSettings.Extension.Active;

			}
			PropertyChanged += OpenRangeVM_PropertyChanged;
			isInit = false;
		}

		private bool isInit;

		void OpenRangeVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			SaveToContainer();
		}

		/// <summary>
		/// Copies only values that differ from the element, and copies color and width to the
		/// extension line too. For example, changing NumOfMinutes from 60 to 30 sets size to 30 and
		/// Push runs once, while setting a value equal to the stored one pushes nothing.
		/// </summary>
		private void SaveToContainer()
		{
			bool isChanged = false;
			if (_orSettings != null && !isInit)
			{
				if (_orSettings.Active != IsSelected) { _orSettings.Active = IsSelected; isChanged = true; }
				if (_orSettings.size != NumOfMinutes) { _orSettings.size = NumOfMinutes; isChanged = true; }
				if (_orSettings.color != ColorHelper.MediaColorToInt(ORColor, AlphaType.Set, ARGBScheme.BGR))
				{
					_orSettings.color = ColorHelper.MediaColorToInt(ORColor, AlphaType.Set, ARGBScheme.BGR);
					_orSettings.Extension.color = ColorHelper.MediaColorToInt(ORColor, AlphaType.Set, ARGBScheme.BGR);
					isChanged = true;
				}
				if ( _orSettings.Width != SizeThickness)
				{
					_orSettings.Width = SizeThickness;
					_orSettings.Extension.Width = SizeThickness;
					isChanged = true;
				}
				
				if (_orSettings.Extension.Active != IsLines) { _orSettings.Extension.Active = IsLines; isChanged = true;}
			}
			if (isChanged && SettingsRepository != null)
				SettingsRepository.Push();
		}

		public override void Dispose()
		{
			if (isPropertyChanged)
			{
				PropertyChanged -= OpenRangeVM_PropertyChanged;
			}
			// The repository is released separately only when it is a different reference from the
			// element, so one object is not released twice.
			if (!ReferenceEquals(_settingsRepository, _orSettings)) COMUtils.ReleaseComRef<ISettingsRepository>(_settingsRepository);
			COMUtils.ReleaseComRef<IStickElement>(_orSettings);
			_orSettings = null;
			_settingsRepository = null;
		}
	}
}
