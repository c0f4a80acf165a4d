/*
 * Drives the dialog that creates a new package or edits the current one. In new mode the
 * constructor reads taxonomy versions from the application configuration and picks one; in edit
 * mode it copies the fields from the main view model's Package. Choosing a version loads its entry
 * points and builds a tree of NFO types, report types, report period types and report periods for
 * the chosen Year. Choosing a period in that tree, or editing its dates, fills StartDate, EndDate,
 * CurrentEntryPoint and XsdPointEntryName. Applying validates the folder, resolves clashes with
 * existing periods, then writes a new package file, or moves the XBRL instance's fact contexts to
 * the new period and saves.
 */
namespace XBRLConverter.ViewModel
{
	#region Using directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Input;

	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Command;

	using Microsoft.Practices.ServiceLocation;

	#endregion

	using TaxonomyReader;

	using XBRLConverter.Config;
	using XBRLConverter.Helpers;
	using XBRLConverter.Infrastructure;
	using XBRLConverter.Instance;
	using XBRLConverter.Log;
	using XBRLConverter.Model;
	using XBRLConverter.Services;
	using XBRLConverter.View;
	using XBRLConverter.Xbrl_Handle;

	using Logger = XBRLConverter.Log.Logger;

	/// <summary>
	/// This class contains properties that a View can data bind to.
	/// 
	/// </summary>
	public class PackageControlViewModel : ViewModelBase, IDataErrorInfo
	{
		#region Static and Constant Fields

		/// <summary>
		///   Перечень запрещенных символов для имени директории
		/// </summary>
		private static List<string> prohibitedSigns = new List<string>()
			{ "*", "|", "<", ">", "?", "/", "\"", ":", "\\" };

		/// <summary>
		///   Перечень запрещенных символов для путей директории
		/// </summary>
		private static List<string> prohibitedSignsForDirectoryPath = new List<string>()
			{ "*", "|", "<", ">", "?", "/", "\"" };

		#endregion

		#region Fields

		/// <summary>
		///   Имя пакета
		/// </summary>
		private string _packageName;

		/// <summary>
		///   Папка для сохранения
		/// </summary>
		private string _packageFolderPath;

		/// <summary>
		///   Дата начала
		/// </summary>
		private DateTime? _startDate;

		/// <summary>
		///   Дата окончания
		/// </summary>
		private DateTime? _endDate;

		/// <summary>
		///   Выбранная версия таксономии
		/// </summary>
		private string _version;

		/// <summary>
		///   Путь точки входа
		/// </summary>
		private string _xsdPointEntryName;

		/// <summary>
		///   ОГРН
		/// </summary>
		private string _ogrnValue;

		/// <summary>
		///   Год
		/// </summary>
		private int? _year;

		/// <summary>
		///   Общая дата
		/// </summary>
		private DateTime? _commonDate;

		/// <summary>
		///   Текущая точка входа
		/// </summary>
		private EntryPoint _currentEntryPoint = null;

		/// <summary>
		///   Точки входа
		/// </summary>
		private ObservableCollection<EntryPoint> _entryPoints;

		/// <summary>
		///   Точки входа для редактирования
		/// </summary>
		private EntryPoint _entryPointForEditPackage = null;

		/// <summary>
		///   Текущая выбранная версия таксономии
		/// </summary>
		private ItemListTaxomInfo _currentTaxonomInfo;

		/// <summary>
		///   Список версий таксономии
		/// </summary>
		private ObservableCollection<ItemListTaxomInfo> _taxomInfoList;

		/// <summary>
		///   Элемент управления список версий таксономии
		/// </summary>
		private bool _taxomInfoList_IsEnabled = true;

		/// <summary>
		///   Отмена
		/// </summary>
		private System.Action _rejectAction;

		/// <summary>
		///   Применить
		/// </summary>
		private System.Action _successAction;

		/// <summary>
		///   Применить
		/// </summary>
		private RelayCommand _applyPackageNameCommand;

		/// <summary>
		///   Отмена
		/// </summary>
		private RelayCommand _cancelPackageNameCommand;

		/// <summary>
		///   Выбрать директорию хранения
		/// </summary>
		private RelayCommand _selectedPackagePathFolderCommand;

		/// <summary>
		///   Выбрать точку входа XBRL
		/// </summary>
		private RelayCommand _selectedXsdPointEntryCommand;

		/// <summary>
		/// The _text composition event args_ name.
		/// </summary>
		private RelayCommand<TextCompositionEventArgs> _textCompositionEventArgs_Name;

