using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs.SingletonLoggingDlg
{
    /// <summary>
    /// The program's dialog service (clu) and Excel service (clv), imported with "using static" by the view models.
    /// </summary>
    public static class SingletonLoggingService
    {
        public static IDialogService clu => Ioc.Default.GetService<IDialogService>();
        public static IExcelService clv => Ioc.Default.GetService<IExcelService>();
    }
}
