using System.IO;
using System.Xml.Serialization;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;
using Xunit;

namespace XbrlConverter.Tests.Taxonomy
{
    public class ConceptRestrictionsTests
    {
        // Facets in both forms a concept can carry them: a complex type with simple content and an
        // inline simple type; and an xs:date concept, which gets the date check.
        private const string Schema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:xbrli='http://www.xbrl.org/2003/instance' targetNamespace='http://www.example.com/xbrl/test'>
  <xs:element name='Inn' id='ex_Inn' substitutionGroup='xbrli:item' xbrli:periodType='instant'>
    <xs:complexType><xs:simpleContent><xs:restriction base='xbrli:stringItemType'>
      <xs:pattern value='[0-9]+'/><xs:length value='10'/>
    </xs:restriction></xs:simpleContent></xs:complexType>
  </xs:element>
  <xs:element name='Share' id='ex_Share'>
    <xs:simpleType><xs:restriction base='xs:decimal'>
      <xs:minInclusive value='0'/><xs:maxExclusive value='1'/><xs:fractionDigits value='2'/>
    </xs:restriction></xs:simpleType>
  </xs:element>
  <xs:element name='Signed' id='ex_Signed' type='xs:date'/>
</xs:schema>";

        [Fact]
        public void Check_AcceptsValuesWithinTheFacetsAndRefusesOthers()
        {
            var s = (schema)new XmlSerializer(typeof(schema)).Deserialize(new StringReader(Schema));
            var taxonomy = new TaxonomyXBRL();
            var inn = new Concept(s.targetNamespace, s.element[0], taxonomy, null).Restrictions;
            var share = new Concept(s.targetNamespace, s.element[1], taxonomy, null).Restrictions;
            var signed = new Concept(s.targetNamespace, s.element[2], taxonomy, null).Restrictions;

            Assert.True(inn.Check("7707083893"));
            Assert.False(inn.Check("770708389"));
            Assert.False(inn.Check("77O7083893"));
            Assert.True(share.Check("0.25"));
            Assert.False(share.Check("1"));
            Assert.False(share.Check("0.125"));
            Assert.Contains("после запятой: 2", share.ErrorInfo);
            Assert.True(signed.Check("2024-03-05"));
            Assert.False(signed.Check("05.03.2024"));
        }

        // The schema-only name escapes \i and \c, outside and inside a character class, and a sign,
        // which totalDigits does not count.
        private const string NamesAndDigits = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='http://www.example.com/xbrl/test'>
  <xs:element name='Code' id='ex_Code'><xs:simpleType><xs:restriction base='xs:string'><xs:pattern value='\i(\c|\i|\d|(_)|(-))*'/></xs:restriction></xs:simpleType></xs:element>
  <xs:element name='NCName' id='ex_NCName'><xs:simpleType><xs:restriction base='xs:string'><xs:pattern value='[\i-[:]][\c-[:]]*'/></xs:restriction></xs:simpleType></xs:element>
  <xs:element name='Delta' id='ex_Delta'><xs:simpleType><xs:restriction base='xs:decimal'><xs:totalDigits value='3'/></xs:restriction></xs:simpleType></xs:element>
</xs:schema>";

        [Fact]
        public void Check_ReadsTheSchemaNameEscapesAndDoesNotCountTheSign()
        {
            var s = (schema)new XmlSerializer(typeof(schema)).Deserialize(new StringReader(NamesAndDigits));
            var taxonomy = new TaxonomyXBRL();
            var code = new Concept(s.targetNamespace, s.element[0], taxonomy, null).Restrictions;
            var ncname = new Concept(s.targetNamespace, s.element[1], taxonomy, null).Restrictions;
            var delta = new Concept(s.targetNamespace, s.element[2], taxonomy, null).Restrictions;

            Assert.True(code.Check("ОКУД-0409"));
            Assert.False(code.Check("1abc"));
            Assert.True(ncname.Check("Счёт_1.2"));
            Assert.False(ncname.Check("ex:Account"));
            Assert.True(delta.Check("-123"));
            Assert.False(delta.Check("-1234"));
        }
    }
}
