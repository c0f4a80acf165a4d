/*
 * Gives linkbase readers shared constants and two helpers: one shortens a locator href to a file
 * name plus fragment, and the other fetches an index bucket from a lookup table.
 */
using System;
using System.Collections.Generic;
using TaxonomyReader.Hash;
using TaxonomyReader.Helper;
using TaxonomyReader.Model.XmlObject;

namespace TaxonomyReader.Controller
{
    internal abstract class LinkbaseXmlReaderBase
    {
        protected const String ROLE_REF_DEFAULT_STRING = "http://www.xbrl.org/2003/role/link";
        protected const String ARC_USE_PROHOBIT_STRING = "prohibit";
        protected readonly String _labelRoleToDescriptionString = LabelRole.label.ToDescriptionString();
        protected String GetHref(String href)
        {
            // Keeps only the last '/' segment before '#', e.g. ../base/schema.xsd#Assets becomes
            // schema.xsd#Assets.
            var paths = href.Split(new[] { '#' });
            if (paths[0].Contains(@"/"))
            {
                var dirParts = paths[0].Split(new[] { '/' });
                paths[0] = dirParts[dirParts.Length - 1];
            }
            return paths[0] + "#" + paths[1];
        }
        protected List<Int32> GetFilteredIds(HashTable<Int32, List<Int32>> keyTable, Int32 key)
        {
            // Returns the stored bucket itself, so callers should only read it.
            if (keyTable.TryGetValue(key, out var locatorIndices))
            {
                return locatorIndices;
            }
            return new List<Int32>();
        }
    }
}
