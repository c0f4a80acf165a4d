/*
 * Builds and maintains the two-dimensional cell grid of one XBRL table from a table model. Header
 * depths and spans are measured once at construction. FillTable then lays corner, X-header,
 * Y-header and value cells into an array indexed [column, row], and can insert an rc-code row and
 * column. The other methods all read that array and its size fields: they produce Avalonia grid
 * columns, column groups and rows, collect removable open-aspect headers, search and clear values,
 * and flag cells named by formula checks through a lazily built index. FillTable must run first;
 * until then most methods return early, empty or null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Threading;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using XbrlConverter.App.Grid;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
	/// <summary>
	/// Cells come from the injected factory and are shared by reference: a header with span n fills
	/// n slots of the array, so any change to it shows in every slot.
	/// </summary>
	public class TableLinkbase : ITableLinkbase
	{
		//поля
		private SModel sm;
		/// <summary>
		/// Only the first table of the first table set is ever read from this model.
		/// </summary>
		private tableModel tm;

		// фабрика ячеек
		ITableCellsFactory cellsFactory = null;

		// 2-х мерный массив ячеек таблицы
		private ITableCell[,] tab;

		// колличество столбцов или строк полей в таблице(без учета заголовков столбцов и строк)
		private int tableLengthX;
		/// <summary>
		/// Both lengths count the header area too: X is the total column count, headerYDepth +
		/// headerXSpan, and Y is the total row count, headerXDepth + headerYSpan; tab is indexed
		/// [column, row].
		/// </summary>
		private int tableLengthY;

		// глубина заголовка по x и y
		private int headerXDepth;
		private int headerYDepth;
		/// <summary>
		/// Depth means header rows for X and header columns for Y; the Z depth stays zero when
		/// there are no Z headers, and FillTable relies on that to tell whether a Z selection is
		/// required.
		/// </summary>
		private int headerZDepth;

		// колличество столбцов и строк в заголовках
		private int headerXSpan;
		private int headerYSpan;
		private int headerZSpan;

		// сигнализирует о том что таблица построена
		private bool isTableBuilt;

		// индикатор наличия открытых узлов по осям
		private bool hasOpenNodesX;
		/// <summary>
		/// These are only ever set to true, while FillTable builds headers; when both are false
		/// EliminateEmptySlices does nothing.
		/// </summary>
		private bool hasOpenNodesY;

		// индикатор наличия тегов для удаления глобального контекста
		// если они присутствует, то удалять глобальные узлы по осям
		private bool hasNodesToEliminateY;
		/// <summary>
		/// True once an axis has an open-aspect header that is neither an empty node nor for data
		/// entry; each one gates the matching pass in EliminateEmptySlices.
		/// </summary>
		private bool hasNodesToEliminateX;

		// индикаторы наличия rc-кодов
		private bool hasRcCodesX;
		/// <summary>
		/// Set when any header label of the axis carries the rc-code role; FillTable then adds one
		/// extra header row for X codes or one extra header column for Y codes.
		/// </summary>
		private bool hasRcCodesY;

		// индекс ячеек для быстрого поска проблемных формул
		// ofm:CalculationError
		// ofm:CalculationWarning
		// ofm:ValidationError
		// ofm:ValidationWarning
		private Dictionary<TableIndexerXbrlCell, List<ITableCellValue>> formulaErrorCellIndex;
		// выделенные в данный момент ячейки отчета соответствующие конкретной ячейке формулы
		// при переводе фокуса на другую проблемную ячейку ранее выделенные ячейки сбрасываются
		private List<ITableCellValue> selectedFormulaErrorCells;
		// выделенные в данный момент ячейки отчета соответствующие всем проблемным ячейкам формулам
		// при переводе фокуса на другую проблемную формулу ранее выделенные ячейки сбрасываются
		private List<ITableCellValue> formulaErrorCells;

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


		//свойства
		public int TableLengthX { get { return tableLengthX; } }
		public int TableLengthY { get { return tableLengthY; } }
		public int HeaderXDepth { get { return headerXDepth; } }
		public int HeaderYDepth { get { return headerYDepth; } }
		public int HeaderZDepth { get { return headerZDepth; } }
		public int HeaderXSpan { get { return headerXSpan; } }
		public int HeaderYSpan { get { return headerYSpan; } }
		public int HeaderZSpan { get { return headerZSpan; } }
		public bool IsTableBuilt { get { return isTableBuilt; } }
		public bool HasOpenNodesX { get { return hasOpenNodesX; } }
		public bool HasOpenNodesY { get { return hasOpenNodesY; } }
		public bool HasRcCodesX { get { return hasRcCodesX; } }
		public bool HasRcCodesY { get { return hasRcCodesY; } }
		/// <summary>
		/// The live array, indexed [column, row]; FillTable replaces it and DisposeCells sets it to
		/// null, so callers should not keep the reference across a refill.
		/// </summary>
		public ITableCell[,] Tab { get { return tab; } }

		//конструктор
		//класс работает с объектом tableModel
		public TableLinkbase(tableModel tmodel, ITableCellsFactory cellsFactory)
		{
			tm = tmodel;
			this.cellsFactory = cellsFactory;
			// Sizes are measured here once, before any cell exists, and FillTable builds the array
			// from them.
			Init();
		}


		//методы
		private void Init()
		{
			GetAxisSize(axistype.x, out headerXDepth, out headerXSpan);
			// A depth of at least one keeps a corner row and column even when an axis has no
			// headers, so the value loop's reads of header row headerXDepth - 1 and header column
			// headerYDepth - 1 stay inside the array.
			if (headerXDepth == 0) headerXDepth = 1;

			GetAxisSize(axistype.y, out headerYDepth, out headerYSpan);
			if (headerYDepth == 0) headerYDepth = 1;

			GetAxisSize(axistype.z, out headerZDepth, out headerZSpan);

			// Example: two Y header columns and X spans totalling 5 give 7 columns; three X header
			// rows and Y spans totalling 4 give 7 rows.
			tableLengthX = headerYDepth + headerXSpan;
			tableLengthY = headerXDepth + headerYSpan;
		}

		/// <summary>
		/// Depth is the number of header rows in the first group of the matching axis. Span is the
		/// sum of the spans of the cells in the first of those rows, and a missing or unparsable
		/// span counts as 1. Example: spans "2", "1" and an empty value give 4. With no matching
		/// headers both outputs stay 0.
		/// </summary>
		public void GetAxisSize(XbrlTaxonomyNet.XML.xbrl_org_2014_table.axistype axis, out int headerDepth, out int headerSpan)
		{
			headerDepth = 0;
			headerSpan = 0;

			foreach (headerstype hdrs in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
				if (hdrs.axis == axis)
				{
					headerDepth = 0;
					if (hdrs.group[0].header != null)
					{
						headerDepth = hdrs.group[0].header.Length;
						foreach (XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.headerCelltype cell in hdrs.group[0].header[0].cell)
						{
							int span = 1;
							if (!Int32.TryParse(cell.span, out span)) span = 1;
							headerSpan += span;
						}
					}
				}
		}

		//метод заполняет таблицу данными
		public void FillTable(AxisZHeaderCombination selectedZ)
		{
			// The old array is detached synchronously, before DisposeCells first awaits, so its
			// background disposal only walks the previous array and never the one built below.
			DisposeCells();
			// Dropping the index makes FormulaErrorCellIndex rebuild it from the new cells on next
			// use.
			formulaErrorCellIndex = null;

			//создаем массив для ячеек таблицы
			tab = new ITableCell[tableLengthX, tableLengthY];

			//в начале формируются первые ячейки со значениями Осей Y(горизонтальные заголовки)
			for (int i1 = 0; i1 < headerYDepth; i1++)
				for (int j1 = 0; j1 < headerXDepth; j1++)
				{
					//задаем ячейки значения для первых заголовков таблицы
					ITableCellHeader cellF = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderLeftCorner);
					// Corner cells fill columns 0..headerYDepth-1 and rows 0..headerXDepth-1; the
					// name holds the column, then the row.
					cellF.Name = $"c_{i1}_{j1}";

					// Leaf marks the innermost corner cells, those in the last corner column or
					// the last corner row.
					if (i1 == (headerYDepth - 1) || j1 == (headerXDepth - 1))
						cellF.IsLeaf = true;

					//заполняем табличку
					tab[i1, j1] = cellF;
					cellF.RowIndex = j1;
					cellF.ColumnIndex = i1;

					// Only the bottom-left corner cell gets open-aspect names: the Y name comes
					// from the first Y header that has one, and the X name from the first such X
					// header. The general name falls back from Y to X.
					if (i1 == 0 && j1 == headerXDepth - 1)
					{
						var h = tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype hdr &&
							hdr.axis == axistype.y &&
							!string.IsNullOrWhiteSpace(hdr.childNodeOpenAspectName)).
							FirstOrDefault() as headerstype;
						cellF.ChildNodeOpenAspectName = h?.childNodeOpenAspectName;
						cellF.ChildNodeOpenAspectNameY = h?.childNodeOpenAspectName;

						var w = tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype hdr &&
							hdr.axis == axistype.x &&
							!string.IsNullOrWhiteSpace(hdr.childNodeOpenAspectName)).
							FirstOrDefault() as headerstype;
						cellF.ChildNodeOpenAspectNameX = w?.childNodeOpenAspectName;

						if (string.IsNullOrEmpty(cellF.ChildNodeOpenAspectName))
							cellF.ChildNodeOpenAspectName = w?.childNodeOpenAspectName;
					}


					// Each corner cell's parent is the cell above it in the same column.
					if (j1 > 0) cellF.Parent = tab[i1, j1 - 1] as ITableCellHeader;
				}

			// X headers: header row l goes into array row l, starting at the first column after
			// the Y header columns.
			foreach (headerstype hdrs in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
				if (hdrs.axis == axistype.x)
				{

					// i1 holds the X depth, and l walks the header rows from the top.
					for (int i1 = headerXDepth, l = 0; l < i1; l++)
					{
						int currPos = headerYDepth;                       //позиция, с которой начинается вывод заголовка (горизонтальных значений осей)            

						int headerCount = 0;
						if (hdrs.group[0].header != null)
							headerCount = (hdrs.group[0].header[l]).cell.Count;

						for (int i = 0; i < headerCount; i++)
						{
							headerCelltype hdrCell = hdrs.group[0].header[l].cell[i];

							//создаем ячейку заголовка, который отвечает за горизонтальную ось

							// headerX
							ITableCellHeader cell = null;
							cell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderX);
							// A rollup cell gets no label text.
							if (hdrCell.rollup)
								cell.Rollup = true;
							else
								cell.Value = GetLabels(hdrCell.label);
							cell.RowIndex = l;
							cell.ColumnIndex = currPos;
							cell.Name = $"c_{currPos}_{l}";
							// OpenNodeConstraints keeps only the cell's own constraints, copied
							// before the parent's are merged in below.
							cell.Constraints = hdrCell.constraint?.ToList() ?? new List<constrainttype>();
							cell.OpenNodeConstraints = new List<constrainttype>(cell.Constraints);
							cell.ChildNodeOpenAspectName = hdrCell.childNodeOpenAspectName;
							cell.ChildNodeOpenAspectNameX = hdrCell.childNodeOpenAspectName;
							cell.NodeOpenAspectName = hdrCell.nodeOpenAspectName;
							cell.IdOpenAspectNode = hdrCell.idOpenAspectNode;
							cell.EmptyNode = hdrCell.emptyNode;
							cell.ForDataEntry = hdrCell.forDataEntry;

							// These flags accumulate over every header cell of the axis and are
							// never cleared.
							hasOpenNodesX = hasOpenNodesX || cell.IsOpenAspectNode;
							hasNodesToEliminateX = hasNodesToEliminateX || cell.IsOpenAspectNode &&
								!cell.EmptyNode && !cell.ForDataEntry;

							//Now copy the Constraints of the upper parent to this cell. This is to copy down open-node Constraints which were specified as parents.
							if (l > 0 && tab[currPos, l - 1].Constraints != null)
							{
								// The parent is the cell directly above in the same column, and
								// its constraints come first in the union. This carries open-node
								// constraints set on upper rows down to every lower row.
								if (cell.Constraints != null)
									cell.Constraints = tab[currPos, l - 1].Constraints.Union(cell.Constraints).ToList();
								else
									cell.Constraints = tab[currPos, l - 1].Constraints;
							}

							//record the rc-code of the header cell to be able to generate
							//the complete rc-code for the value cell in a subsequent step
							cell.RcCode = GetRcCodeLabels(hdrCell.label);
							// Any non-empty code on any X header turns on the rc-code row.
							if (!string.IsNullOrEmpty(cell.RcCode))
								hasRcCodesX = true;

							//record the parent's rc-code to be able to generate
							//the complete rc-code for the cell
							if (l > 0 && string.IsNullOrEmpty(cell.RcCode))
							{
								// A cell without its own code takes its parent's, so each leaf
								// ends up with the nearest code above it; the rc-code row later
								// shows that value.
								ITableCellHeader parentCell = tab[currPos, l - 1] as ITableCellHeader;
								if (parentCell != null && !string.IsNullOrEmpty(parentCell.RcCode))
									cell.RcCode = parentCell.RcCode;
							}

							//copy Tags from the top parent
							if (l > 0)
							{
								// The list is copied rather than shared, so adding this cell's
								// selector below leaves the parent's list unchanged.
								ITableCellHeader parentCell = tab[currPos, l - 1] as ITableCellHeader;
								if (parentCell != null && parentCell.TagSelectors != null)
									cell.TagSelectors = new List<string>(parentCell.TagSelectors);
							}

							//then check the Tags of this cell
							if (hdrCell.tagSelector != null)
							{
								cell.TagSelector = hdrCell.tagSelector;
								if (cell.TagSelectors == null)
									cell.TagSelectors = new List<String>();
								// Duplicates are skipped, so a selector repeated down the
								// hierarchy appears once.
								if (!cell.TagSelectors.Contains((hdrCell.tagSelector)))
									cell.TagSelectors.Add(hdrCell.tagSelector);
							}

							if (l > 0) cell.Parent = tab[currPos, l - 1] as ITableCellHeader;
							// Only the bottom header row holds leaves, and value cells read
							// constraints and tags from that row.
							if (l == i1 - 1) cell.IsLeaf = true;

							int span = 1;
							// The same cell object is written into span consecutive columns, and
							// currPos then points to the next header cell's first column. Example:
							// spans 2 then 1, starting at column 2, put the first cell in columns
							// 2 and 3 and the second in column 4.
							if (!Int32.TryParse(hdrCell.span, out span)) span = 1;
							
							for (int j = 0; j < span; j++)
							{
								tab[currPos, l] = cell;
								currPos ++;
							}
						} //конец i цикла
					} //конец l цикла
				}


			// Y headers mirror the X pass with the axes swapped: header column l goes into array
			// column l, starting at the first row below the X header rows, and each parent is the
			// cell to the left.
			foreach (headerstype hdrs in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
				if (hdrs.axis == axistype.y)
				{
					for (int i1 = headerYDepth, l = 0; l < i1; l++)
					{
						int currPos = headerXDepth;
						//задаем ячейки значения для первых заголовков таблицы
						int headerCount = 0;
						if (hdrs.group[0].header != null)
							headerCount = (hdrs.group[0].header[l]).cell.Count;

						for (int i = 0; i < headerCount; i++)
						{

							headerCelltype hdrCell = hdrs.group[0].header[l].cell[i];

							//создаем ячейку заголовка, который отвечает за вертикальную ось

							// headerY
							ITableCellHeader cell = null;
							cell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderY);
							if (hdrCell.rollup)
								cell.Rollup = true;
							else
								cell.Value = GetLabels(hdrCell.label);
							// The row index is the data row, and the column index is the header
							// level.
							cell.RowIndex = currPos;
							cell.ColumnIndex = l;
							cell.Name = $"c_{l}_{currPos}";

							cell.Constraints = (hdrCell.constraint?.ToList() ?? new List<constrainttype>());
							cell.OpenNodeConstraints = new List<constrainttype>(cell.Constraints);
							cell.ChildNodeOpenAspectName = hdrCell.childNodeOpenAspectName;
							cell.ChildNodeOpenAspectNameY = hdrCell.childNodeOpenAspectName;
							cell.NodeOpenAspectName = hdrCell.nodeOpenAspectName;
							cell.IdOpenAspectNode = hdrCell.idOpenAspectNode;
							cell.EmptyNode = hdrCell.emptyNode;
							cell.ForDataEntry = hdrCell.forDataEntry;

							hasOpenNodesY = hasOpenNodesY || cell.IsOpenAspectNode;
							hasNodesToEliminateY = hasNodesToEliminateY || cell.IsOpenAspectNode &&
								!cell.EmptyNode && !cell.ForDataEntry;

							//Now copy the Constraints of the left-hand parent to this cell. This is to copy down open-node Constraints which were specified as parents.
							if (l > 0 && tab[l - 1, currPos].Constraints != null)
							{
								if (cell.Constraints != null)
									cell.Constraints = tab[l - 1, currPos].Constraints.Union(cell.Constraints).ToList();
								else
									cell.Constraints = tab[l - 1, currPos].Constraints;
							}

							//copy Tags from the left parent, if any 
							if (l > 0)
							{
								ITableCellHeader parentCell = tab[l - 1, currPos] as ITableCellHeader;
								if (parentCell != null && parentCell.TagSelectors != null)
									cell.TagSelectors = new List<string>(parentCell.TagSelectors);
							}

							//record the rc-code of the header cell to be able to generate
							//the complete rc-code for the value cell in a subsequent step
							cell.RcCode = GetRcCodeLabels(hdrCell.label);
							if (!string.IsNullOrEmpty(cell.RcCode))
								hasRcCodesY = true;

							//record the parent's rc-code to be able to generate
							//the complete rc-code for the cell
							if (l > 0 && string.IsNullOrEmpty(cell.RcCode))
							{
								ITableCellHeader parentCell = tab[l - 1, currPos] as ITableCellHeader;
								if (parentCell != null && !string.IsNullOrEmpty(parentCell.RcCode))
									cell.RcCode = parentCell.RcCode;
							}

							//then check the Tags of this cell
							if (hdrCell.tagSelector != null)
							{
								cell.TagSelector = hdrCell.tagSelector;
								if (cell.TagSelectors == null)
									cell.TagSelectors = new List<string>();
								if (!cell.TagSelectors.Contains((hdrCell.tagSelector)))
									cell.TagSelectors.Add(hdrCell.tagSelector);
							}

							if (l > 0) cell.Parent = tab[l - 1, currPos] as ITableCellHeader;
							// The last header column holds the leaves that value cells read.
							if (l == headerYDepth - 1) cell.IsLeaf = true;

							int span = 1;
							if (!Int32.TryParse(hdrCell.span, out span)) span = 1;
							// Here spans stretch down the rows, one slot per spanned row.
							for (int j = 0; j < span; j++)
							{
								tab[l, currPos] = cell;
								currPos ++;
							}
						} //конец i цикла
					} //конец l цикла

				} // end if axistype.y

			//заполнение значениями ячейки структуры в соответствии с заполнетеными заголовками           
			for (int i = headerYDepth; i < tableLengthX; i++)
			{
				for (int j = headerXDepth; j < tableLengthY; j++)
				{
					// Every data slot gets a new value cell. Its tags and constraints combine the
					// leaf X header of its column, the leaf Y header of its row and the selected Z
					// combination.
					ITableCellValue cellTV = cellsFactory.GetTableCellValue();
					cellTV.RowIndex = j;
					cellTV.ColumnIndex = i;
					// по умолчанию предлагаем добавить конкретные теги для выбраных заголовков строк/колонок
					cellTV.TagSelectors = new List<String>();
					List<String> headerX1 = (tab[i, headerXDepth - 1] as ITableCellHeader)?.TagSelectors;
					List<String> headerY1 = (tab[headerYDepth - 1, j] as ITableCellHeader)?.TagSelectors;
					List<String> headerZ1 = selectedZ?.GetTagSelectors();
					if (headerX1 != null) cellTV.TagSelectors =
							cellTV.TagSelectors.Union(headerX1).ToList();

					if (headerY1 != null) cellTV.TagSelectors =
							cellTV.TagSelectors.Union(headerY1).ToList();

					if (headerZ1 != null) cellTV.TagSelectors =
							cellTV.TagSelectors.Union(headerZ1).ToList();

					// A null leaf header leaves that axis's constraints null.
					cellTV.ConstraintsX = (tab[i, headerXDepth - 1])?.Constraints;
					cellTV.ConstraintsY = (tab[headerYDepth - 1, j])?.Constraints;
					cellTV.ConstraintsZ = selectedZ?.GetConstraints();

					ITableCellHeader tabHeaderX = tab[i, headerXDepth - 1] as ITableCellHeader;
					ITableCellHeader tabHeaderY = tab[headerYDepth - 1, j] as ITableCellHeader;

					// && binds tighter than ||. So the cell is locked either when Z headers exist
					// and none is selected, or when a leaf header is missing, opens child nodes or
					// is an empty node.
					if (headerZDepth > 0 && selectedZ == null ||
						(tabHeaderX == null || tabHeaderY == null || !string.IsNullOrEmpty(tabHeaderX.ChildNodeOpenAspectName)
						|| !string.IsNullOrEmpty(tabHeaderY.ChildNodeOpenAspectName)
						|| tabHeaderX.EmptyNode || tabHeaderY.EmptyNode))
					{
						cellTV.Editable = false;
					}

					tab[i, j] = cellTV;
				}
			}

			// Rc codes widen the table. X codes insert one header row right after the X header
			// rows, and Y codes insert one column right after the Y header columns. Example: with
			// X depth 3, Y depth 2 and both kinds of code, old column 2 moves to 3 and old row 3
			// moves to 4, leaving row 3 and column 2 free for the codes.
			if (hasRcCodesX || hasRcCodesY)
			{
				int newHeaderYDepth = headerYDepth;
				int newHeaderXDepth = headerXDepth;
				int newTableLengthX = tableLengthX;
				int newTableLengthY = tableLengthY;
				if (hasRcCodesX)
				{
					newTableLengthY++;
					newHeaderXDepth++;
				}
				if (hasRcCodesY)
				{
					newTableLengthX++;
					newHeaderYDepth++;
				}

				ITableCell[,] newTab = new ITableCell[newTableLengthX, newTableLengthY];

				// перезаливаем основную таблицу в новую 
				int newIndexX = -1;
				int newIndexY = -1;
				// Every existing cell keeps its object and only gets a new row and column index;
				// cells before the insertion point keep their positions. A spanning cell is
				// visited once per slot, so its indices end at the last slot it covers.
				for (int i = 0; i < tableLengthX; i++)
				{
					if (hasRcCodesY)
					{
						if (i >= headerYDepth)
							newIndexX = i + 1;
						else
							newIndexX = i;
					}
					else
					{
						newIndexX = i;
					}
					for (int j = 0; j < tableLengthY; j++)
					{
						if (hasRcCodesX)
						{
							if (j >= headerXDepth)
								newIndexY = j + 1;
							else
								newIndexY = j;
						}
						else
						{
							newIndexY = j;
						}
						// новое присвоение свойств, таким образом теперь tab[i, j]
						// и newTab[newIndexX, newIndexY]
						// ссылаются на фактически один и тот же объект в памяти
						ITableCell cellT = tab[i, j];
						newTab[newIndexX, newIndexY] = cellT;
						cellT.RowIndex = newIndexY;
						cellT.ColumnIndex = newIndexX;
					}
				}

				// заливаем данные для RC Кодов и ячейку-пустышку в таблицу
				if (hasRcCodesX)
				{
					// The rc row sits at the old headerXDepth. Header-area columns, plus the
					// inserted Y rc column when there is one, get corner fillers; every data
					// column gets an rc cell showing the code of its leaf X header.
					for (int i = 0; i < newTableLengthX; i++)
					{
						if (i < headerYDepth || (i == headerYDepth && hasRcCodesY))
						// нужно добавить ине ячейку-пустышку
						{
							ITableCellHeader denseCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderLeftCorner);
							denseCell.Name = $"c_{i}_{headerXDepth}_RC";
							denseCell.IsLeaf = true;
							denseCell.Parent = newTab[i, headerXDepth - 1] as ITableCellHeader;
							newTab[i, headerXDepth] = denseCell;
							denseCell.RowIndex = headerXDepth;
							denseCell.ColumnIndex = i;
						}
						else if (i > headerYDepth || (i == headerYDepth && !hasRcCodesY))
						// нужно добавить ячейку с RC кодом
						{
							ITableCellHeader rcCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderRcCodeX);
							rcCell.Name = $"c_{i}_{headerXDepth}_RC";
							rcCell.IsLeaf = true;
							rcCell.Parent = newTab[i, headerXDepth - 1] as ITableCellHeader;
							// The X header above becomes a branch, so the rc cell is now the leaf
							// that GetXHeaders borders at the bottom.
							rcCell.Parent.IsLeaf = false; // предыдущая ячейка теперь уже не конечная
							rcCell.Value = rcCell.Parent.RcCode;
							newTab[i, headerXDepth] = rcCell;
							rcCell.RowIndex = headerXDepth;
							rcCell.ColumnIndex = i;
						}
					}
				}
				if (hasRcCodesY)
				{
					// The rc column sits at the old headerYDepth. Header rows, plus the inserted X
					// rc row when there is one, get fillers linked to the cell above; every data
					// row gets an rc cell with the code of its leaf Y header. Both loops write the
					// intersection slot, and this one runs second, so its HeaderRcCodeY filler is
					// the one that stays.
					for (int i = 0; i < newTableLengthY; i++)
					{
						if (i < headerXDepth || (i == headerXDepth && hasRcCodesX))
						// нужно добавить ине ячейку-пустышку
						{
							ITableCellHeader denseCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderRcCodeY);
							denseCell.Name = $"c_{headerYDepth}_{i}_RC";
							denseCell.IsLeaf = true;
							if (i > 0)
							{
								denseCell.Parent = newTab[headerYDepth, i - 1] as ITableCellHeader;
							}
							newTab[headerYDepth, i] = denseCell;
							denseCell.RowIndex = i;
							denseCell.ColumnIndex = headerYDepth;
						}
						else if (i > headerXDepth || (i == headerXDepth && !hasRcCodesX))
						// нужно добавить ячейку с RC кодом
						{
							ITableCellHeader rcCell = cellsFactory.GetTableCellHeader(TableCellItemTypeEnum.HeaderRcCodeY);
							rcCell.Name = $"c_{headerYDepth}_{i}_RC";
							rcCell.IsLeaf = true;
							// The parent is the leaf Y header to the left.
							rcCell.Parent = newTab[headerYDepth - 1, i] as ITableCellHeader;
							rcCell.Value = rcCell.Parent.RcCode;
							newTab[headerYDepth, i] = rcCell;
							rcCell.RowIndex = i;
							rcCell.ColumnIndex = headerYDepth;
						}
					}
				}

				//отправляем новые заголовки и новые данные на место
				headerYDepth = newHeaderYDepth;
				headerXDepth = newHeaderXDepth;
				tableLengthX = newTableLengthX;
				tableLengthY = newTableLengthY;
				tab = null;          //удаляем тяжелый массив для работы со сбором мусора
				tab = newTab;
				newTab = null;
			}

			// Other methods check this flag before they touch tab.
			isTableBuilt = true;
		}

		/// <summary>
		/// Joins the values of labels that have no role, separated by ", ". Example: "Assets" and
		/// "Total" give "Assets, Total". Null input or no matching labels give an empty string.
		/// </summary>
		private string GetLabels(XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.labeltype[] labels)
		{
			string label = string.Empty;
			if (labels != null)
				foreach (labeltype x in labels.Where(p => String.IsNullOrEmpty(p.Role)))
				{
					if (label == string.Empty) label = x.Value;
					else label = label + ", " + x.Value;
				}
			return label;
		}

		/// <summary>
		/// Same joining, but only over labels whose role is the rc-code role.
		/// </summary>
		private string GetRcCodeLabels(XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.labeltype[] labels)
		{
			string label = string.Empty;
			if (labels != null)
				foreach (labeltype x in labels.Where(p => p.Role != null && p.Role.Equals(@"http://www.eurofiling.info/xbrl/role/rc-code")))
				{
					if (label == string.Empty) label = x.Value;
					else label = label + ", " + x.Value;
				}
			return label;
		}

		/// <summary>
		/// Builds the Z selectors: one AxisZHeader per Z header row, listing its non-rollup,
		/// non-empty cells as choices with the first one preselected. A blank AxisZHeader is added
		/// after the last row when that row names a child open aspect. One is also added on its own
		/// when there are no header rows but the axis names one. With no Z headers nothing is added
		/// to the factory's collection.
		/// </summary>
		public AxisZHeaders GetZHeaders()
		{
			AxisZHeaders zHeaders = cellsFactory.GetAxisZHeaders();

			foreach (headerstype hdrs in tm?.tableSet?[0]?.table?[0]?.Items?.Where(p => p is headerstype))
				if (hdrs.axis == axistype.z)
				{

					if (hdrs.group != null && hdrs.group.Any())
					{
						zHeaders.ChildNodeOpenAspectName = hdrs.childNodeOpenAspectName;

						if (hdrs.group[0].header != null)
						{
							int hdrCount = hdrs.group[0].header.Length;

							for (int m = 0; m < hdrCount; m++)
							{
								headertype hdr = hdrs.group[0].header[m];

								AxisZHeader aZH = cellsFactory.GetAxisZHeader();

								int hdrCellCount = hdr.cell.Count;

								for (int d = 0; d < hdrCellCount; d++)
								{
									headerCelltype hdrCell = hdr.cell[d];
									if (!hdrCell.rollup && !hdrCell.emptyNode)
									{
										// The row's open aspect name ends up as that of its last
										// qualifying cell.
										aZH.ChildNodeOpenAspectName = hdrCell.childNodeOpenAspectName;
										AxisZ z = new AxisZ(GetLabels(hdrCell.label), hdrCell, hdrCell.idOpenAspectNode);

										// Contains relies on AxisZ equality to skip repeated
										// choices.
										if (!aZH.ZHeaders.Contains(z))
											aZH.ZHeaders.Add(z);
									}
								}
								// The first choice is only preselected when the factory left the
								// selection empty.
								if (aZH.ZHeaders.Any() && aZH.SelectedZHeader == null)
									aZH.SelectedZHeader = aZH.ZHeaders.FirstOrDefault();

								zHeaders.ZHeaders.Add(aZH);
								if (m == hdrCount - 1 && !string.IsNullOrEmpty(aZH.ChildNodeOpenAspectName))
									zHeaders.ZHeaders.Add(cellsFactory.GetAxisZHeader());

							}
						}
						else if (!string.IsNullOrEmpty(zHeaders.ChildNodeOpenAspectName))
							zHeaders.ZHeaders.Add(cellsFactory.GetAxisZHeader());
					}
				}

			return zHeaders;
		}

		/// <summary>
		/// Produces the grid columns from the bottom header row and the column groups from the rows
		/// above it; both stay empty until the table is built. This also sets borders on every
		/// header-area cell.
		/// </summary>
		public void GetXHeaders(out ObservableCollection<GridViewColumn> columns,
			out ObservableCollection<GridViewColumnGroup> columnGroups)
		{
			columns = new ();
			columnGroups = new ();
			if (!isTableBuilt) return;

			for (int i1 = 0; i1 < tableLengthX; i1++)
			{
				for (int j1 = 0; j1 < headerXDepth; j1++)
				{
					ITableCellHeader tabHeaderCell = tab[i1, j1] as ITableCellHeader;

					double left = 0;
					double top = 0;
					double right = 0;
					double bottom = 0;

					// Corner and Y rc fillers get a right border on the last header column and a
					// bottom border on the last header row; left and top stay 0.
					if (tabHeaderCell.ItemType == TableCellItemTypeEnum.HeaderLeftCorner ||
						tabHeaderCell.ItemType == TableCellItemTypeEnum.HeaderRcCodeY)
					{
						if (i1 == 0)
						{
							left = 0;
						}
						if (j1 == 0)
						{
							top = 0;
						}

						if (i1 == headerYDepth - 1)
						{
							right = 1;
						}
						if (j1 == headerXDepth - 1)
						{
							bottom = 1;
						}
					}
					else
					{
						// Column headers always get a right border. Top is 1 except for rollups
						// and the first row, and leaves get a bottom border.
						right = 1;
						if (j1 == 0)
						{
							top = 0;
						}

						if (tabHeaderCell.Rollup)
						{
							top = 0;
						}
						else
						{
							top = 1;
						}

						if (j1 == 0)
						{
							top = 0;
						}

						if (tabHeaderCell.IsLeaf)
						{
							bottom = 1;
						}
					}

					Thickness th = new Thickness(left, top, right, bottom);
					tabHeaderCell.BorderThickness = th;

					// Cells of the bottom header row own the grid columns.
					if (j1 == headerXDepth - 1)
					{
						// Column properties are set on the UI thread, synchronously, before the
						// column is added below.
						Dispatcher.UIThread.Invoke(() =>
						{
							var column = tabHeaderCell.Column;
							column.ValueIndex = i1;
							// Index i1 matches the cell's position in the TableRow.Values array
							// that GetTableRows builds.
							column.DataMemberBinding = new Binding("Values[" + i1 + "]");
							if (i1 == 0)
								column.Width = new DataGridLength(400);
							else
								column.Width = new DataGridLength(200);

							// Y header columns merge cells and end up 400 wide, or 50 for the Y rc
							// column; data columns end up 200 wide without merging.
							if (i1 < headerYDepth)
							{
								if (tabHeaderCell.ItemType == TableCellItemTypeEnum.HeaderRcCodeY)
									column.Width = new DataGridLength(50);
								else
									column.Width = new DataGridLength(400);
								column.IsCellMergingEnabled = true;
							}
							else
							{
								column.Width = new DataGridLength(200);
								column.IsCellMergingEnabled = false;
							}
						});

						columns.Add(tabHeaderCell.Column);
					}
					else
					{
						// A spanning header sits in several columns, so Contains keeps its group
						// once.
						if(!columnGroups.Contains(tabHeaderCell.ColumnGroup))
							columnGroups.Add(tabHeaderCell.ColumnGroup);
					}
				}
			}
		}

		/// <summary>
		/// Checks whether row y belongs to an open-aspect header that carries no data. It scans the
		/// Y header columns from the innermost outwards and picks the first open-aspect header that
		/// is not an empty node. Rows with no open-aspect header, or with a data-entry header among
		/// those scanned, are never removed. Results go into the two sets, which are shared by all
		/// rows of one pass.
		/// </summary>
		private bool RowDelTuple(int y, HashSet<ITableCellHeader> headersToDel,
			HashSet<ITableCellHeader> headersNotToDel)
		{
			ITableCellHeader eliminatableHeaderCell = null;
			bool isOpenAspectNodeExists = false;
			bool forDataEntry = false;
			for (int x = headerYDepth - 1; x >= 0; x--)
			{
				if (tab[x, y] is ITableCellHeader ch)
				{
					isOpenAspectNodeExists = isOpenAspectNodeExists || ch.IsOpenAspectNode;
					forDataEntry = forDataEntry || ch.ForDataEntry;
					if (ch.IsOpenAspectNode && !ch.EmptyNode)
					{
						eliminatableHeaderCell = ch;
						log.Debug($"Проверка на удаление элемента кортежа по строке y={y} x={x}");
						break;
					}
				}
			}
			if (!isOpenAspectNodeExists || forDataEntry) return false;

			// проверка на удаление!
			for (int i = headerYDepth; i < tableLengthX; i++)
			{
				if (tab[i, y] is ITableCellValue cell)
				{
					if (!string.IsNullOrEmpty(cell.ContextRef?.Id) && !string.IsNullOrEmpty(cell.Value))
					{
						// One filled row is enough to keep the header, even if other rows it spans
						// are empty: the header leaves the delete set and joins the keep set, and
						// later rows cannot undo that. A value counts only when its cell also has
						// a context id.
						if (headersToDel.Contains(eliminatableHeaderCell))
							headersToDel.Remove(eliminatableHeaderCell);

						if (!headersNotToDel.Contains(eliminatableHeaderCell))
							headersNotToDel.Add(eliminatableHeaderCell);

						return false;
					}
				}
			}
			// The header is marked for deletion only if no earlier row has already kept it.
			if (!headersNotToDel.Contains(eliminatableHeaderCell) &&
				!headersToDel.Contains(eliminatableHeaderCell))
				headersToDel.Add(eliminatableHeaderCell);

			return true;
		}

		/// <summary>
		/// Column counterpart of RowDelTuple: it scans the X header rows of column x from the
		/// bottom up, then checks the column's data cells.
		/// </summary>
		private bool ColDelTuple(int x, HashSet<ITableCellHeader> headersToDel,
			HashSet<ITableCellHeader> headersNotToDel)
		{
			ITableCellHeader eliminatableHeaderCell = null;
			bool isOpenAspectNodeExists = false;
			bool forDataEntry = false;
			for (int y = headerXDepth - 1; y >= 0; y--)
			{
				if (tab[x, y] is ITableCellHeader ch)
				{
					isOpenAspectNodeExists = isOpenAspectNodeExists || ch.IsOpenAspectNode;
					forDataEntry = forDataEntry || ch.ForDataEntry;
					if (ch.IsOpenAspectNode && !ch.EmptyNode)
					{
						eliminatableHeaderCell = ch;
						log.Debug($"Проверка на удаление элемента кортежа по колонке y={y} x={x}");
						break;
					}
				}
			}
			if (!isOpenAspectNodeExists || forDataEntry) return false;

			// проверка на удаление!
			for (int i = headerXDepth; i < tableLengthY; i++)
			{
				if (tab[x, i] is ITableCellValue cell)
				{
					if (!string.IsNullOrEmpty(cell.ContextRef?.Id) && !string.IsNullOrEmpty(cell.Value))
					{
						if (headersToDel.Contains(eliminatableHeaderCell))
							headersToDel.Remove(eliminatableHeaderCell);

						if (!headersNotToDel.Contains(eliminatableHeaderCell))
							headersNotToDel.Add(eliminatableHeaderCell);

						return false;
					}
				}
			}
			if (!headersNotToDel.Contains(eliminatableHeaderCell) &&
				!headersToDel.Contains(eliminatableHeaderCell)) 
				headersToDel.Add(eliminatableHeaderCell);
			
			return true;
		}

		/// <summary>
		/// Runs the row pass and then the column pass, and asks each header without data to remove
		/// its aspect value on its axis. Returns true when at least one header was passed to
		/// DelAspectValue, and false when the table is unbuilt or has no open nodes.
		/// </summary>
		public bool EliminateEmptySlices()
		{
			bool res = false;

			if (!isTableBuilt || (!hasOpenNodesX && !hasOpenNodesY)) return res;

			if (hasNodesToEliminateY)
			{
				HashSet<ITableCellHeader> headersToDel = new();
				HashSet<ITableCellHeader> headersNotToDel = new();
				// Only data rows are checked. The sets gather results over all rows before
				// anything is deleted, so a header spanning filled and empty rows is kept.
				for (int y = headerXDepth; y < tableLengthY; y++)
				{
					RowDelTuple(y, headersToDel, headersNotToDel);
				}

				foreach (ITableCellHeader cellH in headersToDel)
				{
					cellH.DelAspectValue(Axis.y, false);
					res = true;
				}
			}

			if (hasNodesToEliminateX)
			{
				HashSet<ITableCellHeader> headersToDel = new();
				HashSet<ITableCellHeader> headersNotToDel = new();
				for (int x = headerYDepth; x < tableLengthX; x++)
				{
					ColDelTuple(x, headersToDel, headersNotToDel);
				}

				foreach (ITableCellHeader cellH in headersToDel)
				{
					cellH.DelAspectValue(Axis.x, false);
					res = true;
				}
			}
			return res;
		}

		/// <summary>
		/// Returns one TableRow per data row, holding all cells of that row in column order with
		/// the Y headers included; returns null when the table is not built. Each row is linked to
		/// the previous row's values, and the previous row is linked to its own.
		/// </summary>
		public ObservableCollection<TableRow> GetTableRows()
		{
			ObservableCollection<TableRow> values = new ObservableCollection<TableRow>();

			if (!isTableBuilt) return null;

			int rowIndex = 0;

			TableRow prevRow = new TableRow();

			for (int j = headerXDepth; j < tableLengthY; j++)
			{
				TableRow row = new TableRow();
				row.Values = new ITableCell[tableLengthX];

				for (int i = 0; i < tableLengthX; i++)
				{
					ITableCellHeader tabHeaderCell = tab[i, j] as ITableCellHeader;
					if (tabHeaderCell != null)
					{
						double left = 0;
						double top = 0;
						double right = 0;
						// Y header cells always get a bottom border, a left border unless they are
						// rollups (column 0 always gets one), and a right border on the last
						// header column.
						double bottom = 1;
						if (tabHeaderCell.Rollup)
						{
							left = 0;
						}
						else
						{
							left = 1;
						}

						if (i == 0)
						{
							left = 1;
						}

						if (i == headerYDepth - 1)
						{
							right = 1;
						}

						Thickness th = new Thickness(left, top, right, bottom);
						tabHeaderCell.BorderThickness = th;
					}

					row.Values[i] = tab[i, j];
				}

				row.RowIndex = rowIndex;

				if (rowIndex > 0)
				{
					row.PreviousRowValues = prevRow.Values;
				}
				// prevRow starts as a throwaway row, so the first row's values land in it without
				// effect; PreviousRowValues is set only from the second row on.
				if (prevRow != null)
				{
					prevRow.LeadRowValues = row.Values;
				}

				values.Add(row);
				prevRow = row;

				rowIndex++;
			}

			return values;
		}


		/// <summary>
		/// Scans every cell, headers included, and collects matches without regard to case: Exact
		/// compares the whole text, and Inclusive looks for a substring. Numeric text box cells
		/// match on Value as well as UiValue; other cells match only on UiValue. The mode enum
		/// chooses headers or value cells, and other combinations collect nothing.
		/// </summary>
		public List<TableSearchResult> FindCells(string searchString,
			CellTypeSearchModeEnum cellTypeSearchMode, SelectionSearchModeEnum selectionSearchMode)
		{
			List<TableSearchResult> res = new List<TableSearchResult>();
			for (int y = 0; y < tableLengthY; y++)
			{
				for (int x = 0; x < tableLengthX; x++)
				{
					if (tab[x, y].ItemType == TableCellItemTypeEnum.TextBoxNumericDecimal ||
						tab[x, y].ItemType == TableCellItemTypeEnum.TextBoxNumeric)
					{
						if (cellTypeSearchMode == CellTypeSearchModeEnum.Header &&
							tab[x, y] is ITableCellHeader)
						{
							if (selectionSearchMode == SelectionSearchModeEnum.Exact)
							{
								if ((tab[x, y].UiValue?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
									(tab[x, y].Value?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) ?? false))
								{
									AddToRes(tab[x, y], res);
								}
							}
							else if (selectionSearchMode == SelectionSearchModeEnum.Inclusive)
							{
								// A null UiValue makes the lifted comparison false instead of
								// throwing.
								if (tab[x, y].UiValue?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
									tab[x, y].Value?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
								{
									AddToRes(tab[x, y], res);
								}
							}
						}
						else if (cellTypeSearchMode == CellTypeSearchModeEnum.Cell &&
							tab[x, y] is ITableCellValue)
						{
							if (selectionSearchMode == SelectionSearchModeEnum.Exact)
							{
								if ((tab[x, y].UiValue?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
									(tab[x, y].Value?.Equals(searchString, StringComparison.InvariantCultureIgnoreCase) ?? false))
								{
									AddToRes(tab[x, y], res);
								}
							}
							else if (selectionSearchMode == SelectionSearchModeEnum.Inclusive)
							{
								if (tab[x, y].UiValue?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
									tab[x, y].Value?.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) >= 0)
								{
									AddToRes(tab[x, y], res);
								}
							}
						}
					}
					else
					{
						if (cellTypeSearchMode == CellTypeSearchModeEnum.Header &&
							tab[x, y] is ITableCellHeader)
						{
							if (selectionSearchMode == SelectionSearchModeEnum.Exact)
							{
								if (tab[x, y].UiValue?.Equals(searchString,
									StringComparison.InvariantCultureIgnoreCase) ?? false)
								{
									AddToRes(tab[x, y], res);
								}
							}
							else if (selectionSearchMode == SelectionSearchModeEnum.Inclusive)
							{
								if (tab[x, y].UiValue?.IndexOf(searchString,
									StringComparison.InvariantCultureIgnoreCase) >= 0)
								{
									AddToRes(tab[x, y], res);
								}
							}
						}
						else if (cellTypeSearchMode == CellTypeSearchModeEnum.Cell &&
							tab[x, y] is ITableCellValue)
						{
							if (selectionSearchMode == SelectionSearchModeEnum.Exact)
							{
								if (tab[x, y].UiValue?.Equals(searchString,
									StringComparison.InvariantCultureIgnoreCase) ?? false)
								{
									AddToRes(tab[x, y], res);
								}
							}
							else if (selectionSearchMode == SelectionSearchModeEnum.Inclusive)
							{
								if (tab[x, y].UiValue?.IndexOf(searchString,
									StringComparison.InvariantCultureIgnoreCase) >= 0)
								{
									AddToRes(tab[x, y], res);
								}
							}
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Finds value cells of one fact. A match needs the same concept name, the same context id,
		/// the same unit measure ignoring case (or no unit on both sides), and a displayed value
		/// equal to searchValue ignoring case. Only the data area is scanned, and only cells of the
		/// concrete TableCellValue type.
		/// </summary>
		public List<TableSearchResult> FindCells(string searchValue, string searchContextId,
			XmlQualifiedName searchConcept, string searchUnit)
		{
			List<TableSearchResult> res = new List<TableSearchResult>();
			for (int y = headerXDepth; y < tableLengthY; y++)
			{
				for (int x = headerYDepth; x < tableLengthX; x++)
				{
					TableCellValue cellV = tab[x, y] as TableCellValue;
					if (cellV != null && cellV.ConceptRef.Qname.Equals(searchConcept))
					{
						// Null equals null here, so a cell without a context matches a null
						// searchContextId.
						if (cellV.ContextRef?.Id == searchContextId)
						{
							if ((cellV.UnitRef == null && searchUnit == null) ||
								(cellV.UnitRef != null && cellV.UnitRef.Measure.Equals(searchUnit,
								StringComparison.InvariantCultureIgnoreCase)))
							{
								if (cellV.UiValue?.Equals(searchValue, StringComparison.InvariantCultureIgnoreCase) ?? false)
								{
									AddToRes(tab[x, y], res);
								}
							}
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Skips a cell already in the list, compared by reference. Otherwise it tags the cell with
		/// a fresh GUID string as FoundCellId and adds it, so a repeated search gives the same cell
		/// a new id.
		/// </summary>
		private void AddToRes(ITableCell val, List<TableSearchResult> list)
		{
			if (!list.Where(p => p.Header == val).Any())
			{
				val.FoundCellId = Guid.NewGuid().ToString();
				list.Add(new TableSearchResult()
				{
					Name = val.UiValue,
					Id = val.FoundCellId,
					Header = val
				});
			}
		}

		/// <summary>
		/// Empties the values of editable data cells; headers and locked cells keep theirs.
		/// </summary>
		public void ClearAllDatainTable()
		{
			if (!isTableBuilt) return;

			for (int i = headerYDepth; i < tableLengthX; i++)
			{
				for (int j = headerXDepth; j < tableLengthY; j++)
				{
					ITableCell cell = tab[i, j];
					if (cell != null && cell.Editable && !string.IsNullOrEmpty(cell.Value))
					{
						cell.Value = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Clears the data under the open-aspect header whose id matches. X header rows are
		/// searched first, from the top row down, and the columns of the first row with a match are
		/// cleared. Otherwise Y header columns are searched left to right, and their rows are
		/// cleared. A spanning header matches once for each column or row it covers. Throws when no
		/// header has the id, and does nothing while the table is unbuilt.
		/// </summary>
		public void ClearDataByOpenAspectNodeId(string idOpenAspectNode)
		{
			if (!isTableBuilt) return;

			List<int> columnsNum = new List<int>();
			List<int> rowsNum = new List<int>();

			for (int j = 0; j < headerXDepth; j++)
			{
				for (int i = 0; i < tableLengthX; i++)
				{
					ITableCellHeader ch = tab[i, j] as ITableCellHeader;
					if (ch != null && ch.IsOpenAspectNode &&
						ch.IdOpenAspectNode == idOpenAspectNode)
					{
						columnsNum.Add(i);
					}
				}
				if (columnsNum.Any()) break; // закрепленная граница найдена
			}

			if (columnsNum.Any())
			{
				foreach (int i in columnsNum)
				{
					for (int j = headerXDepth; j < tableLengthY; j++)
					{
						ITableCell cell = tab[i, j];
						if (cell != null && cell.Editable && !string.IsNullOrEmpty(cell.Value))
						{
							cell.Value = string.Empty;
						}
					}
				}
				return;
			}


			for (int i = 0; i < headerYDepth; i++)
			{
				for (int j = 0; j < tableLengthY; j++)
				{
					ITableCellHeader ch = tab[i, j] as ITableCellHeader;
					if (ch != null && ch.IsOpenAspectNode &&
						ch.IdOpenAspectNode == idOpenAspectNode)
					{
						rowsNum.Add(j);
					}
				}
				if (rowsNum.Any()) break; // закрепленная граница найдена
			}

			if (rowsNum.Any())
			{
				foreach (int j in rowsNum)
				{
					for (int i = headerYDepth; i < tableLengthX; i++)
					{
						ITableCell cell = tab[i, j];
						if (cell != null && cell.Editable && !string.IsNullOrEmpty(cell.Value))
						{
							cell.Value = string.Empty;
						}
					}
				}
				return;
			}

			throw new Exception($"Не найдена строка заголовка таблицы, соответствующая id AspectNode = {idOpenAspectNode}");
		}

		/// <summary>
		/// Detaches the array at once, then disposes its disposable cells on a background task.
		/// Sizes are copied first because FillTable changes the fields while the task may still be
		/// running. A spanning header fills several slots, so its Dispose is called once per slot.
		/// </summary>
		public async Task DisposeCells()
		{
			if (tab != null)
			{
				var tabPrev = tab;
				int tableLengthXPrev = this.tableLengthX;
				int tableLengthYPrev = this.tableLengthY;
				tab = null;
				// очищаем неиспользуюмую память в таблице
				await Task.Factory.StartNew(() =>
				{
					for (int i = 0; i < tableLengthXPrev; i++)
					{
						for (int j = 0; j < tableLengthYPrev; j++)
						{
							if (tabPrev[i, j] is IDisposable d) d.Dispose();
						}
					}
				});
			}
		}

		private Dictionary<TableIndexerXbrlCell, List<ITableCellValue>> FormulaErrorCellIndex
		{
			// Built on first use after each FillTable, which resets the backing field.
			get => formulaErrorCellIndex ??= FillFormulaErrorCellIndex();
		}

		/// <summary>
		/// Groups data cells by CellIndex. Cells without an index are left out, and cells sharing
		/// an index share one list.
		/// </summary>
		public Dictionary<TableIndexerXbrlCell, List<ITableCellValue>> FillFormulaErrorCellIndex()
		{
			Dictionary<TableIndexerXbrlCell, List<ITableCellValue>> res = new();

			void AddFormulaErrorCellIndex(Dictionary<TableIndexerXbrlCell, List<ITableCellValue>> dict, ITableCellValue cell)
			{
				if (!dict.TryGetValue(cell.CellIndex, out List<ITableCellValue> cl))
				{
					cl = new List<ITableCellValue>();
					dict.Add(cell.CellIndex, cl);
				}
				cl.Add(cell);
			}

			for (int i = headerYDepth; i < tableLengthX; i++)
			{
				for (int j = headerXDepth; j < tableLengthY; j++)
				{
					if (tab[i, j] is ITableCellValue v && v.CellIndex != null)
					{
						AddFormulaErrorCellIndex(res, v);
					}
				}
			}
			return res;
		}

		public void ClearSelectedFormulaErrorCell()
		{
			if (selectedFormulaErrorCells != null)
				foreach (ITableCellValue cell in selectedFormulaErrorCells)
					cell.IsSelectedFormulaErrorCell = false;
			selectedFormulaErrorCells = null;
		}

		/// <summary>
		/// Clears the previous selection first. The stored list is the index's own list, so
		/// ClearSelectedFormulaErrorCell later resets exactly these cells.
		/// </summary>
		public void SetSelectedFormulaErrorCell(TableIndexerXbrlCell cellIndex)
		{
			ClearSelectedFormulaErrorCell();
			if (FormulaErrorCellIndex.TryGetValue(cellIndex, out List<ITableCellValue> cl))
			{
				foreach (ITableCellValue cell in cl)
					cell.IsSelectedFormulaErrorCell = true;
				selectedFormulaErrorCells = cl;
			}
		}

		public void ClearFormulaErrorCells()
		{
			if (formulaErrorCells != null)
				foreach (ITableCellValue cell in formulaErrorCells)
					cell.HasFormulaError = false;
			formulaErrorCells = null;
		}

		/// <summary>
		/// Flags every cell for each listed index and ignores unknown indexes. Previous flags are
		/// always cleared first, and the collected list is stored only when it is not empty.
		/// </summary>
		public void SetFormulaErrorCells(List<TableIndexerXbrlCell> cellIndexes)
		{
			ClearFormulaErrorCells();
			List<ITableCellValue> resCells = new List<ITableCellValue>();
			foreach (TableIndexerXbrlCell cellIndex in cellIndexes)
			{
				if (FormulaErrorCellIndex.TryGetValue(cellIndex, out List<ITableCellValue> cl))
				{
					foreach (ITableCellValue cell in cl)
						cell.HasFormulaError = true;
					resCells.AddRange(cl);
				}
			}
			if (resCells.Count > 0)
				formulaErrorCells = resCells;
		}
	}
}
