using System.Collections.Concurrent;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;
using XbrlConverter.XbrlCsv;

namespace XbrlConverter.Services
{
    /// <summary>
    /// The xBRL-CSV checker of XbrlConverter.XbrlCsv behind IXbrlCsvValidator: its running state and progress go to the view model.
    /// </summary>
    public class XbrlCsvValidatorAdapter : IXbrlCsvValidator
    {
        private readonly XbrlCsvValidator validator;
        private readonly IPathService path;

        public XbrlCsvValidatorAdapter(int httpPort, IPathService path, ILogService log)
        {
            this.path = path;
            validator = new XbrlCsvValidator(httpPort)
            {
                LogService = new LogServiceAdapter(log),
                RunningStatusChangedAction = running => { if (ViewModel != null) ViewModel.IsValidationRunning = running; },
                ProgressChangedAction = progress => { if (ViewModel != null) ViewModel.ProgressXbrlCsv = progress; }
            };
        }

        public MainViewModel ViewModel { get; set; }

        public Task Validate(string packageFileName, string schemeFileName, string taxonomyFileName, XbrlCsvValidatorConfig config)
        {
            return Task.Run(async () =>
            {
                validator.Validate(packageFileName, schemeFileName, taxonomyFileName, config, System.AppContext.BaseDirectory, path.LogFolderPath);
                // Polls the checker's progress and log into Log until it reports the end.
                await validator.ReceiveLogRecords();
            });
        }

        public void StopValidation() => validator.StopValidation();

        public void KillValidationProcess() => validator.KillValidationProcess();

        public bool IsRunning => validator.IsRunning;

        public ConcurrentQueue<LogRecord> Log => validator.Log;

        public ProgressStatus Progress => validator.Progress;

        /// <summary>
        /// The checker writes its own messages to the program's log.
        /// </summary>
        private class LogServiceAdapter : XbrlConverter.XbrlCsv.ILogService
        {
            private readonly ILogService log;

            public LogServiceAdapter(ILogService log) => this.log = log;

            public void Write(object message, XbrlConverter.XbrlCsv.LogLevelEnum level = XbrlConverter.XbrlCsv.LogLevelEnum.Debug, System.Exception exception = null)
            {
                log.Write(message, (LogLevelEnum)(int)level, exception);
            }
        }
    }
}
