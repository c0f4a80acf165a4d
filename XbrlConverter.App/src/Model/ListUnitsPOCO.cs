/*
 * Serializes a list of units to XML under a listUnits root and a ListUnitsAll array element.
 */
using System.Collections.Generic;
using XbrlConverter.Model;
using XbrlConverter.Instance;

namespace XbrlConverter.Model
{
    [System.Xml.Serialization.XmlRoot("listUnits")]
    public class ListUnitsPOCO
    {
        [System.Xml.Serialization.XmlArray("ListUnitsAll")]
        public List<XbrlConverter.Instance.Unit> ListUnitsAll;

    }
}
