/*
 * Supplies the documentation list for the doc control as strings taken from the doc service and
 * filtered by the chosen tab kind. Five boolean tab flags act like radio buttons: setting one to
 * true rebuilds Docs for that kind, and RefreshList later rebuilds from the first flag it finds
 * true. Messenger messages and change events on the main view model's selected table and tree
 * values trigger refreshes. Table-side events act only while the edit mode is Table, and tree-side
 * ones only in Tree mode. A reset package clears the list to null.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace XbrlConverter.App.UIDialogs
{
    public class DocControlViewModel : XbrlConverterBaseViewModel, IRecipient<PackageSetNullMessage>
        , IRecipient<TableReportSelectedMessage>
        , IRecipient<UserEnterModeChangedMessage>
        , IRecipient<TreeHypecubeSelectedMessage>
    {
        /// <summary>
        /// Each tab flag setter rebuilds the list only when set to true. Setting a flag to false
        /// leaves Docs and the other flags untouched, so several flags can be true at once, and
        /// RefreshList then favours the earliest one in its order.
        /// </summary>
        public bool AllDocs
        {
            get
            {
                return this._alldocs;
            }
            set
            {
                this._alldocs = value;
                if (value)
                    SelectList(DocsTabs.AllDocs);
                this.OnPropertyChanged("AllDocs");
            }
        }

        public bool TableDocs
        {
            get
            {
                return _tabledocs;
            }
            set
            {
                _tabledocs = value;
                if (value)
                    SelectList(DocsTabs.TableDocs);
                this.OnPropertyChanged("TableDocs");
            }
        }

        public bool AxisDocs
        {
            get
            {
                return _axisdocs;
            }
            set
            {
                _axisdocs = value;
                if (value)
                    SelectList(DocsTabs.AxisDocs);
                this.OnPropertyChanged("AxisDocs");
            }
        }

        public bool ConceptDocs
        {
            get
            {
                return _conceptdocs;
            }
            set
            {
                _conceptdocs = value;
                if (value)
                    SelectList(DocsTabs.ConceptDocs);
                this.OnPropertyChanged("ConceptDocs");
            }
        }

        public bool MemberDocs
        {
            get
            {
                return _memberdocs;
            }
            set
            {
                _memberdocs = value;
                if (value)
                    SelectList(DocsTabs.MemberDocs);
                this.OnPropertyChanged("MemberDocs");
            }
        }

        /// <summary>
        /// This is the bound list of doc texts. Null means no package is loaded or no list has been
        /// built yet, and every assignment raises a change notification.
        /// </summary>
        public List<string> Docs
        {
            get
            {
                return _docs;
            }
            set
            {
                _docs = value;
                OnPropertyChanged("Docs");
            }
        }

        /// <summary>
        /// This is the source of doc records, queried afresh on every SelectList call; nothing is
        /// cached here.
        /// </summary>
        IDocService _doc;
        MainViewModel mainViewModel;

        public DocControlViewModel(MainViewModel mainViewModel, IDocService doc)
        {
            this.mainViewModel = mainViewModel;
            _doc = doc;
            // Both handlers are attached once here and check the edit mode themselves before
            // refreshing.
            this.mainViewModel.SelectedTableValues.CollectionChanged +=
                SelectedTableValues_CollectionChanged;
            this.mainViewModel.SelectedTreeValues.CollectionChanged += SelectedTreeValues_CollectionChanged;
        }

        /// <summary>
        /// Пакет сброшен - список очищается.
        /// </summary>
        /// <param name="message"></param>
        public void Receive(PackageSetNullMessage message)
        {
            // Only the list is cleared; the tab flags keep their values, so the next refresh
            // rebuilds the same tab.
            Docs = null;
        }

        /// <summary>
        /// Выбран отчет.
        /// </summary>
        /// <param name="message"></param>
        public void Receive(TableReportSelectedMessage message)
        {
            // Null report values are ignored, and in Tree mode a report change does not touch the
            // list.
            if (message.Value is not null)
            {
                if (this.mainViewModel.UserEditMode == UserEditModeEnum.Table)
                {
                    RefreshList(); 
                }
            }
        }

        /// <summary>
        /// Изменен режим просмотра.
        /// </summary>
        /// <param name="message"></param>
        public void Receive(UserEnterModeChangedMessage message)
        {
            // Refreshes whichever mode was entered, because the other handlers act only in their
            // own mode and would otherwise leave the list showing the previous mode's data.
            RefreshList();
        }

        /// <summary>
        /// При раскрытии гиперкуба - список требует обновления.
        /// </summary>
        /// <param name="message"></param>
        public void Receive(TreeHypecubeSelectedMessage message)
        {
            if (message.Value is not null)
            {
                if (mainViewModel.UserEditMode == UserEditModeEnum.Tree)
                {
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// Изменение отметок в таблице.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedTableValues_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (mainViewModel.UserEditMode == UserEditModeEnum.Table)
            {
                RefreshList();
            }
        }

        /// <summary>
        /// Изменение отметок в дереве.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedTreeValues_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (mainViewModel.UserEditMode == UserEditModeEnum.Tree)
            {
                RefreshList();
            }
        }

        /// <summary>
        /// Checks the flags in the fixed order AllDocs, TableDocs, AxisDocs, ConceptDocs,
        /// MemberDocs and rebuilds only for the first true one. If none is true, nothing changes
        /// and Docs keeps its old value.
        /// </summary>
        private void RefreshList()
        {
            if (AllDocs)
                SelectList(DocsTabs.AllDocs);
            else if (TableDocs)
                SelectList(DocsTabs.TableDocs);
            else if (AxisDocs)
                SelectList(DocsTabs.AxisDocs);
            else if (ConceptDocs)
                SelectList(DocsTabs.ConceptDocs);
            else if (MemberDocs)
                SelectList(DocsTabs.MemberDocs);
        }

        public void SelectList(DocsTabs dt)
        {
            // Records are fetched before the switch, and the Info strings keep the order in which
            // GetDocs returns them.
            IList<DocInfo> _records = _doc.GetDocs();
            // Clearing first means listeners see a null notification and then the new list. A dt
            // outside the five cases leaves Docs null.
            Docs = null;
            switch (dt)
            {
                case DocsTabs.AllDocs:
                    Docs = new List<string>(from prop in _records select prop.Info);
                    break;
                case DocsTabs.TableDocs:
                    // For example, records Table A, Axis B and Table C give the list [A, C] here.
                    Docs = new List<string>(from prop 
                                            in _records 
                                            where prop.InfoType == DocInfoType.Table 
                                            select prop.Info);
                    break;
                case DocsTabs.AxisDocs:
                    Docs = new List<string>(from prop
                                            in _records 
                                            where prop.InfoType == DocInfoType.Axis 
                                            select prop.Info);
                    break;
                case DocsTabs.ConceptDocs:
                    Docs = new List<string>(from prop
                                            in _records 
                                            where prop.InfoType == DocInfoType.Concept 
                                            select prop.Info);
                    break;
                case DocsTabs.MemberDocs:
                    Docs = new List<string>(from prop
                                            in _records 
                                            where prop.InfoType == DocInfoType.Member 
                                            select prop.Info);
                    break;
            }
        }

        bool _tabledocs;
        bool _axisdocs;
        bool _conceptdocs;
        bool _memberdocs;
        /// <summary>
        /// AllDocs starts true, so the first refresh shows every record before any tab is picked.
        /// </summary>
        bool _alldocs = true;
        List<string> _docs;
    }
}
