/*
 * Builds the data template that renders each tree-grid cell for a TreeCellValue: a bordered
 * three-column Grid holding the wrapped cell text, an edit button and a comment-icon button. Text,
 * alignment, tooltips, button visibility and the edit command all come from bindings on the cell
 * value, and style classes on the Grid are switched by its boolean flags.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using XbrlConverter.Model;

namespace XbrlConverter.App.Views
{
	/// -----------------------------------------------
	/// <summary>
	/// メインウィンドウビュー
	/// </summary>
	/// -----------------------------------------------
	public partial class MainView : UserControl
	{
		/// -----------------------------------------------
		/// <summary>
		/// セルフレンダリングのツリーグリッド作成
		/// </summary>
		/// -----------------------------------------------
		private static FuncDataTemplate<TreeCellValue> createTreeGridDataTemplate() {
			// The lambda runs for each cell the grid creates, and its bindings resolve against
			// that cell's TreeCellValue DataContext; both images are converted anew on every call.
			return
				new FuncDataTemplate<TreeCellValue>(
					(v, scope) => {
						var grid = new Grid
						{
							RowDefinitions =
							{
								new RowDefinition()
							},
							ColumnDefinitions =
							{
								new ColumnDefinition
								{
									// The star column gets whatever width the two Auto button
									// columns leave; since no other column is star-sized, the
									// weight 90 changes nothing.
									Width = new GridLength(90, GridUnitType.Star)
								},
								new ColumnDefinition
								{
									Width = new GridLength(0, GridUnitType.Auto)
								},
								new ColumnDefinition
								{
									Width = new GridLength(0, GridUnitType.Auto)
								}
							},

							Children =
							{
								new TextBlock
								{
									// The indexer sets attached Grid properties directly, and the
									// "!" prefix turns a property key into a binding target.
									[Grid.ColumnProperty] = 0,
									[Grid.RowProperty] = 0,
									[!TextBlock.TextProperty] = new Binding("UiValue"),
									HorizontalAlignment = HorizontalAlignment.Stretch,
									VerticalAlignment = VerticalAlignment.Center,
									[!TextBlock.TextAlignmentProperty] = new Binding()
									{
										Path = "TextAlignment"
									},
									TextWrapping = TextWrapping.Wrap,
									[!ToolTip.TipProperty] = new Binding()
									{
										Path = "ToolTip"
									}
								},


								new Button
								{
									Classes = { "dataGridCellButton" },
									[!Visual.IsVisibleProperty] = new Binding("IsEnum2EnumerationSetItemType"),
									[Grid.ColumnProperty] = 1,
									[Grid.RowProperty] = 0,
									[!Button.CommandProperty] = new Binding("EditEnum2SetValueCommand"),
									VerticalAlignment = VerticalAlignment.Stretch,
									Content = new Image
									{
										Height = 16,
										Source = (Bitmap)new Avalonia.Markup.Xaml.Converters.BitmapTypeConverter().ConvertFrom("avares://XbrlConverter.App/Assets/Images/Edit.png")
									}
								},

								new Button
								{
									Classes = { "dataGridCellButton" },
									[!Visual.IsVisibleProperty] = new Binding("HasComments"),
									[Grid.ColumnProperty] = 2,
									[Grid.RowProperty] = 0,
									VerticalAlignment = VerticalAlignment.Stretch,
									Content = new Image
									{
										Height = 16,
										Source = (Bitmap)new Avalonia.Markup.Xaml.Converters.BitmapTypeConverter().ConvertFrom("avares://XbrlConverter.App/Assets/Images/comment_1.png"),
										[!ToolTip.TipProperty] = new Binding()
										{
											Path = "CommentText"
										}
									}
								}
							}
						};
						// The "!" in the path negates the bound boolean, so this class is applied
						// only when CellValueEditable is false.
						grid.BindClass("cellIsNotEdiatble", new Binding("!CellValueEditable"), null);
						// The next two classes follow their flags directly and let styles
						// highlight cells matched by a search and the selected match.
						grid.BindClass("cellHasFoundCellId", new Binding("HasFoundCellId"), null);
						grid.BindClass("cellIsSelectedFoundCell", new Binding("IsSelectedFoundCell"), null);

						// Only the right and bottom edges get a 1-pixel line, so neighbouring
						// cells share one line instead of doubling it; the dynamic resource lets
						// the brush follow theme changes.
						return
							new Border {
								[!Border.BorderBrushProperty] = new DynamicResourceExtension("TreeDataGridGridLinesBrush"),
								BorderThickness = new Thickness(0, 0, 1, 1),
								Child = grid
							};
					}
				);
		}
	}
}
