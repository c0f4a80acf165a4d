/*
 * Holds the user's choice between opening an XBRL report and opening a previously created package.
 * On load, OnLoaded calls Init, which copies _data.OpenMode into the IsOpenXbrl and IsOpenPkgx
 * flags that the view binds to. OKCommand writes the choice back to _data.OpenMode and closes the
 * dialog with true. CancelCommand closes the dialog with false and leaves _data untouched. Both
 * handlers log any failure and then rethrow it.
 */
using CommunityToolkit.Mvvm.Input;
using HanumanInstitute.MvvmDialogs;
using Microsoft.Extensions.Configuration;
using System;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs.OpenModeChoiceDlg
{
    /// <summary>
    /// Модель представления диалогового окна выбора режима открытия файла
    /// </summary>
    public class OpenModeChoiceDlgControlViewModel : XbrlConverterBaseViewModel, IViewLoaded
    {
        /// <summary>
        /// Признак выбор режима просмотра XBRL файлов
        /// </summary>
        private bool _isOpenXbrl = true;

        /// <summary>
        /// Backing fields for the two commands, each created on first access and reused afterwards.
        /// </summary>
        AsyncRelayCommand? _okCommand, _cancelCommand;

        /// <summary>
        /// Ключ документации для этой формы
        /// </summary>
        public override string HelpKey { 
            get
            {
                // The getter ignores any value stored through the setter, which only forwards it
                // to the base property.
                return @"#_Toc8653344"; // Выбор режима открытия файла
            }
            set=>base.HelpKey=value; 
        }
        /// <summary>
        /// Инициализация модели
        /// </summary>
        public void Init()
        {
            // If OpenMode is neither xbrl nor package, both flags end up false.
            IsOpenXbrl = _data.OpenMode == OpenModeEnum.xbrl;
            IsOpenPkgx = _data.OpenMode == OpenModeEnum.package;
        }
        /// <summary>
        /// Загрузка диалога
        /// </summary>
        public override void OnLoaded()
        {
            Init();
        }
        /// <summary>
        /// Признак открытия xbrl-отчета
        /// </summary>
        public bool IsOpenXbrl
        {
            get => _isOpenXbrl; set
            {
                _isOpenXbrl = value;
                OnPropertyChanged(nameof(IsOpenXbrl));
            }
        }
        private bool _isOpenPkgx;
        /// <summary>
        /// Признак открытия ранее созданного пакета
        /// </summary>
        public bool IsOpenPkgx
        {
            get => _isOpenPkgx; set
            {
                _isOpenPkgx = value;
                OnPropertyChanged(nameof(IsOpenPkgx));
            }
        }
        /// <summary>
        /// Команда сохранения параметров
        /// </summary>
        public AsyncRelayCommand OKCommand => _okCommand ?? (_okCommand = new AsyncRelayCommand(() => _uex.Invoke(SaveCommandExecute)));
        public AsyncRelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelCommandExecute));
       private async Task CancelCommandExecute()
        {
            try
            {
                CloseDialog(false);
            }
            catch(Exception ex)
            {
                // Rethrowing after logging lets the exception propagate out of the returned task.
                _logger.Error($"Ошибка при отмене выборf режима открытия: {ex.Message}");
                throw;
            }
        }

        private async Task SaveCommandExecute()
        {
            try
            {
                // Only the XBRL flag is read, so when IsOpenXbrl is false the mode becomes package
                // even if IsOpenPkgx is false too.
                _data.OpenMode = _isOpenXbrl ? OpenModeEnum.xbrl : OpenModeEnum.package;

                CloseDialog(true);
            }
            catch (Exception ex)
            {
                _logger.Error($"Ошибка при выборе режима открытия: {ex.Message}");
                throw;
            }
        }

    }
}
