/*
 * Backs the settings dialog by loading values from _config in the constructor, exposing them as
 * bindable properties and writing them back when OK runs. Each setter raises a change notification
 * and re-queries OKCommand, whose can-execute is !HasErrors. HasErrors reads the errors
 * dictionary, which only the validation indexer fills as bindings query each column. A column that
 * has not yet been queried therefore cannot block OK. Cancel closes the dialog without touching
 * _config.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.App.UIDialogs.SettingsDlg
{
    /// <summary>
    /// интерфейс приложения к файлу настроек
    /// </summary>
    public class SettingsControlViewModel: XbrlConverterBaseViewModel, System.ComponentModel.IDataErrorInfo
    {
        public override string HelpKey
        {
            // Returns a fixed help anchor, while a set value is passed on to the base property and
            // not read back here.
            get => "#_Toc8653366"; set => base.HelpKey = value;
        }

        /// <summary>
        /// Доступные варианты просмотра формул
        /// </summary>
        public List<MessageRole> _availableMessageRoles = new List<MessageRole>();
        public List<MessageRole> AvailableMessageRoles
        {
            get => _availableMessageRoles;
            set
            {
                _availableMessageRoles = value;
                OnPropertyChanged("AvailableMessageRoles");
            }
        }
        /// <summary>
        /// Вариант просмотра формул по умолчанию
        /// </summary>
        public MessageRole DefaultMessageRole { get; set; }

        private int? _numOfLeafs;
        /// <summary>
        /// Количество осей в ветке
        /// </summary>
        public int? NumOfLeafs
        {
            get => _numOfLeafs;
            // Besides notifying the view, re-queries OKCommand so a changed count can enable or
            // disable OK.
            set
            {
                _numOfLeafs = value;
                OnPropertyChanged("NumOfLeafs");
                OKCommand.NotifyCanExecuteChanged();
            }
        }
        /// <summary>
        /// Upper bound for the NumOfLeafs check in the indexer, read from _config before NumOfLeafs
        /// is assigned.
        /// </summary>
        public int MaxNumOfLeafs { get; protected set; }

        private bool _isFormulaEvaluationTimeoutSet;
        public bool IsFormulaEvaluationTimeoutSet
        {
            get => _isFormulaEvaluationTimeoutSet;
            set
            {
                _isFormulaEvaluationTimeoutSet = value;
                // Turning the timeout off with no value present refills it from _config. In the
                // constructor this runs before FormulaEvaluationTimeout is assigned, so a false
                // setting reads the stored timeout here once and again on the next line.
                if (value == false && !FormulaEvaluationTimeout.HasValue)
                {
                    FormulaEvaluationTimeout = _config.GetConfigurationValue<int>("FormulaEvaluationTimeout");
                }
                OnPropertyChanged("IsFormulaEvaluationTimeoutSet");
                OKCommand.NotifyCanExecuteChanged();
            }
        }
        private int? _formulaEvaluationTimeout;
        public int? FormulaEvaluationTimeout
        {
            get => _formulaEvaluationTimeout;
            set
            {
                _formulaEvaluationTimeout = value;
                OnPropertyChanged("FormulaEvaluationTimeout");
                OKCommand.NotifyCanExecuteChanged();

            }
        }
        private AsyncRelayCommand _okCommand;
        /// <summary>
        /// The lambda goes through _uex.Invoke, and OK is enabled only while no column has a
        /// recorded validation error.
        /// </summary>
        public AsyncRelayCommand OKCommand => _okCommand ?? (_okCommand = new AsyncRelayCommand(() => _uex.Invoke(() => SaveCommandExecute()),
             () => !HasErrors));

        private AsyncRelayCommand _cancelCommand;
        public AsyncRelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(() => CancelCommandExecute()));


        private async Task SaveCommandExecute()
        {
            try
            {
                // NumOfLeafs.Value throws InvalidOperationException if the count is empty, so
                // saving relies on validation having disabled OK in that case.
                _config.SetConfigurationValue<string>("MessageRole", DefaultMessageRole.TaxonomyName);
                _config.SetConfigurationValue<int>("NumOfLeafsToBuildBranch", NumOfLeafs.Value);
                _config.SetConfigurationValue<bool>("IsFormulaEvaluationTimeoutSet", IsFormulaEvaluationTimeoutSet);
                // With the timeout off, only the flag is written and the stored timeout keeps its
                // previous value.
                if (IsFormulaEvaluationTimeoutSet)
                {
                    _config.SetConfigurationValue<int>("FormulaEvaluationTimeout", FormulaEvaluationTimeout.Value);
                }
                // The dialog closes only after Save returns. A failure is logged and rethrown,
                // leaving the dialog open.
                _config.Save();
                CloseDialog();
            }
            catch (Exception ex)
            {
                _logger.Error($"Ошибка при сохранении настроек: {ex.Message}");
                throw;
            }
        }

        // отменить и закрыть диалоговое окно
        private async Task CancelCommandExecute()
        {
            try
            {
                // Nothing is written to _config, so edits made in the dialog are discarded.
                CloseDialog();
            }
            catch (Exception ex)
            {
                _logger.Error($"Ошибка при отмене сохранения настроек: {ex.Message}");
                throw;
            }
        }

        public SettingsControlViewModel()
        {
            // MaxNumOfLeafs is loaded first so the NumOfLeafs range check has its bound. Setters
            // below create OKCommand lazily on first use.
            MaxNumOfLeafs = _config.GetConfigurationValue<int>("MaxNumOfLeafs");
            DefaultMessageRole = MessageRole.Parse(_config.GetConfigurationValue<string>("MessageRole"));
            NumOfLeafs = _config.GetConfigurationValue<int>("NumOfLeafsToBuildBranch");
            IsFormulaEvaluationTimeoutSet = _config.GetConfigurationValue<bool>("IsFormulaEvaluationTimeoutSet");
            FormulaEvaluationTimeout = _config.GetConfigurationValue<int>("FormulaEvaluationTimeout");
            // AddRange fills the existing list directly, so no AvailableMessageRoles change
            // notification is raised.
            AvailableMessageRoles.AddRange(MessageRole.GetValues());
        }

        private Dictionary<string, string> errors = new Dictionary<string, string>();
        /// <summary>
        /// Validates one column and records the result in errors. For example, with MaxNumOfLeafs 5
        /// and NumOfLeafs 7, the range message is returned and stored, and HasErrors becomes true.
        /// Names other than the two handled columns return an empty string and leave errors
        /// unchanged.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (columnName == "NumOfLeafs")
                {
                    if (!NumOfLeafs.HasValue)
                        result = "Введите количество разрезов";
                    else
                    if (NumOfLeafs.Value < 1 || NumOfLeafs.Value > MaxNumOfLeafs)
                        result = string.Format("Значение количества разрезов долно быть не меньше {0} и не больше {1}", 1, MaxNumOfLeafs);
                    UpdateErrors(columnName, result);
                }
                else
                if (columnName == "FormulaEvaluationTimeout")
                {
                    // The timeout is checked only when enabled, and 0 passes because only negative
                    // values are rejected. When disabled, the empty result clears any earlier
                    // timeout error.
                    if (IsFormulaEvaluationTimeoutSet)
                    {
                        if (!FormulaEvaluationTimeout.HasValue)
                            result = "Значение\" Mаксимальное время вычисления формулы (минут)\" не установлено";
                        else
                        if (FormulaEvaluationTimeout.Value < 0)
                            result = "Значение\" Mаксимальное время вычисления формулы (минут)\"должно быть больше 0";
                    }
                    UpdateErrors(columnName, result);
                }

                return result;
            }
        }

        /// <summary>
        /// Keeps at most one entry per column: an empty message removes it, and any other message
        /// adds or replaces it, so HasErrors counts columns that currently fail.
        /// </summary>
        private void UpdateErrors(string columnName, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                if (errors.ContainsKey(columnName))
                    errors.Remove(columnName);
            }
            else
            {
                if (errors.ContainsKey(columnName))
                    errors[columnName] = message;
                else
                    errors.Add(columnName, message);
            }
        }
        public bool HasErrors => errors.Count > 0;

        /// <summary>
        /// The object-level error is always empty; messages are reported per column through the
        /// indexer.
        /// </summary>
        public string Error => string.Empty;
    }
}
