/*
 * Backs a dialog that adds a period value as a new tuple under a table's open period aspect.
 * Setting ParentHeader derives the axis (X, Y or Z) from the header's item type. OK checks the
 * instant or duration dates, finds or creates the TableTuples group for this table, axis and
 * Z-combination, and attaches the period under the header's open-aspect member or under the root
 * member. Any validation message or exception goes into Error and the dialog stays open. On
 * success it sends TableTupleCreatedMessage and closes with true. TableUri and AxisZ must be
 * assigned before OK is pressed.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HanumanInstitute.MvvmDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs.AddOpenAspectPeriodDlg
{
    public class AddOpenAspectPeriodControlViewModel : XbrlConverterBaseViewModel, IDataErrorInfo
    {
        #region Commands

        private AsyncRelayCommand? _okCommand = null;
        /// <summary>
        /// The command is built on first access and reused afterwards; OKPressed is run through
        /// _uex.Invoke rather than called directly.
        /// </summary>
        public AsyncRelayCommand OKCommand => _okCommand ??= new(() => _uex.Invoke(OKPressed));

        private ITableCellHeader? _parentHeader = null;

        private AsyncRelayCommand? _cancelCommand = null;
        public AsyncRelayCommand CancelCommand => _cancelCommand ??= new(CancelPressed);

        private bool _isBusy = false;
        private string _busyContent = string.Empty;

        private bool _isInstant = true;

        private DateTime? _instantDate = null;
        private DateTime? _durationDateStart = null;
        private DateTime? _durationDateEnd = null;
        private string _error = string.Empty;


        #endregion

        #region Properties
        public string TableUri { get; set; } = null!;
        public AxisZHeaderCombination AxisZ { get; set; } = null!;
        public XbrlTaxonomyNet.Table.Axis Axistype { get; set; }
        public ITableCellHeader? ParentHeader
        {
            get => _parentHeader;
            set
            {
                _parentHeader = value;
                // Any Axistype assigned before ParentHeader is overwritten here, so ParentHeader
                // should be set after Axistype or in its place.
                GetAxisByHeader();
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set 
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }     

        public string BusyContent 
        {
            get => _busyContent;
            set
            {
                _busyContent = value;
                OnPropertyChanged();
            }
        }

        public string AspectName => "period";

        public bool IsInstant 
        { 
            get => _isInstant; 
            set 
            { 
                _isInstant = value;
                // Both names are raised so that controls bound to either flag refresh, since
                // IsDuration has no field of its own.
                OnPropertyChanged(nameof(IsInstant));
                OnPropertyChanged(nameof(IsDuration));
            }
        }

        /// <summary>
        /// Setting IsDuration writes the inverse into IsInstant, so the two flags can never agree.
        /// </summary>
        public bool IsDuration { get => !IsInstant; set => IsInstant = !value; }

        public DateTime? InstantDate
        {
            get => _instantDate; 
            set
            {
                _instantDate = value;
                OnPropertyChanged();
            }
        }
        public DateTime? DurationDateStart 
        {
            get => _durationDateStart; 
            set
            {
                _durationDateStart = value;
                OnPropertyChanged();
            }
        }
        public DateTime? DurationDateEnd 
        { 
            get => _durationDateEnd;
            set
            {
                _durationDateEnd = value;
                OnPropertyChanged();
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public string this[string columnName]
        {
            get
            {
                Error = string.Empty;
                return Error;
            }
        }

        public List<XbrlTaxonomyNet.Table.AspectNode> ListAspectNodes { get; set; } = null!;

        #endregion

        #region Methods
        private void GetAxisByHeader()
        {
            // X is the fallback when there is no header or the header's item type is not one of
            // the three header kinds.
            Axistype = XbrlTaxonomyNet.Table.Axis.X;
            if (ParentHeader != null)
            {
                if (ParentHeader.ItemType == TableCellItemTypeEnum.HeaderX)
                {
                    Axistype = XbrlTaxonomyNet.Table.Axis.X;
                }
                else if (ParentHeader.ItemType == TableCellItemTypeEnum.HeaderY)
                {
                    Axistype = XbrlTaxonomyNet.Table.Axis.Y;
                }
                else if (ParentHeader.ItemType == TableCellItemTypeEnum.HeaderZ)
                {
                    Axistype = XbrlTaxonomyNet.Table.Axis.Z;
                }

            }
        }

        private async Task CancelPressed()
        {
            CloseDialog(false);
        }

        private async Task OKPressed()
        {
            try
            {
                // On failure the message is shown through Error and the dialog stays open so the
                // user can correct the dates.
                if (!CreateTuple(out string error))
                {
                    Error = error;
                    return;
                }
                CloseDialog(true);
            }
            catch (Exception ex)
            {
                // Exceptions from tuple creation are shown in Error instead of propagating, and
                // the dialog stays open.
                Error = ex.Message;
            }
        }

        private bool CreateTuple(out string Error)
        {
            Error = "";
            List<TableTuples> tuples = _data.Package.GetTuplesForTable(TableUri);
            // For axis Z, any group on axis Z matches whatever its Z-combination is. For X or Y,
            // the group's AxisZ must equal this AxisZ, or both must be null. A Y group whose AxisZ
            // is null therefore matches only when AxisZ here is null too.
            TableTuples? tableTuples = tuples.FirstOrDefault(p => p.Axistype == Axistype && 
                ((Axistype != XbrlTaxonomyNet.Table.Axis.Z) ? (p.AxisZ == null && AxisZ == null || p.AxisZ != null && (p.AxisZ?.Equals(AxisZ) ?? false)) : true));

            if (tableTuples == null)
            {
                // When no matching group exists, a new one is created and added to the list
                // returned for this table.
                tableTuples = new TableTuples() { AxisZ = AxisZ, Axistype = Axistype };
                tuples.Add(tableTuples);
            }

            TupleMember tupleMember = null;
            // The new tuple's parent member comes from the header's open-aspect node id. If a
            // tuple already has that id as Member2, that same Member2 instance is reused;
            // otherwise a root member is built for the id.
            if (ParentHeader != null && !string.IsNullOrEmpty(ParentHeader.IdOpenAspectNode))
            {
                var tuple = tableTuples.GetTuplesByMember2Id(ParentHeader.IdOpenAspectNode).FirstOrDefault();
                if (tuple == null)
                {
                    tupleMember = TupleMember.GetRootTupleMember(ParentHeader.IdOpenAspectNode);
                }
                else
                {
                    tupleMember = tuple.Member2;
                }
            }
            else
            {
                tupleMember = TupleMember.RootTupleMember;
            }

            TupleMember tnm = null;
            if (IsInstant)
            {
                if (InstantDate == null)
                {
                    Error = "Введите дату";
                    return false;
                }
                tnm = new TupleMemberPeriodInstant(InstantDate.Value);
            }
            else
            {
                if (DurationDateStart == null)
                {
                    Error = "Введите дату начала";
                    return false;
                }

                if (DurationDateEnd == null)
                {
                    Error = "Введите дату окончания";
                    return false;
                }

                // The end must be strictly after the start, so choosing the same day for both is
                // rejected.
                if (DurationDateStart != null && DurationDateEnd != null && DurationDateEnd <= DurationDateStart)
                {
                    Error = "Дата начала периода должна быть меньше даты окончания периода";
                    return false;
                }

                tnm = new TupleMemberPeriodDuration(DurationDateStart.Value, DurationDateEnd.Value);
            }

            // A duplicate is an existing tuple with the same parent (the root when there is no
            // header, otherwise the header's open-aspect id) and a Member2 equal to the new
            // period. A duplicate blocks the add.
            if (tableTuples.GetTuplesList().Where(p => ((ParentHeader == null && p.Member1.Equals(TupleMember.RootTupleMember)) || (ParentHeader != null && p.Member1.Id == ParentHeader?.IdOpenAspectNode)) && p.Member2.Equals(tnm)).Any())
            {
                Error = "Кортеж с таким значением уже существует";
                return false;
            }

            tableTuples.AddTuple(new TableTuple(tupleMember, tnm));

            // The message is sent only after the tuple has been added, so receivers see the
            // updated tuple list.
            WeakReferenceMessenger.Default.Send(new TableTupleCreatedMessage());

            return true;
        }

        #endregion

    }
}
