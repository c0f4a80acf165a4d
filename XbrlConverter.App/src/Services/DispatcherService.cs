/*
 * Forwards actions to Avalonia's UI-thread dispatcher, so callers can run code on the UI thread
 * either by blocking until it finishes or by awaiting a task.
 */
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace XbrlConverter.Services
{
    public class DispatcherService : IDispatcherService
    {
        public void Invoke(Action method)
        {
            Dispatcher.UIThread.Invoke(method);
        }
        public void BeginInvoke(Action method)
        {
            Dispatcher.UIThread.Invoke(method);
        }
        public async Task InvokeAsync(Action method)
        {
            await Dispatcher.UIThread.InvokeAsync(method);
        }
    }
}
