using System;
using System.Threading.Tasks;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Рассылка обновление экрана на главный поток приложения
    /// </summary>
    public interface IDispatcherService
    {
        /// <summary>
        /// Invoke blocks until the UI thread has run the method; BeginInvoke returns at once;
        /// InvokeAsync can be awaited.
        /// </summary>
        void Invoke(Action method);
        void BeginInvoke(Action method);
        Task InvokeAsync(Action method);
    }
}
