/*
 * Adapts the taxonomy held by the data service to the ITaxonomyInfo shape. Concepts and
 * ParameterValues are built on first access and cached for the life of the instance, while
 * Linkbases and the label lookups read through to the service on every call. Each concept's
 * top-level element is converted between two same-named types by an XML serialize and deserialize
 * round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Services;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace XbrlConverter.App.Helpers
{
    public class TaxonomyInfoAdaper : ITaxonomyInfo
    {
        /// <summary>
        /// Resolved once, when the instance is created, from the default Ioc container; every
        /// member reads the taxonomy through it.
        /// </summary>
        protected IDataService _data = Ioc.Default.GetService<IDataService>();

        public TaxonomyInfoAdaper(){ }
        private List<Concept> _concepts;

        private List<ParameterValue> _parameterValues;

        /// <summary>
        /// Built on first read and then reused, so later changes to the service's taxonomy do not
        /// show up here.
        /// </summary>
        public List<Concept> Concepts => _concepts ?? (_concepts=GetConcepts());

        public List<ParameterValue> ParameterValues => _parameterValues ?? (_parameterValues=GetParameters());

        /// <summary>
        /// Copies the linkbase references into a new list on each access, so callers can change the
        /// result without touching the taxonomy.
        /// </summary>
        public List<string> Linkbases => new List<string>(_data.TaxonomyInfo.Taxonomy.LinkbaseRefs);

        public List<string> GetConceptLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2003/role/label")
        {
            return _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(href, lang, role).ToList();
        }

        public List<string> GetElementLabelByHref(string href, string lang = "ru", string role = "http://www.xbrl.org/2008/role/label")
        {
            return _data.TaxonomyInfo.Taxonomy.GetElementLabelByHref(href, lang, role).ToList();
        }

        private List<Concept> GetConcepts()
        {
            var concepts = new List<Concept>();
            foreach (var concept in _data.TaxonomyInfo.Taxonomy.Concepts)
            {
                // The XML round trip maps the source element onto the assertion-side type by
                // matching element and attribute names; content with no counterpart is ignored by
                // XmlSerializer.
                var topLevelElement = this.SerializeDeserializeConvert<XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema.topLevelElement, XbrlConverter.Assertion.Taxonomy.topLevelElement>(concept.TopLevelElement);
                var c = new Concept(concept.TargetNamespace, topLevelElement, concept.FileName);
                concepts.Add(c);
            }

            return concepts;
        }
        private List<ParameterValue> GetParameters()
        {
            var parameterValues = new List<ParameterValue>();

            foreach (var parameter in _data.TaxonomyInfo.Taxonomy.Parameters)
            {
                var name = parameter.Name.Name;
                // Only parameters whose local name starts with "local" and ends with "address" are
                // kept; all others are skipped.
                if (parameter.Name.Name.StartsWith("local") && parameter.Name.Name.EndsWith("address"))
                {
                    // Parameters in this namespace get a "par:" prefix, for example a name ending
                    // in "address" becomes "par:" followed by that name.
                    if (parameter.Name.Namespace == "http://parameters")
                    {
                        name = "par:" + name;
                    }

                    // A declared type named "decimal" gives "xs:decimal"; with no declared type
                    // the value is treated as "xs:string".
                    var type = parameter.As == null ? "xs:string" : "xs:" + parameter.As.Name;
                    var pv = new ParameterValue(name, parameter.Select, parameter.Required, type, parameter.GetValue(null).GetResult<string>());
                    parameterValues.Add(pv);
                }
            }
            
            return parameterValues;
        }

        public T2 SerializeDeserializeConvert<T1, T2>(T1 obj)
        {
            T2 _obj;
            var serializer1 = new XmlSerializer(typeof(T1));
            var serializer2 = new XmlSerializer(typeof(T2));
            
            using (MemoryStream m = new MemoryStream())
            {
                serializer1.Serialize(m, obj);
                // The stream must be rewound after writing, or the deserializer would start
                // reading at its end.
                m.Position = 0;
                _obj = (T2)serializer2.Deserialize(m);
            }

            return _obj;
        }
    }
}
