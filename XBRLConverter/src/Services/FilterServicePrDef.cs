/*
 * Keeps the package's default and user filters over dimension members up to date and tells other
 * services about changes through the mediator. The default filter is stored on the package and
 * maps each axis to the members that are switched off. The user filters map each key to a list of
 * axis filters whose members carry explicit selection flags. LoadEntryPointDefaultFilter builds a
 * starting default filter for the currency axis from the taxonomy's hypercubes. Changing the
 * default for an axis discards every user override for that axis, while renaming or deleting an
 * open dimension member updates both filters. The service registers with the mediator when it is
 * created and must be disposed to deregister.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TaxonomyReader;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Сервис работы с фильтром
    /// </summary>
    public class FilterServicePrDef : IFilterServicePrDef, IFilterService, IDisposable, INotifyMe
    {
        /// <summary>
        /// Handle returned by the mediator registration; Dispose uses it to unsubscribe.
        /// </summary>
        private MediatorEventWrapper eventWrapper;

        #region Поля
        /// <summary>
        /// Field initializers run before the constructor body, so the mediator is already resolved
        /// when the constructor registers with it.
        /// </summary>
        protected IConfigurationService _config = CommonServiceLocator.ServiceLocator.Current.GetInstance<IConfigurationService>();
        protected IMediatorService _mediator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediatorService>();
        protected ILogService _log = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>();
        protected IDataService _data = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
        protected IPathService _path = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPathService>();
        #endregion Поля
        /// <summary>
        /// Cached default filter that is reset to null when the package is closed or a unit is
        /// created or deleted.
        /// </summary>
        SerializableDictionary<string, List<DomainInfo>> _defaultFilter;

        #region Конструкторы
        /// <summary>
        /// Создание нового экземпляра сервиса
        /// </summary>
        public FilterServicePrDef()
        {
            eventWrapper = this._mediator.Register(this);
        }
        public void Dispose()
        {
            // The null-conditional call and the reset below make a second Dispose do nothing.
            eventWrapper?.Deregister();
            eventWrapper = null;
        }
        #endregion Конструкторы

        /// <summary>
        /// Builds a default filter whose only possible key is the currency axis, listing as
        /// deselected the currency members that have no matching unit in the package.
        /// </summary>
        public SerializableDictionary<string, List<DomainInfo>> LoadEntryPointDefaultFilter()
        {
            var filter = new SerializableDictionary<string, List<DomainInfo>>();
            // On any exception the error is logged and the filter built so far, possibly partial,
            // is returned.
            try
            {
                // измерение по умолчанию
                var dimRubQname = new XmlQualifiedName("Kod_ValyutyAxis", "http://www.cbr.ru/xbrl/udr/dim/dim-int");
                // известные (существующие) в пакете элементы
                HashSet<string> units = new HashSet<string>(_data.Package.Units.Select(p => p.Id));
                // перебор всех ролей отчетов
                foreach (var link in _data.TaxonomyInfo.Taxonomy.Links.Where(p => (p.link as definitionLink) != null))
                {
                    // Hypercubes attached to this definition role; roles without any are skipped.
                    List<HypercubeBase> lstHc;
                    // если в роли есть гиперкубы
                    if (!_data.TaxonomyInfo.Taxonomy.Dimensions.Hypercubes.HypercubesByLink.TryGetValue(link, out lstHc)) continue;
                    foreach (var hc in lstHc)
                    {
                        // The concept href is split on both slash kinds so that file paths work on
                        // either separator.
                        var concepts = hc.HCConcept.href.Split('/', '\\');
                        string axId = concepts[concepts.Length - 1] + link.role;
                        // если есть измерение по умолчанию
                        if (!hc.HypercubeDimensions.TryGetValue(dimRubQname, out HypercubeDimension dim)) continue;
                        List<DomainInfo> lstMbrCrc;
                        filter.TryGetValue("dim-int_Kod_ValyutyAxis", out lstMbrCrc);
                        // Once the currency axis has an entry, later hypercubes are skipped, so
                        // the first hypercube that yields values decides the whole list.
                        if (lstMbrCrc != null) continue;
                        // Уже есть в фильтре представитель измерения
                        HypercubeExplicitDimension edim = dim as HypercubeExplicitDimension;
                        // Only explicit dimensions have an enumerable member set; typed ones are
                        // skipped.
                        if (edim == null) continue;
                        List<DomainInfo> lstValues = new List<DomainInfo>();
                        // перебор всех представителей
                        foreach (XmlQualifiedName rubXml in edim.EffectiveMembers.Keys)
                        {
                            // Only members whose name starts with this prefix are treated as
                            // currencies.
                            if (!rubXml.Name.StartsWith("Valyuta_")) continue;
                            // выделяем код валюты из кода пpедставителя
                            string crc = rubXml.Name.Substring(11, 3);
                            // проверка на предмет существования значения кода в пакете
                            if (units.Contains(crc, StringComparer.InvariantCultureIgnoreCase)) continue;
                            // Reaching here means the code matched no package unit, so the member
                            // is recorded as deselected under its prefixed id.
                            DomainInfo domInfo = new DomainInfo();
                            domInfo.Id = $"mem-int_{rubXml.Name}";
                            domInfo.IsSelected = false;
                            lstValues.Add(domInfo);
                        }
                        // A hypercube that adds no values leaves the axis key absent, so the next
                        // hypercube still gets a chance.
                        if (lstValues.Count <= 0) continue;
                        if (lstMbrCrc == null)
                        {
                            lstMbrCrc = new List<DomainInfo>();
                            filter.Add("dim-int_Kod_ValyutyAxis", lstMbrCrc);
                        }
                        foreach (var item in lstValues) lstMbrCrc.Add(item);
                    }
                }
                return filter;
            }
            catch (Exception ex)
            {
                _log.Write("Ошибка при загрузке фильтра по умолчанию: " + ex.Message, LogLevelEnum.Error, ex);
            }
            return filter;
        }
        /// <summary>
        /// Фильтр по умолчанию
        /// </summary>
        public SerializableDictionary<string, List<DomainInfo>> DefaultFilter
        {
            // Reads and writes go straight to the package, so the filter is lost when the package
            // is replaced.
            get { return _data.Package.DefaultFilter; }
            set { _data.Package.DefaultFilter = value; }
        }

        /// <summary>
        /// Фильтр пользователя
        /// </summary>
        public SerializableDictionary<string, List<AxisFilter>> CustomFilter
        {
            get { return _data.Package.CustomFilter; }
            set { _data.Package.CustomFilter = value; }
        }

        /// <summary>
        /// Применить изменения к пользовательскому фильтру
        /// </summary>
        /// <param name="key"></param>
        /// <param name="changes"></param>
        public void ApplyCustomFilterChanges(string key, Dictionary<string, Dictionary<string, bool>> changes)
        {
            // Creates the key's list on first use so that changes can always be applied.
            List<AxisFilter> lstFilter = null;
            if (!CustomFilter.TryGetValue(key, out lstFilter))
            {
                lstFilter = new List<AxisFilter>();
                CustomFilter.Add(key, lstFilter);
            }
            foreach (string axId in changes.Keys)
            {
                // Looks for an existing axis filter by id and creates an empty one if none exists.
                var axFilter = lstFilter.FirstOrDefault(p => p.Id == axId);
                if (axFilter == null)
                {
                    axFilter = new AxisFilter()
                    {
                        Id = axId,
                        Members = new List<DomainInfo>()
                    };
                    lstFilter.Add(axFilter);
                }
                // User filters keep members with either flag: a new member is added with its flag
                // and an existing one is overwritten.
                foreach (string mId in changes[axId].Keys)
                {
                    var mFilter = axFilter.Members.FirstOrDefault(p => p.Id == mId);
                    bool isSelected = changes[axId][mId];
                    if (mFilter == null)
                    {
                        mFilter = new DomainInfo()
                        {
                            Id = mId,
                            IsSelected = isSelected
                        };
                        axFilter.Members.Add(mFilter);
                    }
                    else
                    {
                        mFilter.IsSelected = isSelected;
                    }
                }
                // An axis filter can only be empty here if the change set for that axis had no
                // members; such filters are not kept.
                if (!axFilter.Members.Any()) CustomFilter[key].Remove(axFilter);
            }
            // Drops the key when no axis filters remain, then notifies listeners once for the
            // whole batch.
            if (!CustomFilter[key].Any()) CustomFilter.Remove(key);
            _mediator.Notify(MessageType.CustomFilterChanged);
        }

        /// <summary>
        /// Применить изменения к фильтру по умолчанию
        /// </summary>
        /// <param name="changes"></param>
        public void SetDefaultFilterChanges(Dictionary<string, Dictionary<string, bool>> changes)
        {
            // The default filter keeps only deselected members: deselecting adds or updates an
            // entry, while selecting removes it. For example, deselecting A and then selecting it
            // again leaves the axis with no entry.
            List<DomainInfo> lstFilter = null;
            foreach (string axId in changes.Keys)
            {
                if (!DefaultFilter.TryGetValue(axId, out lstFilter))
                {
                    lstFilter = new List<DomainInfo>();
                    DefaultFilter.Add(axId, lstFilter);
                }
                foreach (string mId in changes[axId].Keys)
                {
                    var mFilter = lstFilter.FirstOrDefault(p => p.Id == mId);
                    bool isSelected = changes[axId][mId];
                    if (mFilter == null)
                    {
                        if (!isSelected)
                        {
                            mFilter = new DomainInfo()
                            {
                                Id = mId,
                                IsSelected = false
                            };
                            lstFilter.Add(mFilter);
                        }
                    }
                    else
                    {
                        if (!isSelected) mFilter.IsSelected = false;
                        else lstFilter.Remove(mFilter);
                    }
                }
                // An axis with no deselected members is removed from the dictionary altogether.
                if (!lstFilter.Any()) DefaultFilter.Remove(axId);
                // проверка пользовательских фильтров на предмет удаления записей
                var customKeys = CustomFilter.Keys;
                // Keys are collected first and removed after the loop because the dictionary
                // cannot change while its keys are being enumerated.
                List<string> lstDel = new List<string>();
                foreach (string customKey in customKeys)
                {
                    var axfedList = CustomFilter[customKey];
                    // Iterates over a copy because matching axis filters are removed from the same
                    // list inside the loop.
                    foreach (var axfed in CustomFilter[customKey].ToArray())
                    {
                        // Every user override for an axis whose default changed is discarded, so
                        // the new default applies everywhere.
                        if (axfed.Id == axId) axfedList.Remove(axfed);
                    }
                    if (axfedList.Count == 0) lstDel.Add(customKey);
                }
                foreach (string delkey in lstDel) CustomFilter.Remove(delkey);
            }
            _mediator.Notify(MessageType.DefaultFilterChanged);
        }

        /// <summary>
        /// Изменить значение открытого представителя в фильтрах
        /// </summary>
        public void RenameOpenDimensionMember(string axisId, string memberValueOld, string memberValueNew)
        {
            // Separate flags make sure each filter kind is announced only when it actually
            // changed.
            bool hasChanges = false;
            bool hasDefChanges = false;
            List<DomainInfo> lstFilter = null;
            // фильтр по умолчанию
            if (DefaultFilter.TryGetValue(axisId, out lstFilter))
            {
                // Matches are copied into a list before their ids change, so the query is not
                // re-run over entries that are being edited.
                var arrayMembers = lstFilter.Where(p => p.Id == memberValueOld).ToList();
                foreach (DomainInfo mFilter in arrayMembers)
                {
                    mFilter.Id = memberValueNew;
                    hasDefChanges = true;
                }
            }
            // пользовательские фильтры
            foreach (var key in CustomFilter.Keys)
            {
                // Renames the member in every user filter's axis entry with the same id; entries
                // for other axes are left as they are.
                foreach (var axisFiltr in CustomFilter[key])
                {
                    if (axisFiltr.Id != axisId) continue;
                    var arrayMembers = axisFiltr.Members.Where(p => p.Id == memberValueOld).ToList();
                    foreach (DomainInfo mFilter in arrayMembers)
                    {
                        mFilter.Id = memberValueNew;
                        hasChanges = true;
                    }
                }
            }
            if (hasChanges) _mediator.Notify(MessageType.CustomFilterChanged);
            if (hasDefChanges) _mediator.Notify(MessageType.DefaultFilterChanged);
        }

        /// <summary>
        /// Удалить представителя открытого измерения из фильтров
        /// </summary>
        /// <param name="axisId">Измерение</param>
        /// <param name="memberValue">Значение</param>
        public void DeleteOpenDimensionMember(string axisId, string memberValue)
        {
            bool hasChanges = false;
            bool hasDefChanges = false;
            List<DomainInfo> lstFilter = null;
            // фильтр по умолчанию
            if (DefaultFilter.TryGetValue(axisId, out lstFilter))
            {
                // Matches are collected first because removing them while the query runs would
                // change the list being read.
                var delMember = lstFilter.Where(p => p.Id == memberValue).ToList();
                foreach (DomainInfo mFilter in delMember)
                {
                    lstFilter.Remove(mFilter);
                    hasDefChanges = true;
                }
                // Removes the axis from the default filter once its last member is gone.
                if (lstFilter.Count == 0) DefaultFilter.Remove(axisId);
            }
            // пользовательские фильтры
            var customKeys = CustomFilter.Keys;
            List<string> lstDelKey = new List<string>();
            foreach (string customKey in customKeys)
            {
                var axfedList = CustomFilter[customKey];
                // Empty axis filters and keys are gathered in lists and removed only after their
                // enumerations finish.
                List<AxisFilter> lstDelAxis = new List<AxisFilter>();
                foreach (var axfed in CustomFilter[customKey])
                {
                    if (axfed.Id != axisId) continue;
                    var delMember = axfed.Members.Where(p => p.Id == memberValue).ToList();
                    foreach (DomainInfo mFilter in delMember)
                    {
                        axfed.Members.Remove(mFilter);
                        hasChanges = true;
                    }
                    if (axfed.Members.Count == 0) lstDelAxis.Add(axfed);
                }
                foreach (AxisFilter axf in lstDelAxis) axfedList.Remove(axf);
                if (axfedList.Count == 0) lstDelKey.Add(customKey);
            }
            foreach (string delkey in lstDelKey) CustomFilter.Remove(delkey);
            if (hasChanges) _mediator.Notify(MessageType.CustomFilterChanged);
            if (hasDefChanges) _mediator.Notify(MessageType.DefaultFilterChanged);
        }
        #region Методы INotifyMe
        /// <summary>
        /// Closing the package clears the cached state; creating or deleting a unit only resets the
        /// cached default filter, since the currency entries depend on the package's units.
        /// </summary>
        public virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            if (messageType == MessageType.PackageSetNull)
            {
                Clear();
                return;
            }
            if (messageType == MessageType.PackageUnitCreated || messageType == MessageType.PackageUnitDeleted)
                _defaultFilter = null;
        }

        /// <summary>
        /// Resets the cached default filter; the filters stored on the package are not touched
        /// here.
        /// </summary>
        private void Clear()
        {
            _defaultFilter = null;
        }
        #endregion Методы INotifyMe
    }
}