		/// <summary>
		/// Directory of the executing assembly, used as the root for the Taxonomies and Config
		/// paths. It stays null until the constructor sets it, and LoadTreeEntryPoints does nothing
		/// while it is null.
		/// </summary>
		private string workFolder;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		///  Конструктор ViewModel
		/// </summary>
		public PackageControlViewModel(bool __isNew)
		{
			// Any exception during setup is logged and swallowed, so the view model can be left
			// only partly initialised.
			try
			{
				// Stored before any property assignment, because setters such as Year and
				// CurrentTaxonomInfo call into loading code.
				_isNew = __isNew;
				if (_isNew)
				{
					// Each assignment goes through its setter, so bindings and the error tooltips
					// are refreshed.
					PackageName = string.Empty;
					PackageFolderPath = string.Empty;
					StartDate = null;
					EndDate = null;
					// Set before Year, because the Year setter calls LoadTreeEntryPoints, which
					// needs workFolder.
					workFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


					// At this point CurrentTaxonomInfo is still null, so the Year setter clears
					// the dates but builds no tree yet.
					Year = DateTime.Now.Year;
					CurrentEntryPoint = null;
					EntryPoints = new ObservableCollection<EntryPoint>();
					// Assigning null runs GetEntryPointList's null branch, which empties
					// EntryPoints and clears CurrentEntryPoint.
					CurrentTaxonomInfo = null;
					TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
					// Picks the current version and assigns CurrentTaxonomInfo, which loads the
					// entry points and the period tree for the year set above.
					this.GetTaxonomyList();
					this.TaxomInfoList_IsEnabled = true;

					// The parent is resolved through the service locator and cast to the concrete
					// MainViewModel; with any other implementation the cast yields null and the
					// settings block is skipped.
					MainViewModel parentModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

					if (parentModel != null && parentModel.Settings != null)
					{
						// The folder always starts empty. The OGRN is prefilled from settings only
						// when the user chose to keep it.
						PackageFolderPath = "";
                        if (parentModel.Settings.IsSaveOGRN)
                            OgrnValue = parentModel.Settings.OgrnValue;


					}
				}
				else
				{
					// Edit mode: every field is taken from the package already open in the main
					// view model.
					MainViewModel parentModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

					if (parentModel != null && parentModel.Settings != null)
					{
						OgrnValue = parentModel.Package.OgrnValue;
						PackageName = parentModel.Package.Name;
						PackageFolderPath = parentModel.Package.PathForPackage;
						// _entryPointForEditPackage is set before the taxonomy list is loaded, so
						// LoadTreeEntryPoints narrows the tree to this package's entry point, and
						// GetEntryPointList keeps it instead of picking the first one.
						CurrentEntryPoint = _entryPointForEditPackage = parentModel.Package.EntryPoint;
						// The Year setter runs LoadTreeEntryPoints here, but it returns at once
						// because workFolder is not set until a few lines below.
						Year = parentModel.Package.CurrentContextPeriod.StartDate.Year;
						StartDate = parentModel.Package.CurrentContextPeriod.StartDate;
						EndDate = parentModel.Package.CurrentContextPeriod.EndDate;

						TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
						workFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

						// GetTaxonomyList first selects a default version, which loads a tree. The
						// next line replaces it with the package's own version, which loads again.
						// If no loaded version matches, CurrentTaxonomInfo becomes null.
						this.GetTaxonomyList();
						CurrentTaxonomInfo = TaxomInfoList.Where(f => f.Ver == parentModel.Package.Version).FirstOrDefault();
						// The version combo is locked in edit mode, so the package stays on its
						// taxonomy.
						TaxomInfoList_IsEnabled = false;
						// PathToXsd is appended to the combined version folder without a
						// separator, so whatever separator it begins with is kept as is.
						XsdPointEntryName = (Path.Combine(workFolder, "Taxonomies", parentModel.Package.Version + CurrentEntryPoint.PathToXsd));
						// Marks the period in the tree that matches the package's stored dates and
						// entry point.
						SetSelectedReportPeriod(ItemsNFOTypes, _entryPointForEditPackage.ReportPeriodType, parentModel.Package.CurrentContextPeriod.StartDate, parentModel.Package.CurrentContextPeriod.EndDate, CurrentEntryPoint.PathToXsd);
					}

					// The original folder is remembered so that Apply can copy the package's files
					// when the user picks a different folder.
					_oldDir = PackageFolderPath;
				}
			}
			catch (Exception ex)
			{
				Logger.Log.Error("PackageControlViewModel", ex);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Rebuilds ItemsNFOTypes from entry_point.xml in the Taxonomies\&lt;Version&gt; folder.
		/// First it syncs Version with the selected taxonomy. Each level is loaded through
		/// EntryPointLink. When editing, each level is filtered to ids built from the package's
		/// entry point: the NFO id is "NFOType_NFOTypeRus", and a report type id is ReportType if
		/// it already holds '#', otherwise the NFO id plus "#ReportTypeRus". Example with NFOType
		/// "a", NFOTypeRus "b" and ReportTypeRus "c": report type id "a_b#c".
		/// </summary>
		private void LoadTreeEntryPoints()
		{

			// Both a work folder and a selected taxonomy are required; otherwise the current tree
			// is left unchanged.
			if (workFolder == null
				|| CurrentTaxonomInfo == null)
				return;

			if (CurrentTaxonomInfo.Ver != Version)
				Version = CurrentTaxonomInfo.Ver;
			EntryPointLink _entryPointLink = new EntryPointLink()
			{
				PathEntryPointUnion_xml =
					workFolder + "\\Taxonomies\\" + Version + "\\entry_point.xml",
			};

			// In new mode every NFO type is shown. In edit mode only the one whose id matches the
			// package's entry point is shown.
			this.ItemsNFOTypes = new ObservableCollection<NFOType>
				(_entryPointForEditPackage == null ? _entryPointLink.GetNFOTypes() : _entryPointLink.GetNFOTypes().Where(f => f.Id == _entryPointForEditPackage.NFOType + "_" + _entryPointForEditPackage.NFOTypeRus));
			foreach (NFOType nfo in ItemsNFOTypes)
			{
				nfo.ReportTypes = new List<ReportType>(
				   _entryPointForEditPackage == null ? _entryPointLink.GetReportType(nfo) : _entryPointLink.GetReportType(nfo).Where(f => f.Id == (_entryPointForEditPackage.ReportType.Contains('#') ? _entryPointForEditPackage.ReportType : _entryPointForEditPackage.NFOType + "_" + _entryPointForEditPackage.NFOTypeRus + "#" + _entryPointForEditPackage.ReportTypeRus)));

				foreach (ReportType rt in nfo.ReportTypes)
				{
					// When editing, a period type is kept if its id equals the package's stored
					// ReportPeriodType (when that already holds '#'), or equals the composite id
					// extended with "#ReportPeriodType", for example "a_b#c#q". Any id ending in
					// "#mods" is also kept.
					rt.ReportPeriodTypes = new List<ReportPeriodType>(
						_entryPointForEditPackage == null ? _entryPointLink.GetReportPeriodType(nfo, rt) : _entryPointLink.GetReportPeriodType(nfo, rt).Where(f => f.Id == (_entryPointForEditPackage.ReportPeriodType.Contains('#') ? _entryPointForEditPackage.ReportPeriodType : _entryPointForEditPackage.NFOType + "_" + _entryPointForEditPackage.NFOTypeRus + "#" + _entryPointForEditPackage.ReportTypeRus + "#" + _entryPointForEditPackage.ReportPeriodType) || f.Id.EndsWith("#mods")));

					foreach (ReportPeriodType rpt in rt.ReportPeriodTypes)
					{
						// The periods are generated for the current Year, which is why a change of
						// Year rebuilds the whole tree.
						List<ReportPeriod> lrt = new List<ReportPeriod>(_entryPointLink.GetReportPeriod(rpt, this.Year));
						for (int i = 0; i < lrt.Count; i++)
						{
							ReportPeriod rp = lrt[i];
							// Detaching before attaching makes sure the handler is subscribed only
							// once, even if the same period objects come back on a later load.
							rp.PropertyChanged -= new PropertyChangedEventHandler(Rp_PropertyChanged);
							rp.PropertyChanged += new PropertyChangedEventHandler(Rp_PropertyChanged);
						}
						rpt.ReportPeriodes = lrt;
					}
				}
			}
		}

		/// <summary>
		///   Выбирает подразделение по его типу отчетного периода
		/// </summary>
		/// <param name="itemsNFOTypes"> itemnfootypes </param>
		/// <param name="reportPeriodType"> </param>
		/// <param name="startDate"> Дата старта </param>
		/// <param name="endDate"> Дата окончания </param>
		/// <param name="pathToXsd"> Путь до Xsd </param>
		private void SetSelectedReportPeriod(ObservableCollection<NFOType> itemsNFOTypes, string reportPeriodType, DateTime startDate, DateTime endDate, string pathToXsd)
		{
			// Both guards throw. In the constructor those exceptions end up in its catch block and
			// are logged.
			if (String.IsNullOrEmpty(reportPeriodType))
				throw new ArgumentNullException("reportPeriodType");
			if (itemsNFOTypes == null)
				throw new ArgumentNullException("itemsNFOTypes");

			foreach (NFOType t in ItemsNFOTypes)
			{
				foreach (ReportType rt in t.ReportTypes)
				{
					// Keeps the period types whose own EntryPoint points to pathToXsd, or whose
					// first ODS entry point for this period type does. Because && binds tighter
					// than ||, the first test is EntryPoint not null and path equal, taken as a
					// whole.
					foreach (ReportPeriodType rpt in rt.ReportPeriodTypes.Where(p => p.EntryPoint != null && p.EntryPoint.PathToXsd == pathToXsd || (p.OdsEntryPoints != null && p.OdsEntryPoints.FirstOrDefault(r => r.ReportPeriodType == reportPeriodType).PathToXsd == pathToXsd)))
					{
						// Выбираем подразделение по его типу отчетного периода
						if (rpt.Id.EndsWith("#" + reportPeriodType) || rpt.Id.EndsWith("#mods"))
							if (reportPeriodType.Equals("r")
								|| reportPeriodType.Equals("s")
								|| reportPeriodType.Equals("w"))
							{ // Выбран полугодовой отчет из send файла
								// For the r, s and w period types only the first period is
								// selected, and it takes the package's exact start and end dates
								// instead of its generated ones.
								ReportPeriod rp = rpt.ReportPeriodes.FirstOrDefault();
								if (rp != null)
								{
									rp.IsSelected = true;
									rp.StartDate = DateTime.MinValue;
									rp.EndDate = DateTime.MinValue;
									rp.StartDate = startDate;
									rp.EndDate = endDate;
								}
							}
							else
							{
								// For the other types the period whose end date equals the package
								// end is selected and all others are deselected. For example, with
								// quarterly periods ending in March, June, September and December
								// and a package ending in June, only the June quarter ends up
								// selected.
								foreach (ReportPeriod rp in rpt.ReportPeriodes)
								{
									if (rp.EndDate == endDate)
									{
										rp.IsSelected = true;
									}
									else
										rp.IsSelected = false;
								}
							}
					}
				}
			}
		}

		/// <summary>
		///   Общая дата
		/// </summary>
		public DateTime? CommonDate
		{
			get
			{
				return _commonDate;
			}
			set
			{
				// One date sets both StartDate and EndDate, giving a single-date period; assigning
				// null clears both.
				_commonDate = value;
				StartDate = EndDate = value;
				this.RaisePropertyChanged("CommonDate");
			}
		}

		/// <summary>
		///   Год периода
		/// </summary>
		public int? Year
		{
			get
			{
				return _year;
			}
			set
			{
				// The tree reloads only on a real change to a non-null year. Such a change also
				// nulls CommonDate, which clears StartDate and EndDate so no date from the old
				// year survives. Setting Year to null stores null but leaves the tree as it was.
				if (_year != value)
				{
					_year = value;
					if (_year != null)
					{
						this.CommonDate = null;
						LoadTreeEntryPoints();
					}
				}
				// Raised even when the value did not change, so the ErrorYear validation is
				// re-evaluated.
				this.RaisePropertyChanged("Year");
			}
		}

		/// <summary>
		/// Lets the view enable controls that need an entry point; CurrentEntryPoint's setter
		/// raises this property's change.
		/// </summary>
		public bool IsEntryPointNotEmpty
		{
			get
			{
				return CurrentEntryPoint != null;
			}
		}

		/// <summary>
		///   Gets or sets OGRN.
		/// </summary>
		public string OgrnValue
		{
			get
			{
				return _ogrnValue;
			}
			set
			{
				_ogrnValue = value;
				this.RaisePropertyChanged("OgrnValue");
			}
		}

		/// <summary>
		/// Holds the full path under the executable's directory. Apply strips that directory prefix
		/// before storing the path in the package.
		/// </summary>
		public string XsdPointEntryName
		{
			get
			{
				return _xsdPointEntryName;
			}
			set
			{
				_xsdPointEntryName = value;
				this.RaisePropertyChanged("XsdPointEntryName");
			}
		}

		public ItemListTaxomInfo CurrentTaxonomInfo
		{
			get
			{
				return _currentTaxonomInfo;
			}
			// No equality check: reassigning even the same item reloads the entry points and the
			// tree. Year is raised because its validation compares the year with the taxonomy's
			// validity dates. GetEntryPointList runs before LoadTreeEntryPoints so that
			// CurrentEntryPoint is already refreshed when the tree is built.
			set
			{
				_currentTaxonomInfo = value;
				this.RaisePropertyChanged("CurrentTaxonomInfo");
				this.RaisePropertyChanged("Year");
				this.GetEntryPointList();
				this.LoadTreeEntryPoints();

			}
		}
		public ObservableCollection<ItemListTaxomInfo> TaxomInfoList
		{  // Свойство для ComboBox
			get
			{
				return _taxomInfoList;
			}
			set
			{
				_taxomInfoList = value;
				this.RaisePropertyChanged("TaxomInfoList");
			}
		}
		/// <summary>
		/// The selected item_ report period.
		/// </summary>
		private object _selectedItem_ReportPeriod;

		/// <summary>
		/// Gets or sets the selected item_ report period.
		/// </summary>
		public object SelectedItem_ReportPeriod
		{
			get { return _selectedItem_ReportPeriod; }
			// Accepts a ReportPeriod, or a ReportPeriodType (its first period is used). For any
			// other selected object the stored selection changes but the dates and entry point
			// stay as they were.
			set
			{
				_selectedItem_ReportPeriod = value;
				ReportPeriod rp = null;

				if (_selectedItem_ReportPeriod is ReportPeriod)
					rp = (ReportPeriod)_selectedItem_ReportPeriod;
				else if (_selectedItem_ReportPeriod is ReportPeriodType)
					rp = ((ReportPeriodType)_selectedItem_ReportPeriod).ReportPeriodes.FirstOrDefault();

				if (rp != null)
				{
					// The handler is detached while the view model's fields are copied from rp and
					// attached again afterwards, which also leaves exactly one subscription on rp.
					rp.PropertyChanged -= new PropertyChangedEventHandler(Rp_PropertyChanged);
					this.StartDate = rp.StartDatePackage;
					this.EndDate = rp.EndDatePackage;
					this.CurrentEntryPoint = rp.EntryPoint;

					string _workFolder = Path.Combine(workFolder, "Taxonomies");

					// Needs a selected taxonomy; the path is rebuilt from it together with the
					// period's entry point.
					string _taxonomVersionPath = Path.Combine(_workFolder, CurrentTaxonomInfo.Ver);

					this.XsdPointEntryName = _taxonomVersionPath + CurrentEntryPoint.PathToXsd;
					rp.PropertyChanged += new PropertyChangedEventHandler(Rp_PropertyChanged);
				}
				this.RaisePropertyChanged("SelectedItem_ReportPeriod");
			}
		}

		/// <summary>
		/// Keeps the dialog's dates in step with a period edited in the tree. A change on a period
		/// that is not the current selection selects it, which copies its dates and entry point. A
		/// change on the selected period copies only the dates. When the selection is a
		/// ReportPeriodType, the Equals test fails and the edited period becomes the selection.
		/// </summary>
		private void Rp_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "StartDate")
			{
				ReportPeriod rp = null;

				if (sender is ReportPeriod)
					rp = (ReportPeriod)sender;

				if (rp != null)
				{
					if (!Object.Equals(_selectedItem_ReportPeriod, rp))
						this.SelectedItem_ReportPeriod = rp;
					else
					{
						this.StartDate = rp.StartDatePackage;
						this.EndDate = rp.EndDatePackage;
					}
				}
			}
			// An end-date change on the selected period updates only EndDate, so a StartDate set
			// earlier is kept.
			if (e.PropertyName == "EndDate")
			{
				ReportPeriod rp = null;

				if (sender is ReportPeriod)
					rp = (ReportPeriod)sender;

				if (rp != null)
				{
					if (!Object.Equals(_selectedItem_ReportPeriod, rp))
						this.SelectedItem_ReportPeriod = rp;
					else
						this.EndDate = rp.EndDatePackage;
				}
			}
		}

