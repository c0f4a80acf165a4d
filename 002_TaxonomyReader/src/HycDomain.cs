/*
 * Node of a domain tree. ChildDomains point down and ParentDomain points back up, alongside flags
 * for typed, selected and global domains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TaxonomyReader
{
    [Serializable]
    public class HycDomain : TaxonomyObject
    {
        public string Initial_Domain_Href { get; set; }
        public string Domain_Title { get; set; }
        public string Domain_Label { get; set; }
        public ArcRole ArcRole { get; set; }
        public List<HycDomain> ChildDomains { get; set; }
        public HycDomain ParentDomain { get; set; }
        public string DisplayName { get; set; }
        public bool IsTyped { get; set; }
        public bool IsSelected { get; set; }
        public string OldName { get; set; }
        public bool IsGlobal { get; set; }
    }
}
