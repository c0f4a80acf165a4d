/*
 * Collects one list of enumeration domain elements per concept and writes them to a hidden sheet
 * named _dropDownSheet. Each concept gets one row, with each element label in its own column. add
 * assigns rows in insertion order and precomputes an absolute area reference, which
 * getEnumReference returns with the sheet name prefixed. All add calls must come before
 * drawEnumerationsPage, because the page writes only the items collected so far. One overload also
 * saves the whole workbook to the file name given at construction.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XBRLConverter.Taxonomy;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace XBRLConverter.Model.Xlsx
{
    public class XlsxEnumerationDataSheet
    {
        public const string DROP_DOWN_SHEET_NAME = "_dropDownSheet";


        /// <summary>
        /// Row equals the item's position in enumPageItems, and Reference is the absolute range
        /// covering its Length cells in that row.
        /// </summary>
        public class EnumPageItem
        {
            public string ConceptName { get; set; }
            public int Row { get; set; }
            public int Length { get; set; }
            public string Reference { get; set; }
            public IList<DomainElement> EnumerateItems { get; set; } = new List<DomainElement>();
        }

        private string xslxFileName;
        private Dictionary<string, EnumPageItem> enumPageItemsMap = new Dictionary<string, EnumPageItem>();
        private List<EnumPageItem> enumPageItems = new List<EnumPageItem>();

        public XlsxEnumerationDataSheet(string xslxFileName)
        {
            this.xslxFileName = xslxFileName;
        }

        /// <summary>
        /// A concept already present is ignored, so its first list wins and it never takes a second
        /// row. For example, the third distinct concept with 4 items gets row 2 and the reference
        /// $A$3:$D$3.
        /// </summary>
        public void add(string concept, IList<DomainElement> enumerateItems) {
            if (!enumPageItemsMap.ContainsKey(concept)) {
                EnumPageItem item = new EnumPageItem();
                item.EnumerateItems = enumerateItems;
                int row = enumPageItems.Count;
                item.Row = row;
                item.Length = enumerateItems.Count;
                item.ConceptName = concept;

                var from = new CellReference(row, 0,true, true);
                var to = new CellReference(row, enumerateItems.Count-1, true, true);
                var r = new AreaReference(from, to);
                string reference = r.FormatAsString();
                item.Reference = reference;
                enumPageItemsMap.Add(concept, item);
                enumPageItems.Add(item);
            }

        }

        /// <summary>
        /// Returns a value such as _dropDownSheet!$A$3:$D$3, or null for a concept never added; the
        /// sheet name contains no spaces, so it needs no quotes.
        /// </summary>
        public string getEnumReference(string conceptName) {
            if (enumPageItemsMap.ContainsKey(conceptName))
            {
                EnumPageItem item = enumPageItemsMap[conceptName];
                return DROP_DOWN_SHEET_NAME + "!" + item.Reference;
            }
            else {
                return null;
            }
        }


        /// <summary>
        /// Creates and hides the sheet, then writes row i from enumPageItems[i], which matches the
        /// Row that add stored for that item.
        /// </summary>
        public void drawEnumerationsPage(XSSFWorkbook workbook, FileStream outStream) {
            var dropDownSheet = workbook.CreateSheet(DROP_DOWN_SHEET_NAME);
            var dropDownSheetIndex = workbook.GetSheetIndex(DROP_DOWN_SHEET_NAME);
            workbook.SetSheetHidden(dropDownSheetIndex, true);
            for (var i = 0; i < enumPageItems.Count; i++)
            {
                EnumPageItem item = enumPageItems[i];
                IRow row = dropDownSheet.CreateRow(i);
                var concept = item.ConceptName;
                IList<DomainElement> enumerationDomains = enumPageItemsMap[concept].EnumerateItems;
                for (int j = 0; j < enumerationDomains.Count; j++)
                {
                    var cell = row.CreateCell(j);
                    cell.SetCellValue(enumerationDomains[j].Label);
                }
            }
        }

        public void drawEnumerationsPage(XSSFWorkbook workbook)
        {
            // File.Create replaces any existing file at this path. The workbook is written once
            // the hidden sheet is filled, so sheets added after this call are not in the saved
            // file.
            FileStream outStream = File.Create(xslxFileName);
            var dropDownSheet = workbook.CreateSheet(DROP_DOWN_SHEET_NAME);
            var dropDownSheetIndex = workbook.GetSheetIndex(DROP_DOWN_SHEET_NAME);
            workbook.SetSheetHidden(dropDownSheetIndex, true);
            for (var i = 0; i < enumPageItems.Count; i++)
            {
                EnumPageItem item = enumPageItems[i];
                IRow row = dropDownSheet.CreateRow(i);
                var concept = item.ConceptName;
                IList<DomainElement> enumerationDomains = enumPageItemsMap[concept].EnumerateItems;
                for (int j = 0; j < enumerationDomains.Count; j++)
                {
                    var cell = row.CreateCell(j);
                    cell.SetCellValue(enumerationDomains[j].Label);
                }
            }
            workbook.Write(outStream);
            outStream.Close();
        }



    }
}