		/// <summary>
		///   Gets or sets CurrentEntryPoint.
		/// </summary>
		public EntryPoint CurrentEntryPoint
		{
			get
			{
				return _currentEntryPoint;
			}
			set
			{
				// Also raises IsEntryPointNotEmpty, which is computed from this field.
				_currentEntryPoint = value;
				this.RaisePropertyChanged("CurrentEntryPoint");
				this.RaisePropertyChanged("IsEntryPointNotEmpty");
			}
		}

		/// <summary>
		///   Gets or sets EntryPoints.
		/// </summary>
		public ObservableCollection<EntryPoint> EntryPoints
		{
			get
			{
				return _entryPoints;
			}
			set
			{
				_entryPoints = value;
				this.RaisePropertyChanged("EntryPoints");
				
			}
		}

		/// <summary>
		///   Gets or sets PackageName.
		/// </summary>
		public string PackageName
		{
			get
			{
				return _packageName;
			}
			set
			{
				// ErrorName and ErrorNameToolTip are computed from PackageName through the
				// indexer, so they are raised together with it. The Apply command's CanExecute
				// also reads ErrorName.
				_packageName = value;
				this.RaisePropertyChanged("PackageName");
				this.RaisePropertyChanged("ErrorName");
				this.RaisePropertyChanged("ErrorNameToolTip");
			}
		}

