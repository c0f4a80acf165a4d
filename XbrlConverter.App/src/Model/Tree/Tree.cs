/*
 * Builds the tree report's roles and grid columns from the taxonomy and the information provider.
 * Roles are computed on the first read of Roles: each definition link with hypercubes becomes a
 * role. Each all arc in that link whose target concept is one of those hypercubes becomes a
 * TreeHypercube under the role. The Create methods build Avalonia grid columns. The Get methods
 * run them through the provider's dispatcher, and GetXHeaders uses those to lay out one name
 * column plus one column per period.
 */
using System.Collections.Generic;
using System.Linq;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Tree
{
    /// <summary>
    /// Тип отчета дерево
    /// </summary>
    public class Tree
    {
        /// <summary>
        /// Supplies the taxonomy, the periods and the dispatcher used by every method here.
        /// </summary>
        ITreeInformationProvider informationProvider;
        List<TreePrDefRole> roles;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="treeInformationProvider"></param>
        public Tree(ITreeInformationProvider treeInformationProvider)
        {
            informationProvider = treeInformationProvider;
        }

        /// <summary>
        /// Ссылка на провайдер информации
        /// </summary>
        public ITreeInformationProvider InformationProvider => informationProvider;

        /// <summary>
        /// Roles in the tree
        /// </summary>
        public List<TreePrDefRole> Roles
        {
            // The list is built on the first read, and the same instance is returned on every
            // later read.
            get => roles ?? (roles = GetRoles());
        }

        /// <summary>
        /// Walks the taxonomy's definition links and returns one TreePrDefRole for each link that
        /// maps to at least one Hypercube, sorted by Label and then by Role. A role whose link has
        /// no matching all arc still appears, with an empty Hypercubes list.
        /// </summary>
        private List<TreePrDefRole> GetRoles()
        {
            List<TreePrDefRole> treePrDefRoles = new List<TreePrDefRole>();
            // Only definition links are considered; other link types in the taxonomy are filtered
            // out here.
            var definitionLinks = informationProvider.Taxonomy.Links.Where(p => p.ElementType == typeof(XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase.definitionLink)).ToList();
            foreach (var definitionLink in definitionLinks)
            {
                // Links with no entry in HypercubesByLink are skipped, and the ContainsKey check
                // keeps the indexer below from throwing on them.
                if (informationProvider.Taxonomy.Dimensions.Hypercubes.HypercubesByLink.ContainsKey(definitionLink))
                {
                    var hypercubes = informationProvider.Taxonomy.Dimensions.Hypercubes.HypercubesByLink[definitionLink];
                    if (hypercubes != null)
                    {
                        // The entries are narrowed to real Hypercube instances; if none remain,
                        // the link produces no role at all.
                        var hypercubesFiltered = hypercubes.Where(p => p is Hypercube).Select(p => p as Hypercube).ToList();
                        if (hypercubesFiltered.Count > 0)
                        {
                            string roleName = "";
                            // The readable definition from the schema role type is preferred; when
                            // the role URI has no role type, the raw URI becomes the name.
                            if (informationProvider.Taxonomy.SchemaRoleTypes.TryGetValue(definitionLink.Role, out var roleType))
                            {
                                roleName = roleType.definition;
                            }
                            else
                            {
                                roleName = definitionLink.Role;
                            }
                            TreePrDefRole treePrDefRole = new TreePrDefRole(roleName, definitionLink);
                            foreach (var hypercube in hypercubesFiltered)
                            {
                                // The arc list is rebuilt for every hypercube, so a link with H
                                // hypercubes and A arcs is scanned H×A times, and each hypercube
                                // keeps only the arcs that point at its own concept.
                                var allArcFrom = definitionLink.Children.Where(p => p is DefinitionArc).ToList();

                                foreach (var arcFromBase in allArcFrom)
                                {
                                    var arcFrom = arcFromBase as DefinitionArc;
                                    if (arcFrom != null)
                                    {
                                        // Only arcs with the dimensional all arcrole, which link a
                                        // primary item (from) to a hypercube (to), are used; other
                                        // arc roles in the link are ignored.
                                        if (arcFrom.arcrole == "http://xbrl.org/int/dim/arcrole/all")
                                        {
                                            // The arc's from and to are labels inside this link;
                                            // they resolve to locators, whose hrefs are then
                                            // resolved to the concepts they point at.
                                            var itemFrom = informationProvider.Taxonomy.GetElementByLabelInsideLink(definitionLink, arcFrom.from).FirstOrDefault();
                                            var itemTo = informationProvider.Taxonomy.GetElementByLabelInsideLink(definitionLink, arcFrom.to).FirstOrDefault();
                                            Locator itemFromlocator = itemFrom as Locator;
                                            Locator itemTolocator = itemTo as Locator;

                                            IConcept itemFromPrimaryItem = informationProvider.Taxonomy.GetElementByHref(itemFromlocator.href).FirstOrDefault() as IConcept;
                                            IConcept itemToPrimaryItem = informationProvider.Taxonomy.GetElementByHref(itemTolocator.href).FirstOrDefault() as IConcept;
                                            // This is a reference comparison: the arc counts only
                                            // if its target resolves to the very concept object
                                            // held by this hypercube.
                                            if (itemToPrimaryItem == hypercube.HCConcept)
                                            {
                                                // The label is looked up in Russian for this link's
                                                // role; when none exists, FirstOrDefault yields null
                                                // and the TreeHypercube gets a null label.
                                                var label = informationProvider.Taxonomy.GetConceptLabelByHrefForRole(itemFromPrimaryItem.href, definitionLink.Role, "ru")
                                                    .FirstOrDefault();
                                                TreeHypercube treeHypercube = new TreeHypercube(label, itemFromPrimaryItem, hypercube);
                                                treePrDefRole.Hypercubes.Add(treeHypercube);
                                            }
                                        }
                                    }
                                }
                            }
                            treePrDefRoles.Add(treePrDefRole);
                        }
                    }
                }
            }
            // Example: roles labelled "B", "A" with role r2 and "A" with role r1 come out in the
            // order A/r1, A/r2, B.
            return treePrDefRoles.OrderBy(p => p.Label).ThenBy(p => p.Role).ToList();
        }

        /// <summary>
        /// Create the first column of the tree
        /// </summary>
        /// <param name="name"></param>
        /// <param name="header"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public App.Grid.GridViewDataColumn CreateFirstColumn(string name, string header, int width)
        {
            // Binding to Label makes the first column show each row's name.
            var column = new App.Grid.CustomGridViewDataColumn
            {
                Header = name,
                Width = new Avalonia.Controls.DataGridLength(width),
                Binding = new Avalonia.Data.Binding("Label")
            };

            Avalonia.Controls.TextBlock headerBlock = new Avalonia.Controls.TextBlock
            {
                Text = header,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                DataContext = this
            };

            // The plain name set above is replaced by a wrapping TextBlock showing header, so the
            // column displays header, not name.
            column.Header = headerBlock;
            return column;
        }

        /// <summary>
        /// Create a column of the tree
        /// </summary>
        /// <param name="name"></param>
        /// <param name="header"></param>
        /// <param name="width"></param>
        /// <param name="highLight"></param>
        /// <returns></returns>
        public App.Grid.GridViewDataColumn CreateColumn(string name, string header, int width, bool highLight)
        {
            // The column binds to UiValue by default; GetXHeaders replaces this with an indexed
            // Values binding.
            var column =
                new App.Grid.CustomGridViewDataColumn
                {
                    Binding = new Avalonia.Data.Binding("UiValue"),
                    Header = name,
                    Width = new Avalonia.Controls.DataGridLength(width)
                };

            Avalonia.Controls.TextBlock headerBlock;
            // Highlighted columns differ only in their red header foreground; every other header
            // setting matches the plain branch.
            if (highLight)
            {
                headerBlock = new Avalonia.Controls.TextBlock
                {
                    Text = header,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    DataContext = this,
                    Foreground = Avalonia.Media.Brushes.Red
                };
            }
            else
            {
                headerBlock = new Avalonia.Controls.TextBlock
                {
                    Text = header,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    DataContext = this,
                };
            }

            column.Header = headerBlock;
            return column;
        }


        /// <summary>
        /// Get the first column of the tree
        /// </summary>
        /// <param name="name"></param>
        /// <param name="header"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public App.Grid.GridViewDataColumn GetFirstColumn(string name, string header, int width)
        {
            App.Grid.GridViewDataColumn column = null;

            // The Avalonia controls are created inside the dispatcher call. column is read right
            // after Invoke returns, so Invoke has to run the delegate before returning, or null is
            // handed back.
            informationProvider.DispatcherService.Invoke(() =>
            {
                column = CreateFirstColumn(name, header, width);
            });

            return column;
        }

        /// <summary>
        /// Get a column of the tree
        /// </summary>
        /// <param name="name"></param>
        /// <param name="header"></param>
        /// <param name="width"></param>
        /// <param name="highLight"></param>
        /// <returns></returns>
        public App.Grid.GridViewDataColumn GetColumn(string name, string header, int width, bool highLight)
        {
            App.Grid.GridViewDataColumn column = null;

            informationProvider.DispatcherService.Invoke(() =>
            {
                column = CreateColumn(name, header, width, highLight);
            });

            return column;
        }

        /// <summary>
        /// Get the tree headers
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.ObservableCollection<App.Grid.GridViewColumn> GetXHeaders()
        {
            var periods = informationProvider.GetPeriods();

            System.Collections.ObjectModel.ObservableCollection<App.Grid.GridViewColumn> columns = new System.Collections.ObjectModel.ObservableCollection<App.Grid.GridViewColumn>();
            int widthColumn = 200;     //Ширина колонок

            // The name column comes first, at index 0, with a fixed width of 400 and the header
            // "Наименование"; the period columns follow in period order.
            columns.Add(GetFirstColumn($"c_{0}", "Наименование", 400));
            for (int i = 0; i < periods.Count; i++)
            {
                // A period column gets a red header when its period is current or additional.
                App.Grid.GridViewDataColumn column = GetColumn($"p_{i}", periods[i].Label, widthColumn, periods[i].IsCurrent || periods[i].IsAdditional);
                // Column i binds to Values[i] of the row, replacing the UiValue binding. With
                // three periods this gives p_0..p_2 bound to Values[0]..Values[2], four columns in
                // total.
                column.Binding = new Avalonia.Data.Binding($"Values[{i}]");
                column.IsVisible = periods[i].IsVisible;
                columns.Add(column);
            }

            return columns;
        }
    }
}
