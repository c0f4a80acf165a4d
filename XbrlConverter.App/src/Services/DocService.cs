/*
 * Gathers documentation texts for the user's current selection and keeps the selected table's
 * documentation cached between calls. It receives messages through the weak-reference messenger. A
 * table-report selection refreshes the cached table text, and a package-null message clears it.
 * GetDocs reads the edit mode and selected cells from the main view model. It returns the cached
 * table text first, followed by concept, axis and member documentation for each selected cell
 * value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Services
{
    public class DocService : ObservableRecipient, IDocService, IRecipient<TableReportSelectedMessage>, IRecipient<PackageSetNullMessage>
    {
        protected IDataService _data;
        protected MainViewModel _ctx;

        private const string DocumentationRole2003 = "http://www.xbrl.org/2003/role/documentation";
        private const string DocumentationRole2008 = "http://www.xbrl.org/2008/role/documentation";

        private string currentTableDoc;

        public DocService(IDataService data)
        {
            _data = data;
            // Setting IsActive runs OnActivated, so the service is registered for messages from
            // construction onward.
            IsActive = true;
        }

        protected override void OnActivated()
        {
            // RegisterAll subscribes this instance to both message types it implements as
            // IRecipient.
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        public void Receive(TableReportSelectedMessage message)
        {
            // A message with a null value is ignored, so the previously cached table documentation
            // stays in place.
            if (message.Value != null)
            {
                GetTableDocByRole(message.Value.Role);
            }
        }

        public void Receive(PackageSetNullMessage message)
        {
            currentTableDoc = null;
        }

        /// <summary>
        /// Resolved on first access; if the container returns null, the lookup is repeated on the
        /// next access.
        /// </summary>
        private MainViewModel Ctx => _ctx ??= Ioc.Default.GetService<MainViewModel>();

        public IList<DocInfo> GetDocs()
        {
            List<DocInfo> result = new List<DocInfo>();
            List<ITableCell> cells = new List<ITableCell>();

            // In any edit mode other than Table or Tree, no cells are collected and the returned
            // list is empty.
            if (Ctx.UserEditMode == UserEditModeEnum.Table)
            {
                // добавляем документацию таблицы
                if (currentTableDoc != null)
                {
                    // Table documentation appears only in Table mode and always comes before any
                    // cell documentation.
                    result.Add(new DocInfo(DocInfoType.Table,  currentTableDoc));
                }

                cells.AddRange(Ctx.SelectedTableValues);
            }
            else if (Ctx.UserEditMode == UserEditModeEnum.Tree)
            {
                cells.AddRange(Ctx.SelectedTreeValues);
            }

            foreach (ITableCell item in cells)
            {
                // Cells that are not ITableCellValue contribute nothing.
                if (item is ITableCellValue cellValue)
                {
                    // Concepts and dimensions use the 2003 documentation role, while table
                    // documentation uses the 2008 role.
                    if (cellValue.ConceptRef != null)
                    {
                        // добавляем документацию элемента, если она есть
                        foreach (string cDoc in _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(cellValue.ConceptRef.href, "ru", DocumentationRole2003))
                        {
                            result.Add(new DocInfo(DocInfoType.Concept, cDoc));
                        }
                    }

                    // добавляем документацию по измерениям, если они есть
                    if (cellValue.Constraints != null)
                    {
                        // Constraints from the X, Y and Z axes are merged in that order; identical
                        // documentation from several cells or axes is added again each time.
                        List<constrainttype> measures = new List<constrainttype>();
                        measures.AddRange(cellValue.ConstraintsX);
                        measures.AddRange(cellValue.ConstraintsY);
                        measures.AddRange(cellValue.ConstraintsZ);

                        foreach (constrainttype constraint in measures)
                        {
                            // The four built-in aspects are skipped; any other aspect string is
                            // treated as a dimension QName and split with the GetLocalName and
                            // GetPrefix helpers.
                            if (constraint.aspect != "concept" &&
                                constraint.aspect != "entityIdentifier" &&
                                constraint.aspect != "unit" &&
                                constraint.aspect != "period")
                            {
                                var aspectQname = new System.Xml.XmlQualifiedName(constraint.aspect.GetLocalName(), constraint.aspect.GetPrefix());
                                var aspectConcept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(aspectQname);

                                foreach (string cDoc in _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(aspectConcept.href, "ru", DocumentationRole2003))
                                {
                                    result.Add(new DocInfo(DocInfoType.Axis, cDoc));
                                }

                                // Only a dimension without a typed domain gets member
                                // documentation, read from the QName in the first element of the
                                // constraint value.
                                if (String.IsNullOrEmpty(aspectConcept.TypedDomainRef))
                                {
                                    string qname = constraint.value.Any[0].Value;
                                    System.Xml.XmlQualifiedName memberQname = new System.Xml.XmlQualifiedName(qname.GetLocalName(), qname.GetPrefix());
                                    var memberConcept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(memberQname);

                                    foreach (string cDoc in _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(memberConcept.href, "ru", DocumentationRole2003))
                                    {
                                        result.Add(new DocInfo(DocInfoType.Member, cDoc));
                                    }
                                }

                            }
                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Follows the role to its taxonomy link, takes the first table element found there, and
        /// stores the first 2008 documentation label for that table's href, or null if it has none.
        /// </summary>
        public void GetTableDocByRole(string role)
        {
            string documentationRole = DocumentationRole2008;
            var taxonomyLink = _data.TaxonomyInfo.Taxonomy.GetTaxonomyLinkByRole(role);
            var tables = _data.TaxonomyInfo.Taxonomy.FindElementsOfType<XbrlTaxonomyNet.XML.xbrl_org_2014_table.tabletype>(taxonomyLink);
            string href = (tables[0].Item2.Item1 as Resource).href;
            currentTableDoc = _data.TaxonomyInfo.Taxonomy.GetElementLabelByHref(href, "ru", documentationRole).FirstOrDefault();
        }
    }
}
