using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs.SingletonLoggingDlg
{
    /// <summary>
    /// The program's dialog service (SingletonDialogService) and Excel service (SingletonExcelService), imported with "using static" by the view models.
    /// </summary>
    public static class SingletonLoggingService
    {
        public static IDialogService SingletonDialogService => Ioc.Default.GetService<IDialogService>();
        public static IExcelService SingletonExcelService => Ioc.Default.GetService<IExcelService>();
    }
}
