/*
 * Holds small table model types: a row of cells, and a table's label with its role; the tree class
 * has only a constructor.
 */
using System;
using XBRLConverter.Taxonomy;
using GalaSoft.MvvmLight;
using log4net;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
	/// <summary>
	/// Дерево связей
	/// </summary>
	public class TableLinkbaseTree
	{
		public TableLinkbaseTree()
		{

		}

		
	}

	public class TableRow
	{
		public ITableCell[] Values { get; set; }

	}

	public class TableModel
	{

		public TableModel(string label, string role)
		{
			// Non-breaking spaces (U+00A0) become ordinary spaces, and a null label stays null.
			Label = label?.Replace('\u00A0', ' ');
			Role = role;
		}

		public string Label { get; }
		public string Role { get; }
	}
}
