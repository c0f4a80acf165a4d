/*
 * Builds, in code, the scrollable package information panel that MainView uses as a template.
 * Build resolves the owning MainView from the service provider and binds the panel's DataContext
 * to the element named MainViewControl. It fills a nine-row grid with labelled text blocks, one
 * per property under Package, through AddField. FindConverter supplies the converter that ties the
 * panel's visibility to Package.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        private class PackageInfoTemplate
        {
            /// <summary>
            /// Returns the ScrollViewer as the template root. A null service provider, or a root
            /// object that is not a MainView, leaves root null.
            /// </summary>
            public static object Build(IServiceProvider serviceProvider)
            {
                var rootProvider = serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
                var root = rootProvider?.RootObject as MainView;

                var scrollViewer = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Visible
                };

                var dataContextBinding = new Binding("DataContext") { ElementName = "MainViewControl" };
                if (root != null)
                {
                    // The binding searches this name scope for MainViewControl; the scope is held
                    // through a WeakReference. With no root, no scope is set on the binding.
                    dataContextBinding.NameScope = new WeakReference<INameScope>(NameScope.GetNameScope(root));
                }
                scrollViewer.Bind(StyledElement.DataContextProperty, dataContextBinding);
                // Visibility follows Package through the converter found under this key. If the
                // lookup finds nothing, Converter is null and the raw Package value is bound
                // unconverted.
                scrollViewer.Bind(Visual.IsVisibleProperty, new Binding("Package") { Converter = FindConverter(root, "NullToBooleanConverter") });

                var grid = new Grid
                {
                    Margin = new Thickness(10.0, 5.0, 5.0, 5.0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top
                };
                scrollViewer.Content = grid;
                grid.Bind(Visual.IsVisibleProperty, new Binding("Package") { Converter = FindConverter(root, "NullToBooleanConverter") });

                // One Auto row for each of rows 0 to 8 used below.
                for (int i = 0; i < 9; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                // The two name fields share row 0 in columns 0 and 1. The "!" path negates
                // IsInViewMode, so exactly one of them is visible for a given boolean value.
                var packageName = AddField(grid, 0, 0, "Package.Name", "Наименование пакета: {0}", "Наименование пакета:");
                packageName.Bind(Visual.IsVisibleProperty, new Binding("!Package.IsInViewMode"));

                var reportName = AddField(grid, 0, 1, "Package.Name", "Наименование отчета XBRL: {0}", "Наименование отчета XBRL:");
                reportName.Bind(Visual.IsVisibleProperty, new Binding("Package.IsInViewMode"));

                AddField(grid, 1, 0, "Package.Version", "Версия таксономии: {0}", "Версия таксономии:");
                AddField(grid, 2, 0, "Package.EntryPoint.NFOTypeRus", "Тип НФО: {0}", "Тип НФО:");
                AddField(grid, 3, 0, "Package.EntryPoint.ReportTypeRus", "Тип отчетности: {0}", "Тип отчетности:");
                AddField(grid, 4, 0, "Package.EntryPoint.ReportPeriodTypeRus", "Период типа отчетности: {0}", "Период типа отчетности:");
                // The {0:dd-MM-yyyy} format prints the date as two-digit day, two-digit month and
                // four-digit year, joined by dashes.
                AddField(grid, 5, 0, "Package.CurrentContextPeriod.StartDate", "Начальная дата: {0:dd-MM-yyyy}", "Начальная дата:");
                AddField(grid, 6, 0, "Package.CurrentContextPeriod.EndDate", "Конечная дата: {0:dd-MM-yyyy}", "Конечная дата:");
                AddField(grid, 7, 0, "Package.OgrnValue", "ОГРН: {0}", "ОГРН:");

                // The output file name is shown only when IsInViewMode is false.
                var outputFile = AddField(grid, 8, 0, "Package.DisplayOutXBRLFileName", "Результирующий XBRL: {0}", "Результирующий XBRL:");
                outputFile.Bind(Visual.IsVisibleProperty, new Binding("!Package.IsInViewMode"));

                return scrollViewer;
            }

            /// <summary>
            /// Creates a text block, places it in the given grid cell and binds its text to path.
            /// StringFormat puts the label before the value. FallbackValue shows the bare label
            /// when the path cannot be resolved, for example when Package.EntryPoint is null.
            /// </summary>
            private static TextBlock AddField(Avalonia.Controls.Grid grid, int row, int column, string path, string stringFormat, string fallbackValue)
            {
                var textBlock = new TextBlock
                {
                    Margin = new Thickness(2.0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Left
                };
                grid.Children.Add(textBlock);
                Grid.SetRow(textBlock, row);
                Grid.SetColumn(textBlock, column);
                textBlock.Bind(TextBlock.TextProperty, new Binding(path)
                {
                    StringFormat = stringFormat,
                    FallbackValue = fallbackValue
                });
                return textBlock;
            }

            private static IValueConverter FindConverter(MainView root, string key)
            {
                // Searches the view's resource tree first, then the application's resources. The
                // result is null when neither has the key or the resource is not an
                // IValueConverter.
                object resource = root?.FindResource(key) ?? Application.Current?.FindResource(key);
                return resource as IValueConverter;
            }
        }
    }
}
