/*
 * Shared constants and helpers for linkbase readers: default link role, prohibit use value,
 * standard label role text, href shortening and lookups in hash-keyed id tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaxonomyReader.Hash;

namespace TaxonomyReader.Controller
{
    internal abstract class LinkbaseXmlReaderBase
    {
        #region MEMBERS

        protected const string ROLE_REF_DEFAULT_STRING = "http://www.xbrl.org/2003/role/link";
        protected const string ARC_USE_PROHOBIT_STRING = "prohibit";
        protected readonly string _labelRoleToDescriptionString = LabelRole.label.ToDescriptionString();

        #endregion

        #region PROTECTED METHODS

        /// <summary>
        /// Example: "../core/x.xsd#id" gives "x.xsd#id"; the href needs a '#' part.
        /// </summary>
        protected string GetHref(string href)
        {
            string[] hrefParts = href.Split('#');
            if (hrefParts[0].Contains('/'))
            {
                string[] hrefPath = hrefParts[0].Split('/');
                hrefParts[0] = hrefPath[hrefPath.Length - 1];
            }

            return hrefParts[0] + "#" + hrefParts[1];
        }

        /// <summary>
        /// A miss returns a new empty list, so callers can loop without a null check.
        /// </summary>
        protected List<int> GetFilteredIds(HashTable<int, List<int>> keyTable, int key)
        {
            List<int> filteredIds;
            if (keyTable.TryGetValue(key, out filteredIds))
            {
                return filteredIds;
            }
            return new List<int>();
        }

        #endregion
    }
}
