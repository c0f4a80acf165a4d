using System.Collections.Concurrent;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;
using XbrlConverter.XbrlCsv;

namespace XbrlConverter.Services
{
    public interface IXbrlCsvValidator
    {
        /// <summary>
        /// Set before Validate so that results can reach the view.
        /// </summary>
        MainViewModel ViewModel { get; set; }
        /// <summary>
        /// Ends when the check has finished; IsRunning, Log and Progress show its state while it works.
        /// </summary>
        Task Validate(string packageFileName, string schemeFileName, string taxonomyFileName, XbrlCsvValidatorConfig config);
        /// <summary>
        /// Принудительная остановка проверки
        /// </summary>
        void StopValidation();
        /// <summary>
        /// Принудительное завершение процесса проверки
        /// </summary>
        void KillValidationProcess();
        /// <summary>
        /// признак что проверка запущена
        /// </summary>
        bool IsRunning { get; }
        /// <summary>
        /// Результаты контроля
        /// </summary>
        ConcurrentQueue<LogRecord> Log { get; }
        /// <summary>
        /// прогресс
        /// </summary>
        ProgressStatus Progress { get; }
    }
}
