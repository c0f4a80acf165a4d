using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.XbrlCsv;

namespace XbrlConverter.App.UIDialogs.CsvXmlValidationDlg
{
    /// <summary>
    /// Dialog of the xBRL-CSV check: the package, its JSON schema and the taxonomy to check it
    /// against. OK closes the dialog, starts the checker and collects its records into the main
    /// view model's xBRL-CSV log.
    /// </summary>
    public class CsvXmlValidationDlgViewModel : XbrlConverterBaseViewModel
    {
        private readonly MainViewModel _mvm;

        public CsvXmlValidationDlgViewModel(MainViewModel mvm)
        {
            _mvm = mvm;
        }

        private string packageFileName;
        public string PackageFileName
        {
            get => packageFileName;
            set { packageFileName = value; OnPropertyChanged(nameof(PackageFileName)); OKCommand.NotifyCanExecuteChanged(); }
        }

        private string schemaFileName;
        public string SchemaFileName
        {
            get => schemaFileName;
            set { schemaFileName = value; OnPropertyChanged(nameof(SchemaFileName)); OKCommand.NotifyCanExecuteChanged(); }
        }

        private string taxonomyFileName;
        public string TaxonomyFileName
        {
            get => taxonomyFileName;
            set { taxonomyFileName = value; OnPropertyChanged(nameof(TaxonomyFileName)); OKCommand.NotifyCanExecuteChanged(); }
        }

        private AsyncRelayCommand _selectPackageFileCommand;
        public AsyncRelayCommand SelectPackageFileCommand => _selectPackageFileCommand ??= new AsyncRelayCommand(async () =>
            PackageFileName = await SingletonDialogService.FileOpen("", "Пакет xBRL-CSV (*.zip)|.zip") ?? PackageFileName);

        private AsyncRelayCommand _selectSchemaFileCommand;
        public AsyncRelayCommand SelectSchemaFileCommand => _selectSchemaFileCommand ??= new AsyncRelayCommand(async () =>
            SchemaFileName = await SingletonDialogService.FileOpen("", "Схема JSON (*.json)|.json|Все файлы (*.*)|.*") ?? SchemaFileName);

        private AsyncRelayCommand _selectTaxonomyFileCommand;
        public AsyncRelayCommand SelectTaxonomyFileCommand => _selectTaxonomyFileCommand ??= new AsyncRelayCommand(async () =>
            TaxonomyFileName = await SingletonDialogService.FileOpen("", "Таксономия (*.zip)|.zip") ?? TaxonomyFileName);

        private AsyncRelayCommand _okCommand;
        public AsyncRelayCommand OKCommand => _okCommand ??= new AsyncRelayCommand(() => _uex.Invoke(OKPressed),
            () => !string.IsNullOrEmpty(PackageFileName) && !string.IsNullOrEmpty(SchemaFileName) && !string.IsNullOrEmpty(TaxonomyFileName));

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(() => CloseDialog());

        private async Task OKPressed()
        {
            CloseDialog();
            var validator = _mvm.Validator;
            validator.ViewModel = _mvm;
            _mvm.XbrlCsvLog = new List<XbrlCsvLogItem>();
            while (validator.Log.TryDequeue(out _)) { }

            var config = XbrlCsvValidatorConfig.GetBuilder().build();
            await validator.Validate(PackageFileName, SchemaFileName, TaxonomyFileName, config);

            // The checker runs on; its records are taken from the queue until it reports the end.
            var log = new List<XbrlCsvLogItem>();
            await Task.Run(async () =>
            {
                while (true)
                {
                    if (validator.Log.TryDequeue(out LogRecord record))
                    {
                        if (record == LogRecord.CHECK_FINISHED_LOG_RECORD || record == LogRecord.MAX_ERRORS_EXCEEDED_LOG_RECORD || record == LogRecord.ERROR_LOG_RECORD)
                            break;
                        log.Add(new XbrlCsvLogItem
                        {
                            Table = record.TableId,
                            Row = long.TryParse(record.RowNumber, out long row) ? row : null,
                            Column = record.ValueHeader,
                            AssertionId = record.AssertionName,
                            TechMessage = record.TechMessage,
                            Message = record.Message
                        });
                    }
                    else if (!validator.IsRunning && validator.Log.IsEmpty)
                        break;
                    else
                        await Task.Delay(100);
                }
            });
            _dispatcher.Invoke(() => _mvm.XbrlCsvLog = log);
        }
    }
}
