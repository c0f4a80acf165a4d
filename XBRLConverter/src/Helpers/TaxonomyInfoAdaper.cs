/*
 * Adapts the taxonomy of the located IDataService to the ITaxonomyInfo shape. Concepts and
 * ParameterValues are built on first read and then cached. Each concept's top-level element is
 * converted to the assertion model's type by an XML serialization round trip. Linkbases is rebuilt
 * as a new list on every read, and label lookups are forwarded. The data service is resolved
 * through ServiceLocator when the adapter is created, so the locator must be configured before
 * that.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.XML.www_w3_org_2001_XMLSchema;

namespace XBRLConverter.Helpers
{
    public class TaxonomyInfoAdaper : ITaxonomyInfo
    {
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();

        /// <summary>
        /// Cached after the first read, so concepts added to the taxonomy later are not included.
        /// </summary>
        public List<XBRLConverter.Assertion.Taxonomy.Concept> Concepts { get { return _concepts ?? (_concepts = GetConcepts()); } }
        public List<ParameterValue> ParameterValues { get { return _parameterValues ?? (_parameterValues = GetParameters()); } }

        /// <summary>
        /// A new copy is made on each read, so changing the returned list leaves the taxonomy's
        /// list unchanged.
        /// </summary>
        public List<string> Linkbases => new List<string>(_data.TaxonomyInfo.Taxonomy.LinkbaseRefs);

        private List<XBRLConverter.Assertion.Taxonomy.Concept> _concepts;
        private List<ParameterValue> _parameterValues;

        public List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label")
        {
            return _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(href, lang, role);
        }

        public List<String> GetElementLabelByHref(String href, String lang = "ru", String role = "http://www.xbrl.org/2008/role/label")
        {
           return _data.TaxonomyInfo.Taxonomy.GetElementLabelByHref(href, lang, role);
        }

        private List<XBRLConverter.Assertion.Taxonomy.Concept> GetConcepts()
        {
            List<XBRLConverter.Assertion.Taxonomy.Concept> result = new List<XBRLConverter.Assertion.Taxonomy.Concept>();

            foreach (var concept in _data.TaxonomyInfo.Taxonomy.Concepts)
            {
                var topLevelElement = SerializeDeserializeConvert<XBRLConverter.XML.www_w3_org_2001_XMLSchema.topLevelElement, XBRLConverter.Assertion.Taxonomy.topLevelElement>(concept.TopLevelElement);

                var concept1 = new XBRLConverter.Assertion.Taxonomy.Concept(concept.TargetNamespace, topLevelElement, concept.FileName);

                result.Add(concept1);
            }

            return result;
        }

        private List<XBRLConverter.Assertion.Taxonomy.ParameterValue> GetParameters()
        {
            List<XBRLConverter.Assertion.Taxonomy.ParameterValue> result = new List<Assertion.Taxonomy.ParameterValue>();

            foreach (var parameter in _data.TaxonomyInfo.Taxonomy.Parameters)
            {
                var name = parameter.Name.Name;

                // Keeps only parameters whose local name starts with "local" and ends with
                // "address"; all others are skipped.
                if (parameter.Name.Name.StartsWith("local") && parameter.Name.Name.EndsWith("address"))
                {
                    if (parameter.Name.Namespace == "http://parameters") name = "par:" + name;

                    // Without As, the type defaults to xs:string. Otherwise the As local name gets
                    // an xs: prefix, so decimal gives xs:decimal.
                    var type = parameter.As == null ? "xs:string" : "xs:" + parameter.As.Name;

                    var parameter1 = new XBRLConverter.Assertion.Taxonomy.ParameterValue(name, parameter.Select, parameter.Required, type, parameter.GetValue(null).GetResult<string>());

                    result.Add(parameter1);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes obj as XML with T1's serializer and reads the bytes back as T2, which yields a
        /// separate object. Deserialize throws if T2 does not accept T1's root element, and
        /// elements T2 does not know are dropped.
        /// </summary>
        public T2 SerializeDeserializeConvert<T1, T2>(T1 obj)
        {
            T2 result;

            // Both serializers are created again on every call.
            System.Xml.Serialization.XmlSerializer formatter1 = new System.Xml.Serialization.XmlSerializer(typeof(T1));
            System.Xml.Serialization.XmlSerializer formatter2 = new System.Xml.Serialization.XmlSerializer(typeof(T2));

            using (var ms = new System.IO.MemoryStream())
            {
                formatter1.Serialize(ms, obj);

                // Rewound so the reader starts at the written XML instead of the stream's end.
                ms.Position = 0;

                result = (T2)formatter2.Deserialize(ms);
            }

            return result;
        }
    }
}
