/*
 * Holds a label, a header cell and an open-aspect node id; only the label raises change
 * notifications, and only the label decides equality and hashing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
	public class AxisZ : ObservableObject
	{
		private string label;

		public AxisZ()
		{

		}

		public AxisZ(string label, headerCelltype headercell, string idOpenAspectNode)
		{
			Label = label;
			Headercell = headercell;
			IdOpenAspectNode = idOpenAspectNode;
		}

		public string Label
		{
			// Raises the notification on every set, even when the new value matches the old one.
			get { return label; } set { this.label = value; this.OnPropertyChanged("Label"); }
		}

		public headerCelltype Headercell { get; set; }

		public string IdOpenAspectNode { get; set; }

		public override bool Equals(object obj)
		{
			AxisZ az = obj as AxisZ;

			if (az is null)
			{
				return false;
			}

			// Instances with the same label are equal even if Headercell or IdOpenAspectNode
			// differ.
			return this.Label == az.Label;
		}

		public override int GetHashCode()
		{
			int hashCode = 1839696721;
			// Hashes only Label, so the hash agrees with Equals.
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Label);
			return hashCode;
		}
	}
}
