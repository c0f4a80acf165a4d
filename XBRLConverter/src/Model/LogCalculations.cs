/*
 * Holds a list of calculation summation log entries, each paired with its contributing entries. It
 * builds the standard path of the calculation log inside a package folder. It attaches concept
 * labels to every summation and contributor through LogUtilities. It flattens the entries into a
 * DataTable for display, with one row for each total followed by one row for each of its
 * contributors.
 */
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Xml.Serialization;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Instance;
using XBRLConverter.Xbrl_Handle;
using XBRLConverter.Dts;
using TaxonomyReaderApp;
using XBRLConverter.Common;

namespace XBRLConverter.Model
{
    public class LogCalculations : SerializableList<LogCalculationsSummationItemInfo>
    {

        /// <summary>
        /// Hands the supplied entries to the SerializableList base, which holds them.
        /// </summary>
        public LogCalculations( List<LogCalculationsSummationItemInfo>  list) : base(list)
        {
         
        }

        /// <summary>
        /// The file name is fixed, so each package has exactly one calculation log path, placed
        /// directly under its PathForPackage folder.
        /// </summary>
        public static string GetStdLogFile(PackageModel package)
        {
            return Path.Combine(package.PathForPackage, "log.calculations.xml");
        }


       
        /// <summary>
        /// Passes both the summation item and each of its contributors to LogUtilities.LinkLabels,
        /// so every fact in the log gets the same label treatment.
        /// </summary>
        public void LinkConceptLabels(TreeViewTaxonomyBuilder treeBuilder)
        {
            foreach (LogCalculationsSummationItemInfo extension in this)
            {
                LogUtilities.LinkLabels(extension, treeBuilder);
                foreach (LogCalculationsContributionItemInfo contributor in extension.contrubutors)
                   LogUtilities.LinkLabels(contributor, treeBuilder);
            }
        }


        /// <summary>
        /// Produces seven string-like columns, with the last one typed List&lt;TreeViewItem&gt;,
        /// and adds rows in group order: a summation row first, then its contributors.
        /// </summary>
        public DataTable ConvertToDataTable(TreeViewTaxonomyBuilder treeBuilder, Instance.Instance instance)
        {
            DataTable datatable = new DataTable();
            datatable.Columns.Add(LogTableHeaderManager.FormulaHeader, typeof(string));
            datatable.Columns.Add(new DataColumn(LogTableHeaderManager.VariableLabelHeader, typeof(string)));
            datatable.Columns.Add(new DataColumn(LogTableHeaderManager.DateHeader, typeof(string)));
            datatable.Columns.Add(new DataColumn(LogTableHeaderManager.ContextDescriptionHeader, typeof(string)));
            datatable.Columns.Add(new DataColumn(LogTableHeaderManager.ValueHeader, typeof(string)));
            datatable.Columns.Add(new DataColumn(LogTableHeaderManager.CalculatedValueHeader, typeof(string)));
            // This column takes the result of LogUtilities.LinkInstanceFact rather than text, so a
            // row can point back to fact nodes in the tree.
            datatable.Columns.Add(new DataColumn(LogTableHeaderManager.TableHeader, typeof(List<TreeViewItem>)));
      

            foreach (LogCalculationsSummationItemInfo totalItem in this)
            {
                // Builds a text such as "Total = A+-1*B". A weight of 1 is omitted, and any other
                // weight is written before the concept name with "*".
                string formula = ((LogFactInfo)totalItem).Concept.ConceptName + " = ";
                foreach (LogCalculationsContributionItemInfo contributorItem in totalItem.contrubutors)
                {
                    if (contributorItem.weight != 1)
                        formula += contributorItem.weight.ToString() + "*";
                    formula += ((LogFactInfo)contributorItem).Concept.ConceptName + "+";
                }
                // Drops the final character. With contributors "A = B+C+" becomes "A = B+C". With
                // none, "A = " loses its trailing space and becomes "A =".
                formula = formula.Remove(formula.Length - 1);

                DataRow datarow = datatable.NewRow();
                datarow[0] = formula;
                datarow[1] = ((LogFactInfo)totalItem).Concept.GetBestDescription();
                datarow[2] = ((LogFactInfo)totalItem).Context.GetTimeAsSimpleString();
                datarow[3] = ((LogFactInfo)totalItem).Context.GetDimensionsDescription();
                // Column 4 shows the reported fact value, while column 5 shows the rounded value
                // stored in the log entry, so the two can be compared side by side.
                datarow[4] = ((LogFactInfo)totalItem).Value;
                datarow[5] = totalItem.roundedValue.ToString();
                datarow[6] = LogUtilities.LinkInstanceFact(treeBuilder, instance,totalItem);
                datatable.Rows.Add(datarow);
              
                foreach (LogCalculationsContributionItemInfo contributorItem in totalItem.contrubutors)
                {
                     datarow = datatable.NewRow();
                    // An empty formula cell marks a contributor row, so only the first row of each
                    // group carries the formula.
                    datarow[0] = "";                     
                    datarow[1] = ((LogFactInfo)contributorItem).Concept.GetBestDescription();
                    datarow[2] = ((LogFactInfo)contributorItem).Context.GetTimeAsSimpleString();
                    datarow[3] = ((LogFactInfo)contributorItem).Context.GetDimensionsDescription();
                    datarow[4] = ((LogFactInfo)contributorItem).Value;
                    datarow[5] = contributorItem.roundedValue.ToString();
                    datarow[6] = LogUtilities.LinkInstanceFact(treeBuilder, instance, contributorItem);
                    datatable.Rows.Add(datarow);
                  
                   
                }

            }
            return datatable;
        }


    }
}
