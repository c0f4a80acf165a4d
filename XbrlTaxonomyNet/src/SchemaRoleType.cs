/*
 * Role type declared in a schema, holding its URI, definition text and the elements it may be used
 * on.
 */
using System.Collections.Generic;

namespace XbrlTaxonomyNet
{
    public class SchemaRoleType
    {
        private List<string> _usedOn;
        public string id { get; set; }
        public string roleURI { get; set; }
        public string definition { get; set; }

        public List<string> usedOn
        {
            get
            {
                // Created on first read, so usedOn is never null.
                return _usedOn ??= new List<string>();
            }
        }

    }
}
