/*
 * Wraps a TableIndexerTable as a row whose command brings the matching table of the main view
 * model into view.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.Model
{
    public class AssertionLogTable
    {
        private TableIndexerTable tab;
        private MainViewModel mvm;

        public AssertionLogTable(TableIndexerTable tab, MainViewModel mvm)
        {
            this.tab = tab;
            this.mvm = mvm;
        }

        public string Name => tab.Name;

        private ICommand showTableCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand ShowTableCommand =>
            showTableCommand ??= new AsyncRelayCommand(ShowTable);
        public async Task ShowTable()
        {
            // In any edit mode the focused tab is cleared and then set, so assigning TableDocument
            // is a change even when it already held that value.
            if (mvm.UserEditMode != UserEditModeEnum.None)
            {
                mvm.FocusedTab = "";
                mvm.FocusedTab = "TableDocument";
            }

            // Tables are matched by Role. If no table in Tables has that role, SelectedTable
            // becomes null.
            if (mvm.SelectedTable?.Role != tab.Role)
            {
                mvm.SelectedTable = mvm.Tables.FirstOrDefault(t => t.Role == tab.Role);
            }
        }
    }
}
