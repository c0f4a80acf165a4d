using System;
using System.Reflection;
using XbrlConverter.Assertion.Utilities;
using log4net;

namespace XbrlConverter.Assertion.Linkbase
{
    [Serializable]
    public class RoleRef
    {
        private static readonly ILog log = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        //Schema name is the value of the href attribute 
        internal string href;
        //The value of the schemaLocation attribute that is contained in 'xsi' format of href, if exist
        internal string schemaUri;
        //The unique ID of this particular role
        internal string id;
        //The role Uri
        //XBRL 2.1 specification 3.5.2.4: roleURI must be unique for each role element. The convention is
        //that the roleURI should be an http URI containing the publication year, month, day
        //in the form http://<authority>/role/<leadingURIpart>YYYY-MM-DD, but this is not required.
        internal string roleUri;
        
        private XbrlDocument parentDocument;

        internal XbrlDocument ParentDocument { get => parentDocument; set => parentDocument = value; }

        /// <summary>
        /// This leaves href null, so GetSchemaName and GetId cannot be used until SetHref has been
        /// called.
        /// </summary>
        public RoleRef() {}
        public RoleRef(XbrlDocument document, string hrefArg, string uriArg)
        {
            log.Debug("Creating ArcRoleRef: " + uriArg + "-" + hrefArg); 
            href = hrefArg;
            // href must already be assigned. Construction throws XbrlException when href has no
            // '#'.
            schemaUri = GetSchemaName();
            id = GetId();
            roleUri = uriArg;
            parentDocument = document;
        }
        internal string GetSchemaName()
        {
            // For example, "a.xsd#r1" gives "a.xsd" here and "r1" from GetId. Any parts after a
            // second '#' are ignored.
            var parts = href.Split('#');

            if (parts.Length < 2)
            {
                throw new XbrlException("Can't split href: " + href);
            }
            return parts[0];
        }


        //Retrieve the id part of the href attribute. (For example, if href is 
        //"http://www.xbrl.org/lrr/arcrole/extensions-2006-03-31.xsd#element-reference11",
        //it would return "element-reference11".
        public string GetId()
        {
            var parts = href.Split('#');

            if (parts.Length < 2)
            {
                throw new XbrlException("Can't split href: " + href);
            }
            return parts[1];
        }
        internal string GetHref()
        {
            return href;
        }
        /// <summary>
        /// schemaUri and id are not recomputed, so they keep the values derived at construction.
        /// </summary>
        internal void SetHref(string s)
        {
            this.href = s;
        }
    }
}
