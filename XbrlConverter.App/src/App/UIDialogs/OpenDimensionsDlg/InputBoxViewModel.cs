using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.App.UIDialogs.OpenDimensionsDlg
{
    /// <summary>
    /// Asks for one line of text (the value of an open axis member); the dialog result is true
    /// when the user confirms.
    /// </summary>
    public partial class InputBoxViewModel : XbrlConverterBaseViewModel
    {
        [ObservableProperty]
        private string prompt;

        [ObservableProperty]
        private string text;

        private RelayCommand _okCommand;
        public RelayCommand OKCommand => _okCommand ??= new RelayCommand(() => CloseDialog(true));

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(() => CloseDialog(false));
    }
}
