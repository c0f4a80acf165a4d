/*
 * Collects enumeration value lists per concept and writes them onto a hidden sheet named
 * _dropDownSheet, one row per concept, so that other cells can refer to a list by an absolute
 * range. All concepts must be added before drawEnumerationsPage runs, because each concept's row
 * and range string are fixed inside add. getEnumReference returns the sheet-qualified range for a
 * registered concept, or null. One overload only builds the hidden sheet; the other also writes
 * the workbook to the file name given at construction.
 */
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.IO;

namespace XbrlConverter.Model.Xlsx
{
    public class XlsxEnumerationDataSheet
    {
        public const string DROP_DOWN_SHEET_NAME = "_dropDownSheet";
        private string xslxFileName;
        private Dictionary<string, EnumPageItem> enumPageItemsMap = new Dictionary<string, EnumPageItem>();
        private List<EnumPageItem> enumPageItems = new List<EnumPageItem>();
        public XlsxEnumerationDataSheet(string xslxFileName)
        {
            this.xslxFileName = xslxFileName;
        }

        public void add(string concept, IList<DomainElement> enumerateItems)
        {
            // A repeated concept is ignored, so the first list registered for it wins and keeps
            // its row.
            if (!enumPageItemsMap.ContainsKey(concept))
            {
                EnumPageItem enumPageItem = new EnumPageItem();
                enumPageItem.EnumerateItems = enumerateItems;
                // The row equals the number of concepts added before this one, so the third
                // distinct concept lands on row 2 (zero-based). This matches the loop index i in
                // drawEnumerationsPage.
                int row = enumPageItems.Count;
                enumPageItem.Row = row;
                enumPageItem.Length = enumerateItems.Count;
                enumPageItem.ConceptName = concept;

                //Calculate range
                CellReference firstCell = new CellReference(row, 0, true, true);
                // The last column is the item count minus one, so a 3-item list on row 0 spans
                // columns 0..2 and formats as $A$1:$C$1, absolute because of the true flags.
                CellReference lastCell = new CellReference(row, enumerateItems.Count - 1, true, true);
                AreaReference range = new AreaReference(firstCell, lastCell);
                string rangeStr = range.FormatAsString();
                enumPageItem.Reference = rangeStr;
                //add to map
                enumPageItemsMap.Add(concept, enumPageItem);
                enumPageItems.Add(enumPageItem);
            }
        }

        public string getEnumReference(string conceptName)
        {
            if (enumPageItemsMap.ContainsKey(conceptName))
            {
                EnumPageItem enumPageItem = enumPageItemsMap[conceptName];
                // Prefixes the stored range with the hidden sheet name and '!', for example
                // _dropDownSheet!$A$1:$C$1.
                return "_dropDownSheet" + "!" + enumPageItem.Reference;
            }
            return null;
        }

        /// <summary>
        /// Creates and hides the list sheet, then fills row i with the labels of the i-th
        /// registered concept. Saving the workbook is left to the caller.
        /// </summary>
        public void drawEnumerationsPage(XSSFWorkbook workbook, FileStream outStream)
        {
            ISheet enumSheet = workbook.CreateSheet(DROP_DOWN_SHEET_NAME);
            int index = workbook.GetSheetIndex(DROP_DOWN_SHEET_NAME);
            workbook.SetSheetHidden(index, true);
            for (int i = 0; i < enumPageItems.Count; i++)
            {
                EnumPageItem item = enumPageItems[i];
                IRow row = enumSheet.CreateRow(i);
                string conceptName = item.ConceptName;

                // The lookup by name returns the same item as enumPageItems[i], because add puts
                // each item into both collections together.
                IList<DomainElement> enumerateItems = enumPageItemsMap[conceptName].EnumerateItems;

                for (int j = 0; j < enumerateItems.Count; j++)
                {
                    row.CreateCell(j).SetCellValue(enumerateItems[j].Label);
                }
            }
        }

        public void drawEnumerationsPage(XSSFWorkbook workbook)
        {
            // The target file is created or truncated before any sheet is built. Other readers may
            // still open it, because of FileShare.Read.
            FileStream outStream = new FileStream(this.xslxFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            ISheet enumSheet = workbook.CreateSheet(DROP_DOWN_SHEET_NAME);
            int index = workbook.GetSheetIndex(DROP_DOWN_SHEET_NAME);
            workbook.SetSheetHidden(index, true);
            for (int i = 0; i < enumPageItems.Count; i++)
            {
                EnumPageItem item = enumPageItems[i];
                IRow row = enumSheet.CreateRow(i);
                string conceptName = item.ConceptName;
                IList<DomainElement> enumerateItems = enumPageItemsMap[conceptName].EnumerateItems;
                for (int j = 0; j < enumerateItems.Count; j++)
                {
                    row.CreateCell(j).SetCellValue(enumerateItems[j].Label);
                }
            }
            // Writes the whole workbook, including sheets built elsewhere, to the file and then
            // closes the stream.
            workbook.Write(outStream, false);
            outStream.Close();
        }

        /// <summary>
        /// Bookkeeping for one concept's list: its row on the hidden sheet, its item count, and its
        /// formatted range.
        /// </summary>
        public class EnumPageItem
        {
            private string conceptName;

            private int row;

            private int length;

            private string reference;

            private IList<DomainElement> enumerateItems = new List<DomainElement>();

            public string ConceptName { get => conceptName; set => conceptName = value; }
            public int Row { get => row; set => row = value; }
            public int Length { get => length; set => length = value; }
            public string Reference { get => reference; set => reference = value; }
            public IList<DomainElement> EnumerateItems { get => enumerateItems; set => enumerateItems = value; }
        }
    }
}
