/*
 * Decides when unit and decimal editing of the selected table cells is allowed, pastes clipboard
 * text into table or tree cells, and drives the chain of tree role, cube and item selection in the
 * main window view model. The Can* properties and the command predicates read the package open
 * mode, SelectedTable, SelectedTableValues, TableSelectedUnit and TableDecimals. Each command is
 * built once, cached in its backing field, and runs its handler through _uex.Invoke. The paste
 * methods split tab-separated text into a grid, write each value into an editable cell, and
 * restore the old value when validation fails. Setting SelectedTreeRole rebuilds TreeCubes and
 * selects the first cube, and selecting a cube loads TreeItems.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HanumanInstitute.MvvmDialogs;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using XbrlConverter.Model;
using XbrlConverter.App.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using XbrlConverter.Model.Tree;
using Avalonia.Controls;
using XbrlConverter.App.UIDialogs.EditPeriodsDlg;
using XbrlConverter.Instance;
using CsvHelper.Configuration;
using System.Globalization;
using CsvHelper;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using NPOI.POIFS.Crypt.Dsig;
using Avalonia;
using HanumanInstitute.MvvmDialogs.Avalonia.MessageBox;
using Avalonia.Media;
using Avalonia.Threading;
using HanumanInstitute.MvvmDialogs.Avalonia;
using XbrlConverter.App.UIDialogs.SettingsDlg;
using CommunityToolkit.Mvvm.Input;

namespace XbrlConverter.App.ViewModels
{
    /// <summary>
    /// Модель представления главного окна.
    /// </summary>
    public sealed partial class MainViewModel : XbrlConverterBaseViewModel
        ,ICloseable,IViewClosing
        ,IRecipient<PackageLoadedMessage>,IRecipient<PackageModifiedMessage>,IRecipient<InstanceCreatedMessage>
        ,IRecipient<InstanceSavedMessage>,IRecipient<InstanceLoadedMessage>,IRecipient<PackageSetNullMessage>,IRecipient<TaxonomyInfoLoadedMessage>
        ,IRecipient<BusyStatusChangedMessage>,IRecipient<TreePeriodCreatedMessage>,IRecipient<TreePeriodDeletedMessage>,IRecipient<TreePeriodChangedMessage>
        ,IRecipient<OpenDimensionMemberCreatedMessage>,IRecipient<OpenDimensionMemberDeletedMessage>,IRecipient<DataFileLoadedMessage>
        ,IRecipient<TableFilterRejectedMessage>,IRecipient<TableFilterAppliedMessage>,IRecipient<TableReportSelectedMessage>
        ,IRecipient<AxisZSelectedMessage>,IRecipient<PeriodParametersChangedMessage>,IRecipient<TableTupleDeletedMessage>
        ,IRecipient<TableTupleCreatedMessage>,IRecipient<TableCellValueChangedMessage>,IRecipient<UserEnterModeChangedMessage>
        ,IRecipient<TreeFilterAppliedMessage>,IRecipient<CustomFilterChangedMessage>,IRecipient<DefaultFilterChangedMessage>
        ,IRecipient<TreePeriodVisibleChangedMessage>,IRecipient<TreeItemExpandChangedMessage> ,IRecipient<OpenDimensionMemberChangedMessage>
        {
        /// <summary>
        /// Возвращает значение, определяющее, доступно ли изменение
        /// количества знаков после точки.
        /// </summary>
        public bool CanChangeDecimals
        {
            // Returns false unless the package is open in package mode and a table is selected.
            // With zero or several selected values it returns true without looking at any cell.
            // With exactly one selected value it returns that cell's own CanChangeDecimals. For
            // example, three selected cells give true, and one selected item that is not an
            // ITableCellValue gives false.
            get
            {
                // No data, no package or any other open mode falls through to the final false.
                if (_data?.Package?.OpenMode == OpenModeEnum.package)
                {
                    if (SelectedTable != null)
                    {
                        if (SelectedTableValues.Count == 1)
                        {
                            if (SelectedTableValues.Count == 1)
                            {
                                // The as cast yields null for items that are not ITableCellValue,
                                // and ?? false turns that null into false.
                                if ((SelectedTableValues.FirstOrDefault() as ITableCellValue)?.CanChangeDecimals ?? false)
                                    return true;
                                else
                                    return false;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A Count of 0 also lands here, so an empty selection counts as
                            // editable.
                            return true;
                        }

                    }
                }
                return false;

            }
        }

        /// <summary>
        /// Возвращает значение, определяющее, доступно ли изменение
        /// единицы измерения.
        /// </summary>
        public bool CanChangeUnit
        {
            // Uses the same package-mode and selected-table gate as CanChangeDecimals. For exactly
            // one selected value it also rejects the xbrli:pure and xbrli:share measures. If that
            // cell carries a UnitConstraint, the result is true only when the constraint's measure
            // differs from the selected unit's measure. For example, a constraint measure equal to
            // TableSelectedUnit.Measure gives false, and a cell with no constraint gives true.
            get
            {
                if (_data?.Package?.OpenMode == OpenModeEnum.package)
                {
                    if (SelectedTable != null)
                    {
                        if (SelectedTableValues.Count == 1)
                        {
                            if (SelectedTableValues.Count == 1)
                            {
                                // When no unit is selected, TableSelectedUnit?.Measure is null,
                                // which is not equal to either literal, so the check passes.
                                if (TableSelectedUnit?.Measure != "xbrli:pure")
                                {
                                    if (TableSelectedUnit?.Measure != "xbrli:share")
                                    {
                                        if ((SelectedTableValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint!=null)
                                        {
                                            if ((SelectedTableValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint?.Measure != TableSelectedUnit?.Measure)
                                                return true;
                                            else
                                                return false;
                                        }
                                        else
                                        {
                                            return true;
                                        }
                                        
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // With zero or several selected values the pure and share checks are
                            // never reached, and the result is true whatever unit is selected.
                            return true;
                        }
                           
                    }
                }
                return false;

            }
        }


        /// <summary>
        /// Возвращает команду событие вызова диалога редактирования единицы измерения значения.
        /// </summary>
        public AsyncRelayCommand UnitChangedCommand
        {
            // Unlike CanChangeUnit, this predicate applies the pure and share exclusions before it
            // counts the selection, so they hold for any number of selected values.
            get
            {
                return _unitChangedCommand
                    ?? (_unitChangedCommand = new AsyncRelayCommand(
                        () => _uex.Invoke(ChangeUnit),
                        () =>
                        {
                            if (_data?.Package?.OpenMode == OpenModeEnum.package)
                            {
                                if (SelectedTable != null)
                                {
                                    if (TableSelectedUnit?.Measure != "xbrli:pure")
                                    {
                                        if (TableSelectedUnit?.Measure != "xbrli:share")
                                        {
                                            // Zero or several selected values enable the command
                                            // without checking any constraint.
                                            if (SelectedTableValues.Count != 1)
                                            {
                                                return true;
                                            }
                                            else if ((SelectedTableValues.Count == 1 && (SelectedTableValues.FirstOrDefault() as ITableCellValue)?.UnitConstraint == null)
                                           || ((SelectedTableValues.FirstOrDefault() as ITableCellValue) != null &&
                                            (SelectedTableValues.FirstOrDefault() as ITableCellValue).UnitConstraint.Measure != TableSelectedUnit?.Measure))
                                            {
                                                return true;
                                            }
                                        }
                                        else
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                            }
                            // Reached when the gate fails, when no table is selected, or when a
                            // single cell's constraint matches the selected unit.
                            return false;
                        }));
            }
        }


        /// <summary>
        /// Получает команду событие вызова диалога редактирования количества знаков.
        /// </summary>
        public AsyncRelayCommand ChangeDecimalCommand
        {
            // Built once and cached in _changeDecimalCommand. Execution runs ChangeDecimal through
            // _uex.Invoke. Besides package mode and a selected table, the command needs a non-null
            // TableDecimals.
            get
            {
                return _changeDecimalCommand
                    ?? (_changeDecimalCommand = new AsyncRelayCommand(
                        () => _uex.Invoke(ChangeDecimal),
                        () =>
                        {
                            if (_data?.Package?.OpenMode == OpenModeEnum.package)
                            {
                                if (SelectedTable != null)
                                {
                                    if (TableDecimals != null)
                                    {
                                        if (SelectedTableValues.Count != 1)
                                        {
                                            return true;
                                        }
                                        else if (SelectedTableValues.Count == 1 && (SelectedTableValues.FirstOrDefault() as ITableCellValue)?.CanChangeDecimals == true)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            return false;
                        }));
            }
        }

        /// <summary>
        /// Получает команду событие сохранения единицы измерения ячейки.
        /// </summary>
        public AsyncRelayCommand SaveUnitCommand
        {
            // Enabled when a unit is selected whose measure is neither xbrli:pure nor xbrli:share.
            // Unlike UnitChangedCommand, this predicate ignores the selected values and their
            // constraints.
            get
            {
                return _saveUnitCommand
                    ?? (_saveUnitCommand = new AsyncRelayCommand(
                        () => _uex.Invoke(SaveUnit),
                        () =>
                        {
                            if (_data?.Package?.OpenMode == OpenModeEnum.package)
                            {
                                if (SelectedTable != null)
                                {
                                    if (TableSelectedUnit != null)
                                    {
                                        if (TableSelectedUnit.Measure != "xbrli:pure")
                                        {
                                            if (TableSelectedUnit.Measure != "xbrli:share")
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        }));
            }
        }


        /// <summary>
        /// Получает команду событие сохранения количества знаков ячейки.
        /// </summary>
        public AsyncRelayCommand SaveDecimalCommand
        {
            // Needs only package mode, a selected table and a non-null TableDecimals. The selected
            // cells are not consulted.
            get
            {
                return _saveDecimalCommand
                    ?? (_saveDecimalCommand = new AsyncRelayCommand(
                        () => _uex.Invoke(SaveDecimal),
                        () =>
                        {
                            if (_data?.Package?.OpenMode == OpenModeEnum.package)
                            {
                                if (SelectedTable != null)
                                {
                                    if (TableDecimals != null)
                                    {
                                        return true;
                                    }
                                }
                            }
                            return false;
                        }));
            }
        }


        /// <summary>
        /// Команда вызова диалога редактирования отчетного периода.
        /// </summary>
        public AsyncRelayCommand EditPeriodDataCommand
        {
            // Enabled whenever Package is non-null, whatever the open mode.
            get
            {
                return _editPeriodDataCommand
                    ?? (_editPeriodDataCommand = new AsyncRelayCommand(
                        () => _uex.Invoke(EditPeriodDataCommandExecute),
                        () => Package != null));
            }
        }


        /// <summary>
        /// Метод обработки команды редактирования отчетного периода
        /// и даты первоначальной версии сведений.
        /// </summary>
        public async Task EditPeriodDataCommandExecute()
        {
            // The result is a nullable bool, and this view model is passed as the dialog's owner.
            // Only an explicit true broadcasts the change. Cancelling or closing the window gives
            // false or null, and then nothing is sent.
            var result = await _dIalog.ShowDialogWindow<EditPeriodsControlDlgViewModel>(this);
            if (result == true)
            {
                // The message goes through the default weak-reference messenger. This class itself
                // declares IRecipient for PeriodParametersChangedMessage.
                WeakReferenceMessenger.Default.Send<PeriodParametersChangedMessage>(new PeriodParametersChangedMessage());
            }
        }

        public string FocusedTab 
        { 
            get { return focusedTab; }
            // Raises the change notification on every assignment, even when the value is
            // unchanged.
            set
            {
                focusedTab = value;
                OnPropertyChanged("FocusedTab");
            }
        }



        /// <summary>
        /// Text containing a newline or a tab is treated as a block anchored at the given cell.
        /// Rows advance RowIndex and fields advance ColumnIndex. For example, "1\t2\n3\t4" pasted
        /// at row 5, column 3 writes Tab[3,5]=1, Tab[4,5]=2, Tab[3,6]=3 and Tab[4,6]=4. Note that
        /// Tab is indexed by column first, then row.
        /// </summary>
        public async Task PastClipboardValuesToTable(string clipboardText, ITableCell value)
        {
            if (clipboardText.Contains("\n") || clipboardText.Contains("\t"))
            {

                // The block is parsed and written on a thread-pool task, and the method completes
                // only when all cells have been processed.
                await Task.Run(() => {
                    try
                    {
                        // The busy flag is set inside the task, and the finally block clears it
                        // even if parsing or an assignment throws.
                        IsBusy = true;
                        BusyContent = "Вставка значений";
                        var configurationMask = new CsvConfiguration(CultureInfo.InvariantCulture);
                        configurationMask.Delimiter = "\t";
                        configurationMask.TrimOptions = CsvHelper.Configuration.TrimOptions.None;
                        // There is no header, so the first clipboard line is already data. Blank
                        // lines are not skipped, and no trimming is done, so field text is written
                        // as copied.
                        configurationMask.HasHeaderRecord = false;
                        configurationMask.IgnoreBlankLines = false;

                        using (TextReader dataReaderMask = new StringReader(clipboardText))
                        {
                            using (var csvMask = new CsvReader(dataReaderMask, configurationMask, false))
                            {
                                // GetRecords is lazy, so parsing happens during the foreach loops,
                                // which must stay inside both using blocks. Each dynamic row
                                // enumerates as name/value pairs, which is why each field is read
                                // through object2.Value.
                                IEnumerable<dynamic> parsedRows = csvMask.GetRecords<dynamic>();
                                int maskRowCounter = value.RowIndex;
                                foreach (var object1 in parsedRows)
                                {
                                    int maskColCounter = value.ColumnIndex;
                                    foreach (var object2 in object1)
                                    {
                                        // Row 0 and column 0 are excluded. Fields that fall
                                        // outside TableLengthX or TableLengthY are dropped
                                        // silently.
                                        if (maskRowCounter > 0 && maskColCounter > 0 && maskRowCounter < _data.Table.TableLengthY && maskColCounter < _data.Table.TableLengthX)
                                        {
                                            // Если ячейка таблицы редактируемая
                                            if (_data.Table.Tab[maskColCounter, maskRowCounter] is TableCellValue cell && cell != null && cell.Editable)
                                            {
                                                // The previous value is kept so that a pasted value
                                                // failing validation can be undone for that cell
                                                // alone, while the other cells are still pasted.
                                                var maskDataValueTemp = cell.UiValue;

                                                cell.UiValue = object2.Value;
                                                cell.ValidateProperty(nameof(cell.UiValue));
                                                if (cell.HasErrors == true)
                                                {
                                                    cell.UiValue = maskDataValueTemp;
                                                    // Revalidating after the restore clears the errors
                                                    // raised by the rejected value.
                                                    cell.ValidateProperty(nameof(cell.UiValue));
                                                }
                                            }
                                        }
                                        // The counter advances even when a field was skipped, so
                                        // later fields still land in their own columns.
                                        maskColCounter++;
                                    }
                                    // A blank clipboard line still reaches here, so it consumes a
                                    // table row.
                                    maskRowCounter++;
                                }
                            }
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                        BusyContent = "";
                    }
                });
            }
            else
            {
                // Если ячейка таблицы редактируемая
                if (value is TableCellValue cell && cell != null && cell.Editable)
                {
                    // A single value is written directly on the calling thread to the given cell,
                    // with the same restore-on-error rule.
                    var maskDataValueTemp = cell.UiValue;

                    cell.UiValue = clipboardText;
                    cell.ValidateProperty(nameof(cell.UiValue));
                    if (cell.HasErrors == true)
                    {
                        cell.UiValue = maskDataValueTemp;
                        cell.ValidateProperty(nameof(cell.UiValue));
                    }
                }
            }
            
        }

        /// <summary>
        /// Pastes the same way as PastClipboardValuesToTable, but maps the grid onto the tree. Rows
        /// select siblings of treeItem, meaning children of its Parent indexed from value.RowIndex.
        /// Columns select entries of each sibling's Values array, indexed from value.ColumnIndex.
        /// </summary>
        public async Task PastClipboardValuesToTree(string clipboardText, ITableCell value, TreeItem treeItem)
        {
            if (clipboardText.Contains("\n") || clipboardText.Contains("\t"))
            {

                // The work runs on a thread-pool task. IsBusy and BusyContent are set inside it
                // and reset in finally.
                await Task.Run(() => {
                    try
                    {
                        IsBusy = true;
                        BusyContent = "Вставка значений";
                        var configurationMask = new CsvConfiguration(CultureInfo.InvariantCulture);
                        configurationMask.Delimiter = "\t";
                        configurationMask.TrimOptions = CsvHelper.Configuration.TrimOptions.None;
                        configurationMask.HasHeaderRecord = false;
                        configurationMask.IgnoreBlankLines = false;

                        using (TextReader dataReaderMask = new StringReader(clipboardText))
                        {
                            using (var csvMask = new CsvReader(dataReaderMask, configurationMask, false))
                            {
                                // Lazy record enumeration, as in the table paste, so both loops
                                // stay inside the using blocks.
                                IEnumerable<dynamic> parsedRows = csvMask.GetRecords<dynamic>();
                                int maskRowCounter = value.RowIndex;
                                foreach (var object1 in parsedRows)
                                {
                                    int maskColCounter = value.ColumnIndex;
                                    foreach (var object2 in object1)
                                    {
                                        // treeItem.Parent is read again for each field. Every row
                                        // is resolved through the same parent's Children list.
                                        var parentValue = treeItem.Parent;

                                        // The tree has no header row or column: index 0 of both
                                        // the sibling list and the value array is a value cell.
                                        if (maskRowCounter >= 0 && maskColCounter >= 0 && maskRowCounter < parentValue.Children.Count && maskColCounter < treeItem.Values.Length)
                                        {
                                            // Если ячейка таблицы редактируемая
                                            if (parentValue.Children[maskRowCounter].Values[maskColCounter] is TableCellValue cell && cell != null && cell.Editable)
                                            {
                                                // Each cell's old value is kept so that a value
                                                // failing validation is rolled back for that cell
                                                // only.
                                                var maskDataValueTemp = cell.UiValue;

                                                cell.UiValue = object2.Value;
                                                cell.ValidateProperty(nameof(cell.UiValue));
                                                if (cell.HasErrors == true)
                                                {
                                                    cell.UiValue = maskDataValueTemp;
                                                    cell.ValidateProperty(nameof(cell.UiValue));
                                                }
                                            }
                                        }
                                        // The column bound uses the anchor item's Values.Length
                                        // for every sibling row.
                                        maskColCounter++;
                                    }
                                    maskRowCounter++;
                                }
                            }
                        }
                    }
                    finally
                    {
                        IsBusy = false;
                        BusyContent = "";
                    }
                });
            }
            else
            {
                // Если ячейка таблицы редактируемая
                if (value is TableCellValue cell && cell != null && cell.Editable)
                {
                    // Text without tabs or newlines goes straight to the given cell, validated and
                    // restored in the same way.
                    var maskDataValueTemp = cell.UiValue;

                    cell.UiValue = clipboardText;
                    cell.ValidateProperty(nameof(cell.UiValue));
                    if (cell.HasErrors == true)
                    {
                        cell.UiValue = maskDataValueTemp;
                        cell.ValidateProperty(nameof(cell.UiValue));
                    }
                }
            }

        }



        //ПУБЛИЧНЫЕ СВОЙСТВА


        /// <summary>
        /// Публичный список объектов дерева схемы ОГРН.
        /// </summary>
        public ObservableCollection<TreeItem> TreeRoles
        {
            get { return _treeRoles; }
            set
            {
                _treeRoles = value;
                OnPropertyChanged("TreeRoles");
            }
        }


        /// <summary>
        /// Публичная переменная, с помощью которой проверяются состояния ComboBox,
        /// которая хранит элементы дерева схемы ОГРН.
        /// </summary>
        public bool SelectedTreeRoleIsOpen
        {
            // Closing the drop-down, which sets the flag to false, is where a different UI choice
            // is committed. A non-null SelectedTreeRoleUi is copied into SelectedTreeRole, which
            // rebuilds the cubes. If the UI choice was cleared, the committed role is put back
            // into the UI. Setting SelectedTreeRoleUi alone never reloads the tree.
            get { return selectedTreeRoleIsOpen; }
            set
            {
                selectedTreeRoleIsOpen = value;

                if (selectedTreeRoleIsOpen == false &&
                    SelectedTreeRoleUi != SelectedTreeRole)
                {
                    if (SelectedTreeRoleUi != null)
                    {
                        SelectedTreeRole = SelectedTreeRoleUi;
                    }
                    else if (SelectedTreeRole != null)
                    {
                        SelectedTreeRoleUi = SelectedTreeRole;
                    }
                }
            }
        }


        /// <summary>
        /// Получает или задает выделенный в списке элемент списка ролей дерева схемы ОГРН.
        /// </summary>
        public TreeItem SelectedTreeRoleUi
        {
            get { return _selectedTreeRoleUi; }
            set
            {
                _selectedTreeRoleUi = value;
                if(_selectedTreeRoleUi != null)
                {
                    // When a role is shown in the combo box, its tooltip appears with no delay.
                    ToolTipDelayTree = 0;
                }
                else
                {
                    ToolTipDelayTree = 50000000; // отключает tooltip
                }
                OnPropertyChanged("SelectedTreeRoleUi");
            }
        }

        public int ToolTipDelayTree
        {
            get { return toolTipDelayTree; }
            set
            {
                toolTipDelayTree = value;
                OnPropertyChanged("ToolTipDelayTree");
            }
        }

        /// <summary>
        /// Получает или задает выделенный элемент списка ролей дерева схемы ОГРН.
        /// </summary>
        public TreeItem SelectedTreeRole
        {
            // Setting a role replaces TreeCubes with a new collection built from the role's
            // Children. It then selects the first cube, or null when there are no children, which
            // cascades into SelectedTreeCube and its item loading. A null role clears both the
            // cubes and the cube selection.
            get { return _selectedTreeRole; }
            set
            {
                _selectedTreeRole = value;

                if (_selectedTreeRole != null)
                {
                    TreeCubes = new ObservableCollection<TreeItem>(_selectedTreeRole.Children);

                    SelectedTreeCube = TreeCubes.FirstOrDefault();
                }
                else
                {
                    TreeCubes = null;

                    SelectedTreeCube = null;
                }

                // This brings the combo box's UI selection in line with the committed role. The
                // SelectedTreeRoleUi setter does not write back to SelectedTreeRole, so this
                // cannot recurse.
                if (_selectedTreeRoleUi != _selectedTreeRole)
                {
                    SelectedTreeRoleUi = _selectedTreeRole;
                }

                // The notification for SelectedTreeRole is raised only after TreeCubes and
                // SelectedTreeCube have already been updated.
                OnPropertyChanged("SelectedTreeRole");
               
            }
        }


        /// <summary>
        /// Получает или задает дерево схемы ОГРН.
        /// </summary>
        public ObservableCollection<TreeItem> TreeCubes
        {
            get { return _treeCubes; }
            set
            {
                _treeCubes = value;
                OnPropertyChanged("TreeCubes");
            }
        }

        


        public HierarchicalTreeDataGridSource<TreeItem> TreeCubesH
        {
            get { return treeCubesH; }
            // The TreeCellSelection_SelectionChanged handler is detached from the outgoing
            // source's CellSelection before the field is replaced. This stops the old source from
            // calling it.
            set
            {
                if (treeCubesH?.CellSelection != null)
                {
                    treeCubesH.CellSelection.SelectionChanged -= TreeCellSelection_SelectionChanged;
                }

                treeCubesH = value;

                OnPropertyChanged("TreeCubesH");
            }
        }


        /// <summary>
        /// Получает или задает выделенный элемент дерева схемы ОГРН.
        /// </summary>
        public TreeItem SelectedTreeCube
        {
            get { return _selectedTreeCube; }
            set
            {
                // The as cast leaves CurrentTreeHypercube null when the cube is not a
                // TreeItemHypercube. FillTreeItems still runs in that case.
                _selectedTreeCube = value;
                
                if (_selectedTreeCube != null)
                {
                    CurrentTreeHypercube = _selectedTreeCube as TreeItemHypercube;
                    // The returned task is not awaited. The setter continues at the first await
                    // inside FillTreeItems, so the SelectedTreeCube notification can precede the
                    // TreeItems update.
                    FillTreeItems();
                }
                else
                {
                    // A null cube clears the hypercube and TreeItems at once, without a background
                    // step.
                    CurrentTreeHypercube = null;
                    TreeItems = null;
                }

                OnPropertyChanged("SelectedTreeCube");
                
            }
        }


        /// <summary>
        /// Метод заполнения списка элементов измерений и доменов с их значениями
        /// выбранной ветки дерева схемы ОГРН.
        /// </summary>
        private async Task FillTreeItems()
        {
            // Copies the cube's children into a new ObservableCollection on a background task. It
            // then assigns TreeItems through _dispatcher, and the busy flag is cleared in finally.
            try
            {
                IsBusy = true;
                BusyContent = "Открытие ветки дерева";

                ObservableCollection<TreeItem> treeItemsObservable = null;
                await Task.Factory.StartNew(() => {
                // _selectedTreeCube is read when the task runs, not when FillTreeItems is called,
                // so a cube selected in between is the one copied.
                treeItemsObservable = new ObservableCollection<TreeItem>(_selectedTreeCube.Children);
                }).ConfigureAwait(continueOnCapturedContext: false);
                // After ConfigureAwait(false) the continuation may run off the UI thread, so
                // TreeItems is assigned through the dispatcher.
                _dispatcher.Invoke(() =>
                {
                    TreeItems = treeItemsObservable;
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the UiValue at index i of the item's Values array. An index outside the array
        /// throws as for any array access.
        /// </summary>
        private string GetUiValue(TreeItem x, int i) => x.Values[i].UiValue;
    }
}
