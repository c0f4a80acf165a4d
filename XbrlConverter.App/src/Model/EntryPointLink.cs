/*
 * Reads EntryPoint records from an XML file opened through ZipStreamExt and builds three lookup
 * lists from them: NFO types, report types and report period types. The methods below then answer
 * a chain of selection queries: report types for an NFO type, period types for a report type, and
 * concrete ReportPeriod items for a period type and a year. Setting PathEntryPointUnion_xml calls
 * Load at once. The levels are linked by composite string ids: NFOType + "_" + NFOTypeRus, then
 * "#" + ReportTypeRus, then "#" + ReportPeriodType. Several methods rebuild these ids to filter
 * and join entry points against the lookup lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace XbrlConverter.Model
{
    [Serializable()]
    public class EntryPointLink : ObservableObject
    {
		/// <summary>
		/// This stays null until Load succeeds, and Load sets it back to null when the file is not
		/// found.
		/// </summary>
		private ObservableCollection<EntryPoint> _entryPoints;

        /// <summary>
        /// These lookup lists are created empty in the constructor and filled by Load, with unique
        /// Ids within each list.
        /// </summary>
        private ObservableCollection<NFOType> _nFOTypes;
        private ObservableCollection<ReportType> _reportTypes;
        private ObservableCollection<ReportPeriodType> _reportPeriodTypes;

        public ObservableCollection<EntryPoint> EntryPoints { get => _entryPoints;  }

        private string _pathEntryPointUnion_xml;
        [XmlIgnore]
        public string PathEntryPointUnion_xml
        {
            get
            {
                return _pathEntryPointUnion_xml;
            }
            set
            {
                _pathEntryPointUnion_xml = value;
                // Assigning the path reloads at once. Load adds to the existing lookup lists and
                // skips Ids already present, so entries from a previously loaded file remain.
                Load();
            }
        }

        public EntryPointLink()
        {
            _nFOTypes = new ObservableCollection<NFOType>();
            _reportTypes = new ObservableCollection<ReportType>();
            _reportPeriodTypes = new ObservableCollection<ReportPeriodType>();
        }

        public void Load()
        {
            try
            {
                // The whole file is deserialized as a single collection of EntryPoint, which
                // replaces any earlier list.
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<EntryPoint>));
                using (ZipStreamExt zse = new ZipStreamExt())
                using (Stream fileStream = zse.Open(_pathEntryPointUnion_xml))
                {
                    var reader = XmlReader.Create(fileStream);
                    _entryPoints = (ObservableCollection<EntryPoint>)serializer.Deserialize(reader);
                }

                foreach (var el in _entryPoints)
                {
                    // With NFOType "x" and NFOTypeRus "y" the Id is "x_y". The linear search skips
                    // Ids already added.
                    if (NFOTypes.FirstOrDefault(f => f.Id == el.NFOType + "_" + el.NFOTypeRus) == null)
                        NFOTypes.Add(new NFOType() { Id = el.NFOType + "_" + el.NFOTypeRus, Name = el.NFOTypeRus });

                    #region Типы отчетов

                    // The report type Id extends the NFO Id, for example "x_y#z", so the same
                    // report name under different NFO types gives separate entries.
                    if (ReportTypes.FirstOrDefault(f => f.Id == el.NFOType + "_" + el.NFOTypeRus + "#" + el.ReportTypeRus) == null)
                        ReportTypes.Add(new ReportType()
                        {
                            Id = el.NFOType + "_" + el.NFOTypeRus + "#" + el.ReportTypeRus,
                            Name = el.ReportTypeRus
                        });

                    #endregion

                    #region Типы отчетных периодов

                    // This is the full three-part Id, for example "x_y#z#q". The displayed Name
                    // comes from ReportPeriodTypeRus, while the Id uses the ReportPeriodType code
                    // that GetReportPeriod later splits out.
                    if (ReportPeriodTypes.FirstOrDefault(f => f.Id == el.NFOType + "_" + el.NFOTypeRus + "#" + el.ReportTypeRus + "#" + el.ReportPeriodType) == null)
                        ReportPeriodTypes.Add(new ReportPeriodType()
                        {
                            Id = el.NFOType + "_" + el.NFOTypeRus + "#" + el.ReportTypeRus + "#" + el.ReportPeriodType,
                            Name = el.ReportPeriodTypeRus
                        });
                    #endregion
                }
            }
            catch (FileNotFoundException)
            {
                // Only a missing file is handled. In that case GetNFOTypes returns an empty list,
                // and any other exception propagates to the caller of Load or of the path setter.
                _entryPoints = null;
            }
        }

        public IEnumerable<ReportType> GetReportType(NFOType nfoType)
        {
            // Matching entry points are joined to ReportTypes by their two-part Id. Each match
            // yields a fresh copy of the stored type, so several entry points with one report type
            // produce repeated Ids here.
            var reportTypes = _entryPoints
                .Where(f => f.NFOType + "_" + f.NFOTypeRus == nfoType.Id)
                .Join(ReportTypes, f1 => f1.NFOType + "_" + f1.NFOTypeRus + "#" + f1.ReportTypeRus, f2 => f2.Id, (f1, f2) => new ReportType() { Id = f2.Id, Name = f2.Name });
            var reportTypesList = new List<ReportType>();

            foreach (var el in reportTypes)
            {
                // Repeats are removed by Id, keeping the first in entry-point order.
                if (reportTypesList.Where(f => f.Id == el.Id).Count() == 0)
                    reportTypesList.Add(new ReportType() { Id = el.Id, Name = el.Name });
            }
            return reportTypesList;
        }
        public IEnumerable<ReportPeriodType> GetReportPeriodType(NFOType nfoType, ReportType reportType)
        {
            // An entry point counts as ODS when "ODS" appears in its XSD file name in any letter
            // case, but not at the very start, because IndexOf must be greater than 0.
            var odsMod = _entryPoints.Where(f => f.NFOType + "_" + f.NFOTypeRus == nfoType.Id
                                            && f.NFOType + "_" + f.NFOTypeRus + "#" + f.ReportTypeRus == reportType.Id
                                            && Path.GetFileName(f.PathToXsd).IndexOf("ODS", StringComparison.InvariantCultureIgnoreCase) > 0
                                               ).ToList();
            if (odsMod.Any())
            {
                var reportsPeriodTypeList = new List<ReportPeriodType>();

                // If any ODS entry point matches, the result is one synthetic type whose Id ends
                // in "#mods". It has no single EntryPoint and carries all matching ODS entry
                // points, and GetReportPeriod later picks among them by period code.
                reportsPeriodTypeList.Add(new ReportPeriodType() { Name = "Отчетность на конец месяца", Id = reportType.Id + "#mods", EntryPoint = null, OdsEntryPoints = odsMod });
                return reportsPeriodTypeList.ToArray();
            }
            else
            {
                // Otherwise each matching entry point is joined to its stored period type, and the
                // result carries that entry point in EntryPoint.
                return _entryPoints
                    .Where(f => f.NFOType + "_" + f.NFOTypeRus == nfoType.Id && f.NFOType + "_" + f.NFOTypeRus + "#" + f.ReportTypeRus == reportType.Id)
                    .Join(ReportPeriodTypes, f1 => f1.NFOType + "_" + f1.NFOTypeRus + "#" + f1.ReportTypeRus + "#" + f1.ReportPeriodType, f2 => f2.Id, (f1, f2) => new ReportPeriodType() { Name = f2.Name, Id = f2.Id, EntryPoint = f1 })
                    .Distinct();
            }

        }
        /// <summary>
        /// The period code is the third '#' segment of the Id, for example "q" from "x_y#z#q". An
        /// Id with fewer than three segments throws IndexOutOfRangeException, and every branch that
        /// runs reads _year.Value, so a null year throws. A code with no matching case returns an
        /// empty list.
        /// </summary>
        public IEnumerable<ReportPeriod> GetReportPeriod(ReportPeriodType _reportPeriodType, int? _year)
        {
            var resList = new List<ReportPeriod>();

            var prType = _reportPeriodType.Id.Split(new char[] { '#' })[2];
            switch (prType)
            {
                // This yields one period for each of the 12 months. Months 3, 6 and 9 use the
                // quarterly ("q") ODS entry point, month 12 the yearly ("y") one, and the rest the
                // monthly ("m") one. StartDate is always January 1, so every period counts from
                // the start of the year.
                case "mods"://for ODS
                    {
                        for (int m = 1; m <= 12; m++)
                        {
                            EntryPoint ep = null;
                            switch (m)
                            {
                                case 3:
                                case 6:
                                case 9:
                                    ep = _reportPeriodType.OdsEntryPoints.FirstOrDefault(p => p.ReportPeriodType == "q");
                                    // StartDatePackage is the first day of the quarter. EndDate is
                                    // the day before the first of the next month: for m = 6 the
                                    // package starts April 1 and the period ends June 30. In this
                                    // branch m is at most 9, so the m < 11 test is always true.
                                    resList.Add(new ReportPeriod()
                                    {
                                        EntryPoint = ep,
                                        ReportPeriodType = _reportPeriodType,
                                        StartDatePackage = new DateTime(_year.Value, m - 2, 1),
                                        StartDate = new DateTime(_year.Value, 1, 1),
                                        EndDate = new DateTime(_year.Value, m, new DateTime(m < 11 ? _year.Value : _year.Value + 1, m < 11 ? m + 1 : 1, 1).AddDays(-1).Day)
                                    });
                                    break;
                                case 12:
                                    ep = _reportPeriodType.OdsEntryPoints.FirstOrDefault(p => p.ReportPeriodType == "y");
                                    resList.Add(new ReportPeriod()
                                    {
                                        EntryPoint = ep,
                                        ReportPeriodType = _reportPeriodType,
                                        StartDatePackage = new DateTime(_year.Value, 1, 1),
                                        StartDate = new DateTime(_year.Value, 1, 1),
                                        EndDate = new DateTime(_year.Value, 12, 31)
                                    });
                                    break;
                                default:
                                    ep = _reportPeriodType.OdsEntryPoints.FirstOrDefault(p => p.ReportPeriodType == "m");
                                    // For other months, EndDate's day comes from the day before
                                    // the first of m + 1. For m = 2 that is 28 or 29 depending on
                                    // the year, and m is never 12 here, so m + 1 stays a valid
                                    // month.
                                    resList.Add(new ReportPeriod()
                                    {
                                        EntryPoint = ep,
                                        ReportPeriodType = _reportPeriodType,
                                        StartDatePackage = new DateTime(_year.Value, m, 1),
                                        StartDate = new DateTime(_year.Value, 1, 1),
                                        EndDate = new DateTime(_year.Value, m, new DateTime(_year.Value, m + 1, 1).AddDays(-1).Day)
                                    });
                                    break;
                            }
                            // The check runs after the period has been added, but the exception
                            // discards the whole list, so one missing ODS entry point for any
                            // month fails the call.
                            if (ep == null)
                                throw new Exception(String.Format("Не найдена точка входа ОДС для месяца {0}", m));
                        }
                    }
                    break;
                case "m":
                    {
                        // Because the loop stops before 12 and skips 3, 6 and 9, this produces
                        // eight periods: months 1, 2, 4, 5, 7, 8, 10 and 11.
                        for (int m = 1; m < 12; m++)
                        {
                            switch (m)
                            {
                                case 3:
                                case 6:
                                case 9:
                                    break;
                                default:
                                    resList.Add(new ReportPeriod()
                                    {
                                        EntryPoint = _reportPeriodType.EntryPoint,
                                        ReportPeriodType = _reportPeriodType,
                                        StartDatePackage = new DateTime(_year.Value, m, 1),
                                        StartDate = new DateTime(_year.Value, 1, 1),
                                        EndDate = new DateTime(_year.Value, m, new DateTime(_year.Value, m + 1, 1).AddDays(-1).Day)
                                    });
                                    break;
                            }
                        }
                    }
                    break;
                case "q":
                    {
                        // m takes the values 3, 6 and 9, so this gives three quarterly periods and
                        // none ending in December. Each one starts its package two months before
                        // m.
                        for (int m = 3; m < 12; m += 3)
                        {
                            resList.Add(new ReportPeriod()
                            {
                                EntryPoint = _reportPeriodType.EntryPoint,
                                ReportPeriodType = _reportPeriodType,
                                StartDatePackage = new DateTime(_year.Value, m - 2, 1),
                                StartDate = new DateTime(_year.Value, 1, 1),
                                EndDate = new DateTime(_year.Value, m, new DateTime(m < 11 ? _year.Value : _year.Value + 1, m < 11 ? m + 1 : 1, 1).AddDays(-1).Day)
                            });
                        }
                    }
                    break;
                case "y":
                    // One period covering the whole chosen year.
                    resList.Add(new ReportPeriod()
                    {
                        EntryPoint = _reportPeriodType.EntryPoint,
                        ReportPeriodType = _reportPeriodType,
                        StartDatePackage = new DateTime(_year.Value, 1, 1),
                        StartDate = new DateTime(_year.Value, 1, 1),
                        EndDate = new DateTime(_year.Value, 12, 31)
                    });
                    break;
                case "half_year":
                    // One period from January 1 to June 30 of the chosen year.
                    resList.Add(new ReportPeriod()
                    {
                        EntryPoint = _reportPeriodType.EntryPoint,
                        ReportPeriodType = _reportPeriodType,
                        StartDatePackage = new DateTime(_year.Value, 1, 1),
                        StartDate = new DateTime(_year.Value, 1, 1),
                        EndDate = new DateTime(_year.Value, 6, 30)
                    });
                    break;
                // A single period dated today's month and day in the chosen year, the day capped
                // at the length of that month.
                case "r":
                case "s":
                    resList.Add(new ReportPeriod()
                    {
                        EntryPoint = _reportPeriodType.EntryPoint,
                        ReportPeriodType = _reportPeriodType,
                        StartDate = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month))),
                        StartDatePackage = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month))),
                        EndDate = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month)))
                    });
                    break;
                case "w":
                    // Only StartDate is set here, so StartDatePackage and EndDate keep their
                    // default DateTime values.
                    resList.Add(new ReportPeriod()
                    {
                        EntryPoint = _reportPeriodType.EntryPoint,
                        ReportPeriodType = _reportPeriodType,
                        StartDate = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month)))
                    });
                    break;
                case "d":
                    // Set up the same way as "r" and "s": all three dates are today's month and
                    // day moved into the chosen year.
                    resList.Add(new ReportPeriod()
                    {
                        EntryPoint = _reportPeriodType.EntryPoint,
                        ReportPeriodType = _reportPeriodType,
                        StartDate = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month))),
                        StartDatePackage = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month))),
                        EndDate = new DateTime(_year.Value, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(_year.Value, DateTime.Today.Month)))
                    });
                    break;
            }

            return resList;
        }

        public List<NFOType> GetNFOTypes()
        {
            // If Load found no file, _entryPoints is null and an empty list is returned.
            var resLs = new List<NFOType>();
            if (_entryPoints == null)
                return resLs;
            foreach (var el in _entryPoints)
            {
                // First looks up the display name in NFOTypes. It finds a match because Load added
                // an NFOType for every Id built from _entryPoints.
                if (resLs.Where(f => f.Id == el.NFOType + "_" + el.NFOTypeRus).Count() == 0)
                    resLs.Add(new NFOType() { Id = el.NFOType + "_" + el.NFOTypeRus, Name = NFOTypes.Where(f1 => f1.Id == el.NFOType + "_" + el.NFOTypeRus).First().Name });
            }
            return resLs;
        }

        [XmlIgnore]
        public IEnumerable<NFOType> NFOTypes1
        {
            get
            {
                // The setter ignores its value. The getter reads _entryPoints, so it needs a
                // successful Load before it is used.
                return _entryPoints.Join(NFOTypes, f1 => f1.NFOType, f2 => f2.Id, (f1, f2) => f2).Distinct();
            }
            set
            {
            }
        }

        /// <summary>
        /// GetReportType joins against this list by Id, so a list assigned here must hold the same
        /// composite Ids that Load builds.
        /// </summary>
        public ObservableCollection<ReportType> ReportTypes { get => _reportTypes; set => _reportTypes = value; }

        /// <summary>
        /// GetReportPeriodType joins against this list by the three-part Id, and its Names become
        /// the displayed period type names.
        /// </summary>
        public ObservableCollection<ReportPeriodType> ReportPeriodTypes { get => _reportPeriodTypes; set => _reportPeriodTypes = value; }

        /// <summary>
        /// GetNFOTypes looks up names here. A replacement list that lacks an Id found in the entry
        /// points makes that lookup throw.
        /// </summary>
        public ObservableCollection<NFOType> NFOTypes { get => _nFOTypes; set => _nFOTypes = value; }
    }
}
