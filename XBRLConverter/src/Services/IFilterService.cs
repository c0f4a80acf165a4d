/*
 * Holds a default filter and custom filters, both serializable dictionaries keyed by string, and
 * offers operations to rename or delete open dimension members and to apply change sets.
 */
using System.Collections.Generic;
using XBRLConverter.Model;

namespace XBRLConverter.Services
{
    public interface IFilterService
    {
        SerializableDictionary<string, List<DomainInfo>> DefaultFilter { get; set; }

        /// <summary>
        /// XML файл, инициализируемый при создании созании пакета
        /// </summary>
        SerializableDictionary<string, List<AxisFilter>> CustomFilter { get; set; }
        void RenameOpenDimensionMember(string axisId, string memberValueOld, string memberValueNew);
        void DeleteOpenDimensionMember(string axisId, string memberValue);
        /// <summary>
        /// A change set maps a string to a dictionary of string-to-bool flags; this variant also
        /// takes a string key, while SetDefaultFilterChanges does not.
        /// </summary>
        void ApplyCustomFilterChanges(string key, Dictionary<string, Dictionary<string, bool>> changes);
        void SetDefaultFilterChanges(Dictionary<string, Dictionary<string, bool>> changes);
    }
}
