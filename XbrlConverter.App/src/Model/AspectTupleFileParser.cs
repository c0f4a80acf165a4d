/*
 * Reads a semicolon-separated file of axis values and turns it into a grid of TupleMember objects,
 * with one row per data line and one column per aspect. The constructor runs two stages in order.
 * ParseCsv reads the header and every data row into memory, then LoadAspects converts each cell
 * against the matching aspect, using the taxonomy from the data service. Any row with the wrong
 * field count, or any blank cell, aborts construction with an exception.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
    public class AspectTupleFileParser
    {
        /// <summary>
        /// Resolved from the Ioc container; its taxonomy is needed both to convert cells and to
        /// label error messages.
        /// </summary>
        protected IDataService _data = Ioc.Default.GetService<IDataService>();

        public List<AspectNode> Aspects
        {
            get { return _aspects; }
        }

        public TupleMember[,] Tuples { get; }

        public AspectTupleFileParser(string fileName, List<AspectNode> aspects, TableFilter filter, string targetRole)
        {
            this._fileName = fileName;
            this._aspects = aspects;
            this._filter = filter;
            this._targetRole = targetRole;

            // Captured before parsing because every data row must have exactly this many fields.
            this._numAspects = _aspects.Count;
            ParseCsv();
            this.Tuples = LoadAspects();
        }

        public int NumAspects
        {
            get { return _numAspects; }
        }
        public int NumFields
        {
            get { return _numFields; }
        }

        /// <summary>
        /// Decodes the file as code page 1251, skips lines starting with '#', honours quoted fields
        /// and trims spaces. The first non-comment line is the header, and only its field count is
        /// kept.
        /// </summary>
        private void ParseCsv()
        {
            using (TextFieldParser parser = new TextFieldParser(_fileName, Encoding.GetEncoding(1251)))
            {
                parser.CommentTokens = new string[] { "#" };
                parser.SetDelimiters(new string[] { ";" });
                parser.HasFieldsEnclosedInQuotes = true;
                parser.TrimWhiteSpace = true;
                string[] headerFields = parser.ReadFields();
                this._numFields = headerFields.Count();
                this._rows = new List<string[]>();
                while (!parser.EndOfData)
                {
                    string[] fields = parser.ReadFields();
                    _rows.Add(fields);
                }
            }
        }
        /// <summary>
        /// Column i of each row is read as a value of aspect i, so the file's column order must
        /// match the aspects list. With 3 aspects and 10 data rows, for example, the result is a
        /// 10x3 array.
        /// </summary>
        private TupleMember[,] LoadAspects()
        {
            TupleMember[,] tuples = new TupleMember[this._rows.Count, this._numAspects];

            for (int rowNum = 0; rowNum < this._rows.Count; rowNum++)
            {
                string[] row = this._rows[rowNum];
                int numColumns = row.Length;
                if (numColumns != this._numAspects)
                    throw new Exception("Число полей в файле CSV не равно чиcлу осей.");
                for (int colNum = 0; colNum < numColumns; colNum++)
                {
                    string cell = row[colNum];
                    // Before throwing, looks up the aspect's concept and its Russian label for the
                    // target role so the message names the axis. If no label is found, the name in
                    // the message is empty.
                    if (string.IsNullOrWhiteSpace(cell))
                    {
                        var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(_aspects[colNum].AspectName.GetQname());
                        string label = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(concept.href, this._targetRole, "ru")?.FirstOrDefault();
                        throw new Exception("Пустое значение оси \"" + label + "\"");
                    }

                    // Conversion is delegated along with the filter and target role, and any
                    // exception it throws propagates out of the constructor.
                    tuples[rowNum, colNum] = TupleMember.GetTupleMemberDimension(this._data, this._filter, this._aspects[colNum].AspectName, cell, null, true, this._targetRole);
                }

            }
            return tuples;
        }
        private string _fileName;
        private List<AspectNode> _aspects;
        private TableFilter _filter;

        private string[] _headers;
        private List<string[]> _rows;
        private string _targetRole;
        private int _numAspects;
        private int _numFields;
    }

}
