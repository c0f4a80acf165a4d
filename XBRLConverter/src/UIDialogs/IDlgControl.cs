/*
 * Dialog controls expose a view model whose OK and Cancel actions are settable callbacks.
 */
using System;

namespace XBRLConverter.UIDialogs
{
    public interface IDlgControl<T> where T : IDlgControlViewModel
    {
        T ViewModel { get; }
    }

    public interface IDlgControlViewModel
    {
        Action OKAction { get; set; }
        Action CancelAction { get; set; }
    }
}
