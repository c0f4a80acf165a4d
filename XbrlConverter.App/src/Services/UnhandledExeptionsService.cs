using System;
using System.Threading.Tasks;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис обработки не пойманныхы исключений: the error is written to the log and shown to the user.
    /// </summary>
    public class UnhandledExeptionsService : IUnhandledExeptionsService
    {
        private readonly ILogService _log;
        private readonly IDialogService _dialog;

        public UnhandledExeptionsService(ILogService log, IDialogService dialog)
        {
            _log = log;
            _dialog = dialog;
        }

        public async Task Invoke(Func<Task> method)
        {
            try
            {
                await method();
            }
            catch (Exception ex)
            {
                await Handle(ex);
            }
        }

        public async Task Invoke<T>(Func<T, Task> method, T val)
        {
            try
            {
                await method(val);
            }
            catch (Exception ex)
            {
                await Handle(ex);
            }
        }

        private async Task Handle(Exception ex)
        {
            _log.Write("Необработанная ошибка", LogLevelEnum.Error, ex);
            await _dialog.ShowError(ex.Message);
        }
    }
}
