using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.EnumSetDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Tables
{
    /// <summary>
    /// The multi-value enumeration cell of the test taxonomy's table (loan purposes, an
    /// enumeration set of the Purposes domain), edited in EnumSetDlg in a new package.
    /// </summary>
    public class EnumSetTests : ProgramTestBase
    {
        [AvaloniaFact]
        public async Task MembersChosenInTheDialogAreStoredAsTheFactsValue()
        {
            await OpenLoansTable("Цели");
            await AddCounterparty("7701000001");
            var purposes = (TableCellValue)main.View.Single().Values[3];
            Assert.True(purposes.IsEnum2EnumerationSetItemType);

            dialogs.OnDialog = async vm =>
            {
                var set = (EnumSetControlViewModel)vm;
                foreach (var item in set.EnumItems.Where(i => i.Value.Label != "Оборотный капитал"))
                    item.IsSelected = true;
                await set.OKCommand.ExecuteAsync(null);
            };
            await purposes.EditEnum2SetValueCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            Assert.Equal("http://www.example.com/xbrl/test#Investment http://www.example.com/xbrl/test#Refinancing", data.Package.XBRLInstance.Facts.Single().Value);
            Assert.Equal("Инвестиции, Рефинансирование", purposes.UiValue);
        }

    }
}
