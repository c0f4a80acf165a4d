using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaxonomyReader;
using XBRLConverter.Model;

namespace XBRLConverter.Xbrl_Handle
{
    /// <summary>
    /// Describes an enumerated type: its allowed items keyed by string and the role where they
    /// apply.
    /// </summary>
    public interface IEnumItems
    {
        /// <summary>
        /// Tип элемента перечисления
        /// </summary>
        XsdType ElType { get; }
        /// <summary>
        /// Перечислимые элементы
        /// </summary>
        Dictionary<string, string> EnumItems { get; }
        /// <summary>
        /// Роль в которой можно использовать
        /// </summary>
        string EnumRole { get; }
        /// <summary>
        /// Observable so that bound WPF lists refresh when domain elements are added or removed.
        /// </summary>
        ObservableCollection<DomainElement> DomainElements { get; }
    }
}
