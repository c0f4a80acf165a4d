/*
 * Manages the package's list of units. ProgrammConfigObj resolves the listUnits object from the
 * main view model's package, AddUnitCommand opens a modal dialog backed by this same instance and
 * adds the unit chosen there, and DelUnitComand removes the selected unit after the user confirms.
 * When the grid view exists, deletion is refused while the unit's measure is still in use. Before
 * removal, empty instance facts with that measure are dropped, and afterwards builder facts left
 * without a unit get the package unit that matches the builder's default. Two pairs of callbacks
 * let the commands close their windows: one pair for the list view, the Add pair for the add
 * dialog. The IDataErrorInfo members always return null.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using XBRLConverter.Log;
using XBRLConverter.Model;
using XBRLConverter.Xbrl_Handle;
using TaxonomyReaderApp;
using XBRLConverter.Infrastructure;
using XBRLConverter.Instance;
using System.ComponentModel;

namespace XBRLConverter.ViewModel
{
    public class ListUnitsViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// The plain pair serves the list view; the Add pair serves the add-unit dialog and is
        /// reassigned by AddUnitCommandExecute each time it opens that dialog.
        /// </summary>
        private Action _rejectAction;
        private Action _rejectActionAdd;
        private Action _successAction;
        private Action _successActionAdd;

        /// <summary>
        /// Each command is created by its getter on first read and reused afterwards.
        /// </summary>
        private RelayCommand _saveUnitsSelectCommand;
        private RelayCommand _addUnitCommand;
        private RelayCommand _delUnitComand;
        private RelayCommand _addUnit_Cancel_Command;
        private RelayCommand _addUnit_OK_Command;

        public ICommand SaveUnitsSelectCommand
        {
            get
            {
                return this._saveUnitsSelectCommand ?? (this._saveUnitsSelectCommand = new RelayCommand(this.SaveUnitsSelectCommandExecute));
            }
        }

        public ICommand DelUnitComand
        {
            get
            {
                return this._delUnitComand ?? (this._delUnitComand = new RelayCommand(this.DelUnitComandExecute));
            }
        }

        public ICommand AddUnitCommand
        {
            get
            {
                return this._addUnitCommand ?? (this._addUnitCommand = new RelayCommand(this.AddUnitCommandExecute));
            }
        }
        public ICommand AddUnit_Cancel_Command
        {
            get
            {
                return this._addUnit_Cancel_Command ?? (this._addUnit_Cancel_Command = new RelayCommand(this.AddUnit_Cancel_CommandExecute));
            }
        }

        private void AddUnit_Cancel_CommandExecute()
        {
            // Invokes the callback installed by AddUnitCommandExecute, which sets DialogResult to
            // false and closes the dialog.
            this.RejectActionAdd();
        }

        public ICommand AddUnit_OK_Command
        {
            get
            {
                // CanExecute is true only once a unit has been chosen in the add dialog, so OK is
                // disabled until then.
                return this._addUnit_OK_Command ?? (this._addUnit_OK_Command = new RelayCommand(this.AddUnit_OK_CommandExecute, () => UnitSelectInAdd != null));
            }
        }

        private void AddUnit_OK_CommandExecute()
        {
            // Invokes the callback installed by AddUnitCommandExecute, which sets DialogResult to
            // true; that true result is what triggers the add.
            this.SuccessActionAdd();
        }

        /// <summary>
        /// Returns true when u's measure is used by a builder fact whose value is non-null with
        /// non-empty text, or by any fact in the package instance whatever its value. Matching is
        /// by the Measure string, not by object identity. Without a MainViewModel it returns false.
        /// </summary>
        private bool ExistUnit(Unit u)
        {
            var vm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
            if (vm == null)
            {
                return false;
            }

            // For example, a builder fact with measure "iso4217:USD" and value "0" counts as a
            // use, while one whose value text is "" does not.
            var facts = vm.Builder.Facts.Values.Where(f =>
                f.Unit != null && f.Unit.Measure == u.Measure && f.Value != null && f.Value.Value != null &&
                f.Value.Value.ToString() != "");
            if (facts.Any())
                return true;

            bool exists = vm.Builder.Package.XBRLInstance.Facts.Any(f => f.Unit != null && f.Unit.Measure == u.Measure);
            if (exists)
                return true;

            return false;
        }

        /// <summary>
        /// Команда удаляющая единицу измерения
        /// </summary>
        private void DelUnitComandExecute()
        {
            // The command has no CanExecute, so this guard is what stops a delete with nothing
            // selected.
            if (this.UnitSelect == null)
                return;

            MessageBoxResult dialogResult = MessageBoxResult.Cancel;

            // Only Yes proceeds; No, Cancel or closing the box leaves the unit in place. The box
            // is owned by the active window, or by none if no window is active.
            dialogResult = MessageBox.Show(Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive),
                "Вы действительно хотите удалить единицу измерения \"" + this.UnitSelect.Id + "\"?", "Удаление единицы измерения",
                  MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            if (dialogResult == MessageBoxResult.Yes)
            {
                var gridTreeView = (ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel)?.GridTreeView;

                // The usage check runs only when the main view model exposes a GridTreeView;
                // otherwise deletion goes ahead without it.
                if (gridTreeView != null)
                {
                    #region Проверка на единицы измерения, используемые в данных.

                    if (this.ExistUnit(this.UnitSelect))
                    {
                        MessageBox.Show("Нельзя удалить единицу измерения, используемую в данных.", "Ошибка",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    #endregion Проверка на единицы измерения, используемые в данных.
                }

                var unitSelectStr = UnitSelect.Measure;
                var MainViewModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

                // ToList collects the matches first, because the loop below removes items from the
                // same Facts collection the query reads. Only facts with a null or empty value and
                // this measure are collected.
                var factsToRemove = MainViewModel.Package.XBRLInstance.Facts
                    .Where(f => string.IsNullOrEmpty(f.Value) && f.Unit?.Measure == unitSelectStr)
                    .ToList();
                foreach (var factToRemove in factsToRemove)
                {
                    var index = MainViewModel.Package.XBRLInstance.Facts.IndexOf(factToRemove);
                    MainViewModel.Package.XBRLInstance.Facts.RemoveAt(index);

                    // Builder value objects that still point at the removed instance fact have
                    // that link cleared, so none keeps a reference to a fact no longer in the
                    // instance.
                    var fromValues = MainViewModel.Builder.FactValueObjects
                      .Where(vc => vc.Value.FactFromInstance == factToRemove).ToList();

                    foreach (var vc in fromValues)
                    {
                        vc.Value.FactFromInstance = null;
                    }
                }

                // This is the same UnitsGo call the add path makes, but with false as the second
                // argument.
                ProgrammConfigObj.UnitsGo(UnitSelect, false, false);

                // Walks the builder facts by index with ElementAt. Each fact whose Unit is null
                // gets the package unit whose Measure equals the builder's DefaultUnit, or stays
                // null if the package has no such unit.
                for (int indFact = 0;
                    indFact < MainViewModel.Builder.Facts.Count();
                    indFact++)
                {
                    if (MainViewModel.Builder.Facts.ElementAt(indFact).Value != null)
                    {
                        FactValue fact = MainViewModel.Builder.Facts.ElementAt(indFact).Value;

                        if ((fact.Unit == null))
                        {
                            fact.Unit = MainViewModel.Package.Units.FirstOrDefault(x => x.Measure == MainViewModel.Builder.DefaultUnit.Measure);
                        }
                    }
                }


                // Flags the package as changed on the main view model.
                MainViewModel.SetChangesInPackageWereMade(true);
            }
        }

        private Unit _unitSelect;

        /// <summary>
        /// The unit selected in the list view, which is the unit the delete command acts on. The
        /// setter raises a change event even when the value is unchanged.
        /// </summary>
        public Unit UnitSelect
        {
            get
            {
                return this._unitSelect;
            }

            set
            {
                this._unitSelect = value;
                this.RaisePropertyChanged("UnitSelect");
            }
        }

        private Unit _unitSelectInAdd;

        /// <summary>
        /// The unit chosen in the add dialog. It gates AddUnit_OK_Command, and the add path passes
        /// it to UnitsGo once the dialog returns true.
        /// </summary>
        public Unit UnitSelectInAdd
        {
            get
            {
                return this._unitSelectInAdd;
            }

            set
            {
                this._unitSelectInAdd = value;
                this.RaisePropertyChanged("UnitSelectInAdd");
            }
        }

        private listUnits _programmConfigObj;

        /// <summary>
        /// Returns the cached object when there is one. Otherwise, if a package is present, it
        /// caches and returns Package.ListUnits. If there is no package, it returns
        /// listUnits.LoadObj(null) without caching it, so that call repeats on every read until a
        /// package exists. The setter replaces the cached object directly.
        /// </summary>
        public listUnits ProgrammConfigObj
        {
            get
            {
                var MainViewModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

                return this._programmConfigObj ??
                    (MainViewModel.Package == null ? listUnits.LoadObj(MainViewModel.Package) : (this._programmConfigObj = MainViewModel.Package.ListUnits));
            }

            set
            {
                this._programmConfigObj = value;
            }
        }

        private void LoadCurrency()
        {
            var path = Assembly.GetExecutingAssembly().Location;
            var xsdUnits = Path.Combine(Path.GetDirectoryName(path), "Config", "currency.txt");
            string unit;
            using (var reader = new StreamReader(xsdUnits))
            {
                while ((unit = reader.ReadLine()) != null)
                    ProgrammConfigObj.ListUnitsAll.Add(new Unit(unit, string.Format("iso4217:{0}", unit.ToUpper())));
            }
        }

        private void AddUnitCommandExecute()
        {
            try
            {
                // The content view gets this same instance as its DataContext, so the
                // UnitSelectInAdd picked in the dialog is the value read below after ShowDialog
                // returns.
                var dialog = new WindowWithButtonHelp()
                {
                    ShowInTaskbar = true,
                    Topmost = false,
                    WindowState = WindowState.Normal,
                    Width = 300,
                    Height = 360,
                    MinWidth = 300,
                    MinHeight = 360,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = new View.AddUnitInList(this),
                    Title = "Добавление единицы измерения",
                };
                (dialog.Content as System.Windows.Controls.UserControl).HorizontalAlignment = HorizontalAlignment.Stretch;
                (dialog.Content as System.Windows.Controls.UserControl).VerticalAlignment = VerticalAlignment.Stretch;
                ((ListUnitsViewModel)(dialog.Content as System.Windows.Controls.UserControl).DataContext).RejectActionAdd = new Action(() =>
                {
                    // Setting DialogResult on a modal window ends ShowDialog with that value;
                    // Close follows.
                    dialog.DialogResult = false;
                    dialog.Close();
                });
                ((ListUnitsViewModel)(dialog.Content as System.Windows.Controls.UserControl).DataContext).SuccessActionAdd = new Action(() =>
                {
                    dialog.DialogResult = true;
                    dialog.Close();
                });
                // The dialog is owned by the active window, so it stays above that window; with no
                // active window it has no owner.
                dialog.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                dialog.HelpAction = () =>
                {
                    MessageBox.Show("Форма предназначена для добавления новой единицы измерения к списку используемых в системе.\r\n" +
                    "Для добавления следует выбрать единицу измерения из списка и нажать кнопку «Добавить».",
                    "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
                };
                // Only a true result adds the unit, and in this method only SuccessActionAdd sets
                // true. Cancel and the title-bar close button both give false.
                if (dialog.ShowDialog() == true)
                {
                    /////// Добавляем единицу измерения в список единиц измерения. 
                    ProgrammConfigObj.UnitsGo(this.UnitSelectInAdd, true, false);

                    var viewModel = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
                    // The null-conditional call skips the change flag when no MainViewModel is
                    // registered.
                    viewModel?.SetChangesInPackageWereMade(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one from UnitsGo, shows a generic message and is
                // logged with the full exception.
                MessageBox.Show("Ошибка при добавлении новой единицы измерения.",
                       "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);

                Logger.Log.Error("Ошибка при добавлении новой единицы измерения.", ex);
            }
        }

        private void CancelPackageNameCommandExecute()
        {
            try
            {
                this.RejectAction();
            }
            catch (Exception exception)
            {
                Logger.Log.Error("CancelPackageNameCommandExecute", exception);
            }
        }

        /// <summary>
        /// Метод, выполняемый при закрытии вью.
        /// </summary>
        public Action RejectAction
        {
            get
            {
                return this._rejectAction;
            }

            set
            {
                this._rejectAction = value;
                this.RaisePropertyChanged("RejectAction");
            }
        }

        /// <summary>
        /// Метод, выполняемый при закрытии вью.
        /// </summary>
        public Action RejectActionAdd
        {
            get
            {
                return this._rejectActionAdd;
            }

            set
            {
                this._rejectActionAdd = value;
                this.RaisePropertyChanged("RejectActionAdd");
            }
        }

        /// <summary>
        /// Метод, выполняемый при успешном применении настроек (закрытии диалога).
        /// </summary>
        public Action SuccessAction
        {
            get
            {
                return this._successAction;
            }

            set
            {
                this._successAction = value;
                this.RaisePropertyChanged("SuccessAction");
            }
        }

        /// <summary>
        /// Метод, выполняемый при успешном применении настроек (закрытии диалога).
        /// </summary>
        public Action SuccessActionAdd
        {
            get
            {
                return this._successActionAdd;
            }

            set
            {
                this._successActionAdd = value;
                this.RaisePropertyChanged("SuccessActionAdd");
            }
        }

        /// <summary>
        /// Применяет выбранные настройки отображения
        /// </summary>
        private void SaveUnitsSelectCommandExecute()
        {
            // SuccessAction is invoked with no null check, so the host must assign it before this
            // command runs; the callback decides what applying means.
            this.SuccessAction();
        }

        /// <summary>
        /// Returns null for every property, so bindings that use ValidatesOnDataErrors never see a
        /// validation error from this object.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The object-level error text is likewise always null.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }
    }
}
