/*
 * Describes one role type: its URI, id, definition text and the linkbase types it may be used on.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class RoleTypeBO
    {
        public string RoleUri { get; set; }

        public string Id { get; set; }

        public string Definition { get; set; }

        public List<LinkBaseType> LinkUsedOn { get; set; }
    }
}
