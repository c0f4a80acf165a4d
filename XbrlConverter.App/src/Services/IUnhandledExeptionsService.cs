using System;
using System.Threading.Tasks;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис обработки не пойманныхы исключений
    /// </summary>
    public interface IUnhandledExeptionsService
    {
        /// <summary>
        /// Runs the method and sends exceptions it does not catch to one handler.
        /// </summary>
        Task Invoke(Func<Task> method);

        Task Invoke<T>(Func<T, Task> method, T val);
    }
}