		/// <summary>
		///   Gets or sets PackageVersion.
		/// </summary>
		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				// Kept equal to CurrentTaxonomInfo.Ver by LoadTreeEntryPoints and used to build
				// the entry_point.xml path.
				_version = value;
				this.RaisePropertyChanged("Version");
			}
		}

		/// <summary>
		///   Gets or sets PackageFolderPath.
		/// </summary>
		public string PackageFolderPath
		{
			get
			{
				return _packageFolderPath;
			}
			set
			{
				// Raises the folder error and tooltip, which the indexer computes from this value.
				_packageFolderPath = value;
				this.RaisePropertyChanged("PackageFolderPath");
				this.RaisePropertyChanged("ErrorDirectory");
				this.RaisePropertyChanged("ErrorDirectoryToolTip");
			}
		}

		/// <summary>
		///   Gets or sets StartDate.
		/// </summary>
		public DateTime? StartDate
		{
			get
			{
				return _startDate;
			}
			set
			{
				_startDate = value;
				this.RaisePropertyChanged("StartDate");
			}
		}

		/// <summary>
		///   Gets or sets EndDate.
		/// </summary>
		public DateTime? EndDate
		{
			get
			{
				return _endDate;
			}
			set
			{
				_endDate = value;
				this.RaisePropertyChanged("EndDate");
			}
		}

		/// <summary>
		///   Отмена
		/// </summary>
		public System.Action RejectAction
		{
			get
			{
				return _rejectAction;
			}
			set
			{
				// Must be assigned by whoever hosts the dialog; CancelPackageNameCommandExecute
				// invokes it to close.
				_rejectAction = value;
				this.RaisePropertyChanged("RejectAction");
			}
		}

		/// <summary>
		///   Применить
		/// </summary>
		public System.Action SuccessAction
		{
			get
			{
				return _successAction;
			}
			set
			{
				// Must be assigned before Apply runs; ApplyPackageNameCommandExecute invokes it
				// without a null check once the package is saved.
				_successAction = value;
				this.RaisePropertyChanged("SuccessAction");
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		///   Выбор XSD-схемы
		/// </summary>
		public ICommand SelectedXsdPointEntryCommand
		{
			get
			{
				// Each command is created on first access and then reused.
				return _selectedXsdPointEntryCommand
					   ?? (_selectedXsdPointEntryCommand = new RelayCommand(SelectedXsdPointEntryCommandExecute));
			}
		}

		/// <summary>
		///   Выбор директории хранения
		/// </summary>
		public ICommand SelectedPackagePathFolderCommand
		{
			get
			{
				return _selectedPackagePathFolderCommand
					   ?? (_selectedPackagePathFolderCommand = new RelayCommand(SelectedPackagePathFolderCommandExecute));
			}
		}

		/// <summary>
		///   Применить
		/// </summary>
		public ICommand ApplyPackageNameCommand
		{
			get
			{
				// Apply is enabled only when name, folder, entry point, taxonomy and both dates
				// are set, the OGRN is non-blank and 13 or 15 characters long, and the name,
				// folder and year validations are all empty. The OGRN checksum in TestOgrnValue is
				// reported only through the indexer and is not part of this condition.
				return _applyPackageNameCommand
					   ?? (_applyPackageNameCommand =
						   new RelayCommand(ApplyPackageNameCommandExecute,
											() =>
												   !string.IsNullOrWhiteSpace(PackageName) &&
												   !string.IsNullOrWhiteSpace(PackageFolderPath) &&
												   CurrentEntryPoint != null && CurrentTaxonomInfo != null &&
												   StartDate.HasValue && EndDate.HasValue &&
												   !string.IsNullOrWhiteSpace(this.OgrnValue) &&
												   (this.OgrnValue.Length == 13 || this.OgrnValue.Length == 15) && String.IsNullOrEmpty(ErrorName) && String.IsNullOrEmpty(ErrorDirectory) && String.IsNullOrEmpty(ErrorYear)));
			}
		}

		/// <summary>
		///   Отмена
		/// </summary>
		public ICommand CancelPackageNameCommand
		{
			get
			{
				return _cancelPackageNameCommand
					   ?? (_cancelPackageNameCommand = new RelayCommand(CancelPackageNameCommandExecute));
			}
		}

		/// <summary>
		///   Ограничения для ввода символов
		/// </summary>
		public ICommand TextCompositionEventArgs_Name
		{
			get
			{
				return _textCompositionEventArgs_Name
					   ?? (_textCompositionEventArgs_Name =
						   new RelayCommand<TextCompositionEventArgs>(TextCompositionEventArgs_NameExecute));
			}
		}

		#endregion

		#region Methods

		/// <summary>
		///   Загрузка файла
		/// </summary>
		private void SelectedXsdPointEntryCommandExecute()
		{
			var dialog = new Microsoft.Win32.OpenFileDialog() { Filter = "Sheme (*.xsd)|*.xsd" };
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
			}
		}

		/// <summary>
		///   Ограничения для ввода символов
		/// </summary>
		/// <param name="e"> параметр </param>
		private void TextCompositionEventArgs_NameExecute(TextCompositionEventArgs e)
		{
			// Allows only Latin and Cyrillic letters (including ё), digits, space and underscore.
			// Comparison is on upper-cased text, so case does not matter. Input is blocked by
			// marking the event handled. A multi-character composition passes only if it occurs as
			// a contiguous run in this string, and empty text passes because IndexOf of an empty
			// string is 0.
			if ("qwertyuiopasdfghjklzxcvbnm1234567890ёйцукенгшщзхъэждлорпавыфячсмитьбю _"
			   .ToUpper().IndexOf(e.Text.ToUpper()) < 0)
			    e.Handled = true;
		}

        /// <summary>
        /// Создает список версий таксономии из файла
        /// </summary>
		void GetTaxonomyList()
		{
			// Reads the taxonomiesGroup/Taxonomies section from the executable's configuration
			// file. A missing section causes a NullReferenceException, which the constructor
			// catches.
			System.Configuration.Configuration _configuration =
				 System.Configuration.ConfigurationManager.OpenExeConfiguration(
				 System.Configuration.ConfigurationUserLevel.None
				 );

			TaxonomyDescriptionSection _taxonomyDescriptionSection =
			(TaxonomyDescriptionSection)_configuration.GetSection("taxonomiesGroup/Taxonomies");


            //Чтение таксономий из файла
			TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
			// Only taxonomies marked both loaded and complete are offered.
			foreach (TaxonomyDescription item in _taxonomyDescriptionSection.TaxonomyDescriptions)
			{
				if (item.IsLoaded && item.Complete)
				{
					var acc = new ItemListTaxomInfo()
					{
						Comment = item.Comments,
						EndDate = item.DateEnd,
						StartDate = item.DateBegin,
						Ver = item.Version.ToString(),
						LoadArhiv = false,
						Delivered = false
					};
					TaxomInfoList.Add(acc);
				}

			}

            //Установка текущей таксономии в зависимости дат действия таксономии, или если таксономия не установлена, то выбирается последняя версия
			var currentTaxonomyInfo = TaxomInfoList.OrderByDescending(x => x.StartDate).Where(x => !x.EndDate.HasValue).FirstOrDefault();

			if (currentTaxonomyInfo == null)
			{
				CurrentTaxonomInfo = TaxomInfoList.OrderByDescending(x => x.StartDate).FirstOrDefault();
			}
			else
			{
				// Assigning CurrentTaxonomInfo triggers GetEntryPointList and LoadTreeEntryPoints.
				CurrentTaxonomInfo = currentTaxonomyInfo;
			}

		}

        /// <summary>
        ///  Получает список точек входа из таксономии
        /// </summary>
		void GetEntryPointList()
		{
			// Loads the version's entry points from Taxonomies\<Ver>\META-INF\entry_point.xml as a
			// serialized HashSet<EntryPoint>. If the Taxonomies folder, the version folder or the
			// file is missing, EntryPoints and CurrentEntryPoint are left as they were.
			if (CurrentTaxonomInfo != null)
			{
				string _assemblyPath = Path.Combine(workFolder, "Config\\SaveHistoryTaxonom.xml");
				string _workFolder = Path.Combine(workFolder, "Taxonomies");
				string _taxonomVersionPath = Path.Combine(_workFolder, this.CurrentTaxonomInfo.Ver);
				string _file = Path.Combine(_taxonomVersionPath, @"META-INF\entry_point.xml");

				if (Directory.Exists(_workFolder))
				{
					if (Directory.Exists(_taxonomVersionPath))
					{
						if (File.Exists(_file))
						{
							System.Xml.Serialization.XmlSerializer serializer =
								new System.Xml.Serialization.XmlSerializer(typeof(HashSet<EntryPoint>));

							using (FileStream fs = new FileStream(_file, FileMode.Open, FileAccess.Read))
							{
								System.Xml.XmlReader xml = System.Xml.XmlReader.Create(fs);
								HashSet<EntryPoint> tmp2 = (HashSet<EntryPoint>)serializer.Deserialize(xml);
								// The list order follows the set's enumeration order.
								EntryPoints = new ObservableCollection<EntryPoint>(tmp2);
								// In new mode the first entry point becomes current; in edit mode
								// the package's entry point is kept.
								if (_entryPointForEditPackage == null)
									CurrentEntryPoint = EntryPoints.FirstOrDefault();

								if (CurrentEntryPoint != null)
								{
									XsdPointEntryName = _taxonomVersionPath + CurrentEntryPoint.PathToXsd;
									 
								}
							}
						}
					}
				}
			}
			else
			{
				// Without a taxonomy there are no entry points to choose from.
				EntryPoints = new ObservableCollection<EntryPoint>();
				CurrentEntryPoint = null;
			}
		}

		/// <summary>
		///   Процедура создания пакета
		/// </summary>
		private void ApplyPackageNameCommandExecute()
		{
			// Creates any missing folders first; if that fails nothing else happens and the dialog
			// stays open.
			if (ValidateFolder())
			{

				MainViewModel _parentModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

				// A missing parent or an empty schema path also leaves the dialog open without a
				// message.
				if (_parentModel != null && !String.IsNullOrWhiteSpace(XsdPointEntryName))
				{
                    //Проверка Path на корректность
					try
					{
						// Any exception from this check is reported as a bad folder path format
						// and stops the apply.
						DirectoryOperations.CheckExistsDirectory(PackageFolderPath, true);   
					}
					catch 
					{
						MessageBox.Show("Некорректный формат пути к папке хранения.");
						return;
					}
					
			
                    //Проверка папки на пустоту
					try
					{
						// A new package, or an edited one moved to another folder, needs a folder
						// without top-level files; subfolders are not checked. Exceptions raised
						// while checking are ignored and the apply continues.
						if (Directory.Exists(PackageFolderPath))
						{
							if ((!IsNew && _parentModel.Package.PathForPackage != PackageFolderPath) || IsNew)
							{
								string[] arrayFile = Directory.GetFiles(PackageFolderPath, "*.*");
								if (arrayFile.Count() > 0)
								{
									MessageBox.Show("Выбранный каталог содержит файлы. \r\nВыберите пустой каталог для пакета.",
										"Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
									return;
								}
							}
						}
					}
					catch (Exception)
					{
					}

					//Дата начала временного периода
					DateTime _currentContextPeriod_StartDate_Old = DateTime.MinValue;
                    //Дата начала дополнительного временного периода
					DateTime _currentAdditionalContextPeriod_StartDate_Old = DateTime.MinValue;
                    //Дата окончания временного периода
					DateTime _currentContextPeriod_EndDate_Old = DateTime.MinValue;
                    //Флаг отвечающий за выравнивание
					bool _flChangeValue = false;
                    //Старый период
					if (!IsNew)
					{
						if (_parentModel.Package.ContextPeriods != null)
						{
							// _fg means the new period does not start in January, so an additional
							// period from 1 January would be needed. Example: start in April and
							// end in June give an additional range from 1 January to that June
							// end.
							bool _fg = (StartDate != null)
										&&
										(EndDate != null)
										&& StartDate.Value.Month != 1;

							DateTime _startDate = _fg
													  ? new DateTime(StartDate.Value.Year, 1, 1)
													  : DateTime.MinValue;

							DateTime _endDate = _fg ? EndDate.Value : DateTime.MinValue;

							// Iterates over a copy because answering Yes deletes the period from
							// the package's collection. An existing period ending after the new
							// end date, one equal to the new period, or one equal to the
							// additional range each require the user to agree to deletion; No
							// aborts the whole apply.
							foreach (var contextPeriod in _parentModel.Package.ContextPeriods.ToList())
							{
								if (EndDate.Value < contextPeriod.EndDate)
								{
									if (MessageBox.Show(
										"В пакете уже существует предыдущий период с датой окончания больше заданного отчётного периода. \r\nВы хотите удалить все данные по этому предыдущему периоду?",
										"",
										MessageBoxButton.YesNo,
										MessageBoxImage.Question) == MessageBoxResult.Yes)
									{
										_parentModel.DeletePeriodToPackageWithMessageCommandExecute(
											contextPeriod.Name,
											true);
									}
									else
									{
										return;
									}
								}
								else if (contextPeriod.StartDate == StartDate && contextPeriod.EndDate == EndDate)
								{
									if (MessageBox.Show(
										"В пакете уже существует предыдущий период равный заданному отчётному периоду.\r\nВы хотите удалить все данные по этому предыдущему периоду?",
										"",
										MessageBoxButton.YesNo,
										MessageBoxImage.Question) == MessageBoxResult.Yes)
									{
										_parentModel.DeletePeriodToPackageWithMessageCommandExecute(
											contextPeriod.Name,
											true);
									}
									else
									{
										return;
									}
								}
								else if (_fg)
								{
									if (contextPeriod.StartDate == _startDate
										&& contextPeriod.EndDate == _endDate)
									{
										if (MessageBox.Show(
										   "В пакете уже существует предыдущий период равный дополнительному отчётному периоду.\r\nВы хотите удалить все данные по этому предыдущему периоду?",
										   "",
										   MessageBoxButton.YesNo,
										   MessageBoxImage.Question) == MessageBoxResult.Yes)
										{
											_parentModel.DeletePeriodToPackageWithMessageCommandExecute(
												contextPeriod.Name,
												true);
										}
										else
										{
											return;
										}
									}
								}
							}
							// The old dates are captured before the current period is overwritten,
							// so they can be restored on cancel and used to find the old contexts.
							_currentContextPeriod_StartDate_Old = _parentModel.Package.CurrentContextPeriod.StartDate;
							if (_parentModel.Package.CurrentAdditionalContextPeriod != null)
								_currentAdditionalContextPeriod_StartDate_Old = _parentModel.Package.CurrentAdditionalContextPeriod.StartDate;
							_currentContextPeriod_EndDate_Old = _parentModel.Package.CurrentContextPeriod.EndDate;

							_parentModel.Package.CurrentContextPeriod.StartDate = StartDate.Value;
							_parentModel.Package.CurrentContextPeriod.EndDate = EndDate.Value;
							_parentModel.Package.EndPeriod = EndDate.Value;

							//[UsagepackageTrue_04_051] Если у open пакета выбран период 1 января - {31 марта; 30 июня; 30 сентября} или 1
							//января - 31 декабря, то после нажатия на кнопку ОК открывается диалоговое окно «Внимание!», 
							//в котором предоставляется возможность выбора «оставить данные» и «удалить данные»:
							if (_parentModel.Package.CurrentContextPeriod.StartDate.Month == 1 &&
								_currentContextPeriod_StartDate_Old.Month > 1 &&
								_currentContextPeriod_StartDate_Old.Month < 12)
							{
								// Stays null unless the dialog closes with DialogResult true, so
								// closing the window any other way counts as cancel.
								bool? flForChange = null;

								WindowWithButtonHelp window = new WindowWithButtonHelp
								{
									ShowInTaskbar = true,
									Topmost = false,
									WindowState = WindowState.Normal,
									MaxWidth = 500,
									MaxHeight = 175,
									MinWidth = 500,
									MinHeight = 175,
									WindowStartupLocation = WindowStartupLocation.CenterScreen,
									Content =
										new SelectLossData(
										new SelectLossDataViewModel(CurrentEntryPoint.ReportPeriodType)),
									Title = @"Внимание!",
									SizeToContent = SizeToContent.Height
								};
								((System.Windows.Controls.UserControl)window.Content).HorizontalAlignment = HorizontalAlignment.Stretch;
								((System.Windows.Controls.UserControl)window.Content).VerticalAlignment = VerticalAlignment.Stretch;

								((SelectLossDataViewModel)((SelectLossData)(window.Content)).DataContext).IsCheckCurrentReportPeriod = true;

								((SelectLossDataViewModel)((SelectLossData)(window.Content)).DataContext).RejectAction = new System.Action(() =>
								{
									window.DialogResult = false;
									window.Close();
								});

								((SelectLossDataViewModel)((SelectLossData)(window.Content)).DataContext).SuccessAction = new System.Action(() =>
								{
									window.DialogResult = true;
									window.Close();
								});

								window.HelpAction = new System.Action(() =>
								{
									System.Windows.MessageBox.Show("Выберите период, за который хотите оставить введённые данные, и нажмите «Применить», или нажмите «Отмена».");
								});

								// The dialog is owned by whichever application window is active at
								// this moment.
								window.Owner = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>()
							   .SingleOrDefault(x => x.IsActive);

								bool? dialogResult = window.ShowDialog();

								if (dialogResult == true)
								{
									// IsCheckCurrentReportPeriod starts as true, so pressing Apply
									// without changing it keeps the current-period data
									// (_flChangeValue false).
									flForChange = ((SelectLossDataViewModel)((SelectLossData)(window.Content)).DataContext).IsCheckCurrentReportPeriod;
								}

								if (flForChange.HasValue)
								{
									if (flForChange.Value)
									{
										_flChangeValue = false;
									}
									else
									{
										_flChangeValue = true;
									}
								}
								else
								{
									// Cancel restores the period's start and end and aborts before
									// anything is saved.
									_parentModel.Package.CurrentContextPeriod.StartDate = _currentContextPeriod_StartDate_Old;
									_parentModel.Package.CurrentContextPeriod.EndDate = _currentContextPeriod_EndDate_Old;
									return;
								}
							}
						}
					}

					PackageModel _package = null;

					//Инициализация пакета
					if (IsNew)
					{
						// A new package starts with no files and takes its period from the dialog.
						_package = new PackageModel
										{
											Name = PackageName,
											CatalogPath = CurrentEntryPoint.PathCatalogXml,
											PathForPackage = PackageFolderPath,
											OgrnValue = OgrnValue,
										};
						_package.Files = new ObservableCollection<FileItem>();
						_package.CurrentContextPeriod.StartDate = StartDate.Value;
						_package.CurrentContextPeriod.EndDate = EndDate.Value;
						_package.EndPeriod = EndDate.Value;

					}
					else
					{
						// Editing reuses the open package object, so every change below applies to
						// it directly.
						_package = _parentModel.Package;

						try
						{

							// When the folder is unchanged the old package file is deleted before
							// it is saved again; when the folder changes the old file is left
							// where it was.
							if (_package.PathForPackage == this.PackageFolderPath)
							{
								File.Delete(_package.PackageFullName);
							}
							_package.PathForPackage = this.PackageFolderPath;
						}
						catch (Exception ex)
						{
							throw ex;
						}

					}

					// Quarterly and monthly reports starting in February through November also get
					// an additional period from 1 January of the start year to the chosen end.
					// Example: a July–September quarter gives an additional January–September
					// period. An existing additional period object is updated rather than
					// replaced.
					if (CurrentEntryPoint.ReportPeriodType == "q" || CurrentEntryPoint.ReportPeriodType == "m")
					{
						if (StartDate.Value.Month > 1 && StartDate.Value.Month < 12)
						{
							// Если выбранный пользователем период Начало > 1 января
							// 		и выбранный пользователем период Конец < 31 декабря,
							//		то необходимо создать два периода: основной и дополнительный 

							// Основной период отсчитывается от 1 января выбранного года, для этого и нужен дополнительный период

							_package.IsAdditionalPeriodNeeded = true;

							if (_package.CurrentAdditionalContextPeriod == null)
								_package.CurrentAdditionalContextPeriod = new ContextPeriod()
								{
									StartDate = new DateTime(StartDate.Value.Year, 1, 1),
									EndDate = EndDate.Value
								};
							else
							{
								_package.CurrentAdditionalContextPeriod.StartDate = new DateTime(StartDate.Value.Year, 1, 1);
								_package.CurrentAdditionalContextPeriod.EndDate = EndDate.Value;
							}
						}
						else
						{
							_package.IsAdditionalPeriodNeeded = false;
							_package.CurrentAdditionalContextPeriod = null;
						}
					}

					// Для годовых отчетов всегда делать "IsAdditionalPeriodNeeded" = false
					//
					// [UsageTask_04_056#13309]
					if (CurrentEntryPoint.ReportPeriodType == "y")
					{
						_package.IsAdditionalPeriodNeeded = false;
						_package.CurrentAdditionalContextPeriod = null;
					}
					_package.Name = PackageName;
					_package.CatalogPath = CurrentEntryPoint.PathCatalogXml;
					string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
					// Stores the schema path relative to the executable's directory by cutting off
					// that many leading characters. XsdPointEntryName was built from workFolder,
					// which is this same directory, so "<dir>\Taxonomies\..." becomes
					// "\Taxonomies\...".
					_package.XsdPointEntryName = XsdPointEntryName.Substring(path.Length);
					_package.OgrnValue = OgrnValue;
					_package.Version = CurrentTaxonomInfo.Ver;

					_package.EntryPoint = CurrentEntryPoint;

					// The folder and OGRN are written to settings whether or not the user chose to
					// keep the OGRN.
					_parentModel.Settings.LastFolderPacketPath = PackageFolderPath;
					_parentModel.Settings.OgrnValue = OgrnValue;

                    if(_package?.XBRLInstance != null)
                    {
                        var schemaRef = @"http:/" + _package?.EntryPoint?.PathToXsd.Replace(@"\","/");
                        _package.XBRLInstance.SchemaReference = new SchemaReference(@"simple", schemaRef);

                        _package.XBRLInstance.Entity = Xbrl_Handle.InstanceCreator.GetNewEntity(_package.OgrnValue);
                    }
					// The package is published to the main view model before saving; SavePackage
					// below works through it.
					_parentModel.Package = _package;

					if (IsNew)
					{
						// A new package is written out as XML at its full name; File.CreateText
						// overwrites any existing file there.
						using (TextWriter writer = File.CreateText(_package.PackageFullName))
						{
							System.Xml.Serialization.XmlSerializer serializer =
								new System.Xml.Serialization.XmlSerializer(typeof(PackageModel));
							serializer.Serialize(writer, _package);
						}
					}
					else
					{
						// Moves existing facts from contexts of the old period to contexts of the
						// new one, using the old dates captured above.
						ChangeContextFromValue(
							_parentModel.Package.XBRLInstance,
							_parentModel.Builder,
							_parentModel.Package.CurrentContextPeriod,
							_parentModel.Package.CurrentAdditionalContextPeriod,
							_currentContextPeriod_StartDate_Old,
							_currentAdditionalContextPeriod_StartDate_Old,
							_currentContextPeriod_EndDate_Old,
							CurrentEntryPoint.ReportPeriodType,
							_flChangeValue);

						// The package is marked as changed before SavePackage is called.
						_parentModel.Package.ChangesInTreeWereMade = true;
						_parentModel.SavePackage();

						// After a folder change, files listed in the package that exist in the old
						// folder are copied over. Files already present at the destination are
						// skipped, and the originals are not deleted.
						if (_oldDir != PackageFolderPath)
						{
							try
							{
								List<string> files = new List<string>();
								foreach (FileItem item in _parentModel.Package.Files)
								{
									if (!String.IsNullOrEmpty(item.Name))
									{
										string fileName = Path.Combine(_oldDir, item.Name);
										if (File.Exists(fileName))
											files.Add(fileName);
									}
								}
								string fName = "";
								foreach (string item in files)
								{
									fName = Path.GetFileName(item);
									string dest = Path.Combine(PackageFolderPath, fName);
									if (!File.Exists(dest))
										File.Copy(item, dest);
								}
							}
							catch (Exception ex)
							{
								throw ex;
							}
						}

					}
					// Lets the host close the dialog; this runs only when every step above
					// completed.
					SuccessAction.Invoke();
				}
			}
		}

		/// <summary>
		/// Returns true if the folder exists or can be created. The path is split on the directory
		/// separator, its first segment plus a separator must already exist, and each missing level
		/// below it is created in turn. Example: "D:\Packages\New" checks "D:\", then creates
		/// "D:\Packages" and "D:\Packages\New" as needed. Any failure shows a message and returns
		/// false.
		/// </summary>
		private bool ValidateFolder()
		{
			bool success = true;
			if (!Directory.Exists(this.PackageFolderPath))
			{
				try
				{
					string[] split = this.PackageFolderPath.Split(Path.DirectorySeparatorChar);
					string path = split[0] + Path.DirectorySeparatorChar;
					if (!Directory.Exists(path))
						throw new Exception();
					for (int i = 1; i < split.Length; i++)
					{
						path = Path.Combine(path, split[i]);
						if (!Directory.Exists(path))
						{
							Directory.CreateDirectory(path);
						}
					}
				}
				catch
				{
					MessageBox.Show(string.Format("Недопустимый путь размещения пакета [{0}]",
										this.PackageFolderPath), "Ошибка!", MessageBoxButton.OK,
										MessageBoxImage.Hand);
					success = false;
				}
			}
			return success;
		}


		/// <summary>
		/// Empties the values of every fact in the context; the context and the facts themselves
		/// stay in the instance.
		/// </summary>
		private void ClearFact(XBRLConverter.Instance.Instance _instance, XBRLConverter.Instance.Context _context)
		{

			var factOfContext = _instance.Facts.Where(f => f.Context == _context);

			foreach (XBRLConverter.Instance.Fact fact in factOfContext)
			{
				fact.Value = null;
			}
		}

		/// <summary>
		///   Переносит факты контекста на момент, предшествующий началу нового периода
		/// </summary>
		/// <param name="_instance"> </param>
		/// <param name="_builder"> </param>
		/// <param name="c"> </param>
		/// <param name="newContPeriod"> </param>
		private void ChangeFactOfContext(XBRLConverter.Instance.Instance _instance,
									   TreeViewTaxonomyBuilder _builder,
									   XBRLConverter.Instance.Context c,
									   ContextPeriod newContPeriod)
		{

			// Moves a context's facts to an instant one day before the new period starts; for a
			// period starting 1 January that is 31 December of the prior year. Only facts for
			// which the builder's tree check returns true are moved, and the others keep their
			// context. Requires changeContext to be initialised by ChangeContextFromValue.
			var factOfContext = _instance.Facts.Where(f => f.Context == c);
			foreach (XBRLConverter.Instance.Fact fact in factOfContext)
			{
				if (_builder.CheckExistanceInTreeWithoutFlag(
					fact,
					new List<string>(),
					fact.Context.Scenario == null ? ContextElement.Segment : ContextElement.Scenario,
					false,
					true,
					true))
				{
					// The moved facts get a cloned context. Equal clones are shared through
					// changeContext, so facts that move to the same instant end up on one context
					// object.
					XBRLConverter.Instance.Context cont = c.Clone();
					cont.Period.Instant = newContPeriod.StartDate.AddDays(-1d);
					var resutCont = changeContext.FirstOrDefault(f => f.Equals(cont));
					if (resutCont == null)
					{
						changeContext.Add(cont);
						resutCont = cont;
					}
					fact.Context = resutCont;
				}

			}

		}

		/// <summary>
		///   Переносит факты контекста на новый период или момент
		/// </summary>
		/// <param name="_instance"> </param>
		/// <param name="_builder"> </param>
		/// <param name="c"> </param>
		/// <param name="start"> </param>
		/// <param name="end"> </param>
		/// <param name="instant"> </param>
		private void ChangeFactOfContext(XBRLConverter.Instance.Instance _instance,
									   TreeViewTaxonomyBuilder _builder,
									   XBRLConverter.Instance.Context c,
									   DateTime start,
									   DateTime end,
									   DateTime instant)
		{
			// Moves every fact of the context, with no tree check. A non-MinValue instant makes
			// the new context an instant; otherwise it becomes a duration from start to end.
			var factOfContext = _instance.Facts.Where(f => f.Context == c);
			foreach (XBRLConverter.Instance.Fact fact in factOfContext)
			{
				XBRLConverter.Instance.Context cont = c.Clone();
				if (instant != DateTime.MinValue)
					cont.Period.Instant = instant;
				else
				{
					cont.Period.StartDate = start;
					cont.Period.EndDate = end;
				}
				var resutCont = changeContext.FirstOrDefault(f => f.Equals(cont));
				if (resutCont == null)
				{
					changeContext.Add(cont);
					resutCont = cont;
				}
				fact.Context = resutCont;

			}

		}
		/// <summary>
		/// Contexts created during one ChangeContextFromValue run; it is reset at the start of each
		/// run and merged into the instance at its end.
		/// </summary>
		List<XBRLConverter.Instance.Context> changeContext = null;

        /// <summary>
        /// Изменяет контексты фактов при смене отчетного периода пакета
        /// </summary>
        /// <param name="_instance"></param>
        /// <param name="_builder"></param>
        /// <param name="newContPeriod"></param>
        /// <param name="newContAdditionalPeriod"></param>
        /// <param name="_currentContextPeriod_StartDate_Old"></param>
        /// <param name="_currentAdditionalContextPeriod_StartDate_Old"></param>
        /// <param name="_currentContextPeriod_EndDate_Old"></param>
        /// <param name="_reportPeriodType"></param>
        /// <param name="_flChangeValue"></param>
        private void ChangeContextFromValue(XBRLConverter.Instance.Instance _instance, TreeViewTaxonomyBuilder _builder,
											ContextPeriod newContPeriod, 
											ContextPeriod newContAdditionalPeriod,
											DateTime _currentContextPeriod_StartDate_Old,
											DateTime _currentAdditionalContextPeriod_StartDate_Old,
											DateTime _currentContextPeriod_EndDate_Old,
											string _reportPeriodType,
											bool _flChangeValue)
		{
			// Iterates over a snapshot of the contexts. Each context is matched against the old
			// main duration, the old additional duration (old additional start to old end), an
			// instant at the old end, and instants one day before the old main or additional
			// start. Facts are then moved, cleared or left alone, depending on whether the old and
			// new packages have an additional period.
			changeContext = new List<XBRLConverter.Instance.Context>();
			var arrContext = _instance.Contexts.ToArray();
			foreach (XBRLConverter.Instance.Context c in arrContext)
			{
				// Если новый период не содержит доп. периода, а старый содержит
				if (_currentAdditionalContextPeriod_StartDate_Old != DateTime.MinValue &&
					newContAdditionalPeriod == null)
				{
					// The old package had an additional period and the new one does not. With
					// _flChangeValue true, the additional period's facts are kept: old main
					// duration facts are cleared and additional duration facts move to the new
					// period. Example: old main April–June and additional January–June, new period
					// January–June. The January–June facts become the new period's facts, and the
					// April–June ones are emptied.
					if (_flChangeValue)
					{
						if (c.Period.StartDate == _currentContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый основной период
						{
							ClearFact(_instance, c);
						}
						else if (c.Period.StartDate == _currentAdditionalContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый доп. период
						{
							ChangeFactOfContext(_instance, _builder, c, newContPeriod.StartDate, newContPeriod.EndDate, DateTime.MinValue);
						}
						else if (c.Period.Instant == _currentContextPeriod_EndDate_Old) // Старый основной период
						{
							ChangeFactOfContext(_instance, _builder, c, DateTime.MinValue, DateTime.MinValue, newContPeriod.EndDate);
						}
						else if (c.Period.Instant == _currentContextPeriod_StartDate_Old.AddDays(-1d)) // Старый основной период
						{
							var factOfContext = _instance.Facts.Where(f => f.Context == c);
							foreach (XBRLConverter.Instance.Fact fact in factOfContext)
							{
								if (_builder.CheckExistanceInTreeWithoutFlag(
									fact,
									new List<string>(),
									fact.Context.Scenario == null ? ContextElement.Segment : ContextElement.Scenario,
									false,
									true,
									true))
								{

									fact.Value = null;
								}
							}
						}
						else if (c.Period.Instant == _currentAdditionalContextPeriod_StartDate_Old.AddDays(-1d)) // Старый доп. период
						{
							ChangeFactOfContext(_instance, _builder, c, newContPeriod);
						}

					}
					else
					{

						// Here the main period's data is kept: main duration facts move to the new
						// period and the additional duration facts are cleared, mirroring the
						// branch above.
						if (c.Period.StartDate == _currentContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый основной период
						{
							ChangeFactOfContext(_instance, _builder, c, newContPeriod.StartDate, newContPeriod.EndDate, DateTime.MinValue);
						}
						else if (c.Period.StartDate == _currentAdditionalContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый доп. период
						{
							ClearFact(_instance, c);
						}
						else if (c.Period.Instant == _currentContextPeriod_EndDate_Old) // Старый основной период
						{
							ChangeFactOfContext(_instance, _builder, c, DateTime.MinValue, DateTime.MinValue, newContPeriod.EndDate);
						}
						else if (c.Period.Instant == _currentContextPeriod_StartDate_Old.AddDays(-1d)) // Старый основной период
						{
							ChangeFactOfContext(_instance, _builder, c, newContPeriod);
						}
						else if (c.Period.Instant == _currentAdditionalContextPeriod_StartDate_Old.AddDays(-1d)) // Старый доп. период
						{
							var factOfContext = _instance.Facts.Where(f => f.Context == c);
							foreach (XBRLConverter.Instance.Fact fact in factOfContext)
							{
								if (_builder.CheckExistanceInTreeWithoutFlag(
									fact,
									new List<string>(),
									fact.Context.Scenario == null ? ContextElement.Segment : ContextElement.Scenario,
									false,
									true,
									true))
								{

									fact.Value = null;
								}

							}

						}

					}
				}
				// Если и новый, и старый периоды содержат доп. период
				else if (_currentAdditionalContextPeriod_StartDate_Old != DateTime.MinValue && newContAdditionalPeriod != null)
				{
					// Both have an additional period: each old period's durations and preceding
					// instants move to the matching new period, and instants at the old end move
					// to the new end.
					if (c.Period.StartDate == _currentContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый основной период
					{
						ChangeFactOfContext(_instance, _builder, c, newContPeriod.StartDate, newContPeriod.EndDate, DateTime.MinValue);
					}
					else if (newContAdditionalPeriod != null && c.Period.StartDate == _currentAdditionalContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый доп. период
					{
						ChangeFactOfContext(_instance, _builder, c, newContAdditionalPeriod.StartDate, newContAdditionalPeriod.EndDate, DateTime.MinValue);
					}
					else if (c.Period.Instant == _currentContextPeriod_StartDate_Old.AddDays(-1d)) // Старый основной период
					{
						ChangeFactOfContext(_instance, _builder, c, newContPeriod);
					}
					else if (newContAdditionalPeriod != null && c.Period.Instant == _currentAdditionalContextPeriod_StartDate_Old.AddDays(-1d)) // Старый доп. период
					{
						ChangeFactOfContext(_instance, _builder, c, newContAdditionalPeriod);
					}
					else if (c.Period.Instant == _currentContextPeriod_EndDate_Old) // Старый основной период
					{
						ChangeFactOfContext(_instance, _builder, c, DateTime.MinValue, DateTime.MinValue, newContPeriod.EndDate);
					}

				}
				else
				{
					// The old package had no additional period, so only main-period contexts are
					// moved.
					if (c.Period.StartDate == _currentContextPeriod_StartDate_Old && c.Period.EndDate == _currentContextPeriod_EndDate_Old) // Старый основной период
					{
						ChangeFactOfContext(_instance, _builder, c, newContPeriod.StartDate, newContPeriod.EndDate, DateTime.MinValue);
					}
					else if (c.Period.Instant == _currentContextPeriod_StartDate_Old.AddDays(-1d))
					{
						ChangeFactOfContext(_instance, _builder, c, newContPeriod);
					}
					else if (c.Period.Instant == _currentContextPeriod_EndDate_Old)
					{
						ChangeFactOfContext(_instance, _builder, c, DateTime.MinValue, DateTime.MinValue, newContPeriod.EndDate);
					}
				}
			}
		   
			// Merges the new contexts into the instance. A context with no equal already in the
			// instance is added, and its facts are pointed at the returned stored object.
			// Otherwise facts whose context equals the existing one are pointed at that object.
			// Contexts left without facts are not removed here.
			foreach (XBRLConverter.Instance.Context c in changeContext)
			{
				var cOld = _instance.Contexts.FirstOrDefault(f1 => f1.Equals(c));
				if (cOld == null)
				{
					var cNew = _instance.Contexts.Add(c);
					var factCs = _instance.Facts.Where(f1 => f1.Context == c);
					foreach (var f1 in factCs)
					{
						f1.Context = cNew;
					}
				}
				else
				{
					var factCs = _instance.Facts.Where(f1 => f1.Context.Equals(cOld));
					foreach (var f1 in factCs)
						f1.Context = cOld;

				}
			}
		

		}


		/// <summary>
		///   Загрузка директории хранения пакета
		/// </summary>
		private void SelectedPackagePathFolderCommandExecute()
		{
			// The dialog starts in the current folder. If that is empty it starts in the parent of
			// the last package folder from configuration, since GetDirectoryName drops the last
			// segment. Errors reading the configuration are ignored.
			string path = PackageFolderPath;

			try
			{
				if (String.IsNullOrEmpty(path))
				{
					string packet = _config.GetConfigurationValue<string>("LastFolderPacketPath");
					if (!String.IsNullOrEmpty(packet))
					{
						path = System.IO.Path.GetDirectoryName(packet);
					}
				}
			}
			catch { }

			if (_dialog.FolderOpen(ref path, null))
			{
				PackageFolderPath = path;
			}
		}

		/// <summary>
		///   Отмена создания пакета
		/// </summary>
		private void CancelPackageNameCommandExecute()
		{
			try
			{
				// A missing RejectAction or an exception inside it is logged, not thrown.
				this.RejectAction.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Log.Error("CancelPackageNameCommandExecute", ex);
			}
		}

		/// <summary>
		///   Проверка OGRN на последний разряд
		/// </summary>
		/// <returns> Возвращает результат проверки ОГРН </returns>
		private string TestOgrnValue()
		{
			// Checks the OGRN control digit and returns an empty string when it passes. For 13
			// characters, the first 12 taken as a number modulo 11 must end in the 13th digit; for
			// 15 characters, the first 14 modulo 13 must end in the 15th. Example: leading digits
			// "000000000021" give 21 % 11 = 10, whose last digit 0 must be the 13th. Non-numeric
			// input makes Convert throw, and the exception text is returned as the message.
			try
			{
				if (this.OgrnValue.Length == 13)
				{
					Int64 ogrnResult = Convert.ToInt64(this.OgrnValue.Substring(0, 12)) % 11;
					if (ogrnResult.ToString().Substring(ogrnResult.ToString().Length - 1) != this.OgrnValue.Substring(12))
						return "Ошибка проверки ОГРН на последний разряд";
				}
				if (this.OgrnValue.Length == 15)
				{
					Int64 ogrnResult = Convert.ToInt64(this.OgrnValue.Substring(0, 14)) % 13;
					if (ogrnResult.ToString().Substring(ogrnResult.ToString().Length - 1) != this.OgrnValue.Substring(14))
						return "Ошибка проверки ОГРН на последний разряд";
				}
			}
			catch (Exception ex)
			{
				return "Ошибка проверки Ogrn" + "\r\n" + ex.ToString();
			}
			return "";
		}

		/// <summary>
		///   Свойства для ошибок в лейблах
		/// </summary>
		/// <param name="columnName"> </param>
		/// <returns> Возвращает сообщение об ошибке </returns>
		public string this[string columnName]
		{
			// Returns a message for the named property, or an empty string when it is valid or the
			// name is not handled. Within one property later checks overwrite earlier ones, except
			// that the blank checks return at once.
			get
			{
				string result = string.Empty;
				if (columnName == "PackageName")
				{
					if (string.IsNullOrWhiteSpace(this.PackageName))
						return "Название пакета не должно быть пустым.";

					// Reports only the first prohibited character found.
					foreach (string ch in prohibitedSigns)
						if (this.PackageName.Contains(ch))
						{
							result = "Название пакета содержит недопустимые символы: " + ch;
							break;
						}
				}

				if (columnName == "PackageFolderPath")
				{
					if (string.IsNullOrWhiteSpace(this.PackageFolderPath))
						return "Должен быть указан путь к директории хранения.";

					// Folder paths may contain ':' and '\', which the package name may not.
					foreach (string ch in prohibitedSignsForDirectoryPath)
						if (this.PackageFolderPath.Contains(ch))
						{
							result = "Путь к директории хранения пакета содержит недопустимые символы: " + ch;
							break;
						}
				}

				if (columnName == "XsdPointEntryName")
				{
					if (string.IsNullOrWhiteSpace(XsdPointEntryName))
						result = "Должен быть указан путь точки входа.";
				}

				if (columnName == "CurrentEntryPoint")
				{
					if (CurrentEntryPoint == null)
						result = "Должен быть выбрана точка входа";
				}

				if (columnName == "CurrentTaxonomInfo")
				{
					if (CurrentTaxonomInfo == null)
						result = "Должна быть выбрана версия таксономии.";
				}

				// Length is checked before the checksum, so TestOgrnValue only sees 13- or
				// 15-character values.
				if (columnName == "OgrnValue")
				{
					string answer = "";
					if (OgrnValue == null)
						result = "Должно быть выбрано ОГРН.";
					else if (OgrnValue.Length != 13 && OgrnValue.Length != 15)
					{
						result = "Поле ОГРН должно быть 13 или 15.";
					}
					else if ((answer = TestOgrnValue()) != "")
						result = answer;

				}
				if (columnName == "CommonDate")
				{
					// Dates are checked only for entry points whose period type file is r or s.
					if (CurrentEntryPoint != null && (CurrentEntryPoint.ReportPeriodTypeFile == "r" || CurrentEntryPoint.ReportPeriodTypeFile == "s"))
					{
						if (this.CommonDate == null)
							result = "Начальная дата не может быть пустой.";
						if (this.CommonDate != null && this.CommonDate < new DateTime(1900, 1, 1))
							result = "Окончание периода должно быть больше 1.1.1900";
						if (this.CommonDate != null && this.CommonDate > new DateTime(2150, 1, 1))
							result = "Окончание периода должно быть больше 1.1.2050";
					}
				}

				if (columnName == "Year")
				{
					// A year outside the taxonomy's validity is an error. For example, a taxonomy
					// valid from some year onward flags any earlier Year. A null taxonomy EndDate
					// makes the second comparison false, so open-ended versions are checked only
					// against their start.
					if (
						this.CurrentTaxonomInfo != null 
						&& (this.Year != null 
							&& (this.CurrentTaxonomInfo.StartDate > new DateTime(this.Year.Value, 12, 31) || this.CurrentTaxonomInfo.EndDate < new DateTime(this.Year.Value, 1, 1)))
							)
						result = "Данный период не актуален для выбранной версии таксономии.";
				}

				return result;
			}
		}

		/// <summary>
		///   Свойство для ошибок в лейблах
		/// </summary>
		public string Error
		{
			get
			{
				// No branch of the indexer matches an empty name, so this is always an empty
				// string.
				return this[string.Empty];
			}
		}

		/// <summary>
		///   Созает строку, в которой отображается ошибка наименования пакета
		///   или отображается сам пакет
		/// </summary>
		public string ErrorNameToolTip
		{
			get
			{
				// Shows the name error if there is one, otherwise the name itself.
				string result = this.ErrorName;
				if (string.IsNullOrEmpty(result))
					return this.PackageName;
				else
					return result;
			}
		}

		/// <summary>
		///   Создает строку, в которой отображается ошибка пути сохранения пакета
		///   или отображается сам путь сохранения пакета
		/// </summary>
		public string ErrorDirectoryToolTip
		{
			get
			{
				// Shows the folder error if there is one, otherwise the folder path itself.
				string result = this.ErrorDirectory;
				if (string.IsNullOrEmpty(result))
					return this.PackageFolderPath;
				else
					return result;
			}
		}

		/// <summary>
		///   Возвращает ошибку наименования пакета
		/// </summary>
		public string ErrorName
		{
			get
			{
				// Also read by the Apply command's CanExecute.
				return this["PackageName"];
			}
		}

		/// <summary>
		///   Возвращает ошибку пути директории хранения пакета
		/// </summary>
		public string ErrorDirectory
		{
			get
			{
				return this["PackageFolderPath"];
			}
		}

		/// <summary>
		///   Возвращает ошибку проставления года
		/// </summary>
		public string ErrorYear
		{
			get
			{
				return this["Year"];
			}
		}

		#endregion

		/// <summary>
		/// The _items nfo types.
		/// </summary>
		private ObservableCollection<NFOType> _itemsNFOTypes;
		/// <summary>
		/// Gets or sets the items nfo types.
		/// </summary>
		public ObservableCollection<NFOType> ItemsNFOTypes
		{
			get { return _itemsNFOTypes; }
			set
			{
				// Bound to the period tree; LoadTreeEntryPoints replaces the whole collection on
				// each load.
				this._itemsNFOTypes = value; this.RaisePropertyChanged(() => ItemsNFOTypes);
			}
		}

		/// <summary>
		/// The _items report types.
		/// </summary>
		private ObservableCollection<ReportType> _itemsReportTypes;
		/// <summary>
		/// Gets or sets the items report types.
		/// </summary>
		public ObservableCollection<ReportType> ItemsReportTypes
		{
			get { return _itemsReportTypes; }
			set
			{
				this._itemsReportTypes = value; this.RaisePropertyChanged(() => ItemsReportTypes);
			}
		}

		/// <summary>
		/// The _items report period types.
		/// </summary>
		private ObservableCollection<ReportPeriodType> _itemsReportPeriodTypes;
		/// <summary>
		/// Gets or sets the items report period types.
		/// </summary>
		internal ObservableCollection<ReportPeriodType> ItemsReportPeriodTypes
		{
			get { return _itemsReportPeriodTypes; }
			set
			{
				this._itemsReportPeriodTypes = value; this.RaisePropertyChanged(() => ItemsReportPeriodTypes);
			}
		}

		/// <summary>
		/// The is new.
		/// </summary>
		bool _isNew;
		/// <summary>
		/// Gets or sets a value indicating whether is new.
		/// </summary>
		public bool IsNew
		{
			// Set by the constructor; the setter raises no change notification.
			get { return _isNew; }
			set { _isNew = value; }
		}
		/// <summary>
		/// Set only in edit mode, and compared with PackageFolderPath after saving to decide
		/// whether files are copied.
		/// </summary>
		string _oldDir;

		/// <summary>
		/// Gets or sets a value indicating whether taxom info list_ is enabled.
		/// </summary>
		public bool TaxomInfoList_IsEnabled
		{
			get { return _taxomInfoList_IsEnabled; }
			// False in edit mode, so the taxonomy version cannot be changed there.
			set { _taxomInfoList_IsEnabled = value; this.RaisePropertyChanged(() => TaxomInfoList_IsEnabled); }
		}

		/// <summary>
		/// Local copy used when the main view model or its settings are unavailable.
		/// </summary>
		bool isSaveOGRN;

		/// <summary>
		/// Получает или задает значение, указывающее, сохранять ли ОГРН
		/// </summary>
		public bool IsSaveOGRN
		{
			// Reads the flag from the main settings on every access and falls back to the last
			// local value.
			get
			{

				MainViewModel parentModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

				if (parentModel != null && parentModel.Settings != null)
				{
					isSaveOGRN = parentModel.Settings.IsSaveOGRN;
				}
				
				return isSaveOGRN;
			}
			set
			{
				// Writes through to the main settings, which the new-package constructor consults
				// when prefilling the OGRN.
				isSaveOGRN = value;
				MainViewModel parentModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

				if (parentModel != null && parentModel.Settings != null)
				{
					parentModel.Settings.IsSaveOGRN = isSaveOGRN;
				}
				 
			}
		}

		/// <summary>
		/// The _config.
		/// </summary>
		protected IConfigurationService _config = ServiceLocator.Current.GetInstance<IConfigurationService>();
		/// <summary>
		/// The _dialog.
		/// </summary>
		protected IDialogService _dialog = ServiceLocator.Current.GetInstance<IDialogService>();
		/// <summary>
		/// The _mediator.
		/// </summary>
		protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();
		/// <summary>
		/// The _log.
		/// </summary>
		protected ILogService _log = ServiceLocator.Current.GetInstance<ILogService>();
		/// <summary>
		/// The _data.
		/// </summary>
		protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();
		/// <summary>
		/// The _help.
		/// </summary>
		protected IContextHelpService _help = ServiceLocator.Current.GetInstance<IContextHelpService>();

	}
}
