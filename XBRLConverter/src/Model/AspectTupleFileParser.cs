/*
 * Reads a semicolon-separated file and turns each data row into one row of aspect values. The
 * constructor runs ParseCsv, which keeps the header's field count and the remaining rows. It then
 * runs LoadAspects, which needs those rows and maps every cell through
 * TupleMember.GetTupleMemberDimension, using the data and mediator services taken from the service
 * locator. In Tuples, columns are matched to the aspects list by position, not by header name.
 * AspectTupleContextMember is a value-equality record of an aspect's dimension, member and period
 * dates.
 */
using CommonServiceLocator;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
    public class AspectTupleFileParser
    {
        /// <summary>
        /// Resolved when the object is created, before the constructor body runs, so the service
        /// locator must be configured first.
        /// </summary>
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();
        protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();
        private string _fileName;
        private List<AspectNode> _aspects;
        private TableFilter _filter;

        public List<AspectNode> Aspects => _aspects;

        /// <summary>
        /// Tuples[i, j] is the value of aspect _aspects[j] in data row i, and it is set once in the
        /// constructor.
        /// </summary>
        public TupleMember[,] Tuples { get; }
        public int NumAspects { get => _numAspects; }
        public int NumFields { get => _numFields; }

        private int _numAspects = 0;
        /// <summary>
        /// Field count of the header line; the row check in LoadAspects compares against
        /// _numAspects, not this.
        /// </summary>
        private int _numFields = 0;

        private string[] _headers;
        private List<string[]> _rows;

        public AspectTupleFileParser(string fileName, List<AspectNode> aspects, TableFilter filter)
        {
            _fileName = fileName;
            _aspects = aspects;
            _filter = filter;
            _numAspects = _aspects.Count;
            ParseCsv();
            Tuples = LoadAspects();

        }
        private void ParseCsv()
        {
            // Code page 1251 is the Windows Cyrillic encoding. Lines beginning with # are skipped,
            // and quoted fields may contain the delimiter.
            using (TextFieldParser parser = new TextFieldParser(_fileName, Encoding.GetEncoding(1251)))
            {
                parser.CommentTokens = new string[] { "#" };
                parser.SetDelimiters(new string[] { ";" });
                parser.HasFieldsEnclosedInQuotes = true;

                // Skip over white space
                parser.TrimWhiteSpace = true;
                // The first record is the header. For an empty file ReadFields returns null, and
                // the Count() call then throws.
                string[] headers = parser.ReadFields();
                _numFields = headers.Count();
                _rows = new List<string[]>();
                while (!parser.EndOfData)
                {
                    string[] fields = parser.ReadFields();
                    _rows.Add(fields);
                }
            }
        }
        private TupleMember[,] LoadAspects()
        {
            // Для каждой записи создадим кортеж значений осей.
            TupleMember[,] tuples = new TupleMember[_rows.Count, _numAspects];
            for (int i = 0; i < _rows.Count; i++)
            {
                string[] items = _rows[i];
                int len = items.Length;
                // Every row must have exactly one field per aspect; otherwise the whole load fails
                // with an exception.
                if (len != _numAspects)
                    throw new Exception("Число полей в файле CSV не равно чиcлу осей.");
                for (int index = 0; index < len; index++)
                {
                    string value = items[index];
                    // A blank cell is rejected. The message names the aspect by its Russian
                    // standard label, looked up through the taxonomy, and the name is empty when
                    // no label is found.
                    if (String.IsNullOrWhiteSpace(value))
                    {
                        var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(_aspects[index].AspectName.GetQname());
                        var hs = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(concept.href, "ru", "http://www.xbrl.org/2003/role/label");
                        var conceptname = hs?.FirstOrDefault() ;
                        throw new Exception($"Пустое значение оси \"{conceptname}\"");
                    }
                    tuples[i, index] = TupleMember.GetTupleMemberDimension(_data, _mediator,_filter,_aspects[index].AspectName, value, null, true);
                }
            }
            return tuples;
        }

    }

    /// <summary>
    /// Контекст ресурса TupleMember
    /// </summary>
    class AspectTupleContextMember : IEquatable<AspectTupleContextMember>
    {
        public AspectNode Aspect;
        public System.Xml.XmlQualifiedName Dimension;
        public System.Xml.XmlQualifiedName ExplicitMember;
        public string TypedMember;


        /// <summary>
        /// DateTime.MinValue marks a date that is not set; the three dates take part in equality
        /// like the other fields.
        /// </summary>
        public DateTime DateInstant = DateTime.MinValue;
        public DateTime DateStart = DateTime.MinValue;
        public DateTime DateEnd = DateTime.MinValue;

        public override bool Equals(object obj)
        {
            return Equals(obj as AspectTupleContextMember);
        }

        /// <summary>
        /// Two members are equal only when all seven fields match. The qualified names use default
        /// equality, and TypedMember uses ordinal string comparison.
        /// </summary>
        public bool Equals(AspectTupleContextMember other)
        {
            return other != null &&
                   EqualityComparer<AspectNode>.Default.Equals(Aspect, other.Aspect) &&
                   EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(Dimension, other.Dimension) &&
                   EqualityComparer<System.Xml.XmlQualifiedName>.Default.Equals(ExplicitMember, other.ExplicitMember) &&
                   TypedMember == other.TypedMember &&
                   DateInstant == other.DateInstant &&
                   DateStart == other.DateStart &&
                   DateEnd == other.DateEnd;
        }

        /// <summary>
        /// Combines the same seven fields as Equals, so equal members hash alike; arithmetic is
        /// unchecked by default, so the products wrap on overflow. Changing a field after the
        /// object is used as a key in a hashed set or dictionary would lose it there.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 32022707;
            hashCode = hashCode * -1521134295 + EqualityComparer<AspectNode>.Default.GetHashCode(Aspect);
            hashCode = hashCode * -1521134295 + EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(Dimension);
            hashCode = hashCode * -1521134295 + EqualityComparer<System.Xml.XmlQualifiedName>.Default.GetHashCode(ExplicitMember);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TypedMember);
            hashCode = hashCode * -1521134295 + DateInstant.GetHashCode();
            hashCode = hashCode * -1521134295 + DateStart.GetHashCode();
            hashCode = hashCode * -1521134295 + DateEnd.GetHashCode();
            return hashCode;
        }
    }
}
