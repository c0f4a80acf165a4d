using CommunityToolkit.Mvvm.Input;
using System.Reflection;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.App.UIDialogs.InformationProgramDlg
{
    /// <summary>
    /// "О программе": the program's name and version.
    /// </summary>
    public class InformationProgramControlViewModel : XbrlConverterBaseViewModel
    {
        private RelayCommand _okCommand;

        public string ProgramName => "Конвертер XBRL";

        public string ProgramVersion => "Версия " + Assembly.GetEntryAssembly()?.GetName().Version;

        public RelayCommand OKCommand => _okCommand ??= new RelayCommand(() => CloseDialog(true));
    }
}
