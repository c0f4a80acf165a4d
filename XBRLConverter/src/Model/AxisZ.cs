/*
 * Pairs a Z-axis label with a table-model header cell and an open-aspect node id for binding to
 * views. Only Label raises a property-changed notification, so changes to the other two properties
 * are not announced to bound views.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace XBRLConverter.Model
{
	/// <summary>
	/// Наименование оси Z и соответствующий ярлык открытой оси
	/// </summary>
	public class AxisZ : ObservableObject
	{
		private string label;

		public AxisZ()
		{
				
		}

		public AxisZ(string label, XML.xbrl_org_2014_table_model.headerCelltype headercell, string idOpenAspectNode)
		{
			Label = label;
			Headercell = headercell;
			IdOpenAspectNode = idOpenAspectNode;
		}

		public string Label
		{
			get
			{
				return label;
			}

			set
			{
				label = value;
				RaisePropertyChanged("Label");
			}
		}

		public XML.xbrl_org_2014_table_model.headerCelltype Headercell { get; set; }

		public string IdOpenAspectNode { get; set; }

		/// <summary>
		/// Equality and the hash both depend on Label alone, so two axes with the same label but
		/// different header cells or node ids compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var axisZ = obj as AxisZ;
			return axisZ != null &&
				   Label == axisZ.Label;
		}

		public override int GetHashCode()
		{
			var hashCode = 1839696721;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Label);
			return hashCode;
		}
	}
}
