/*
 * Reads a unit aspect element: its source, its augment flag, and lists of its multiplyBy and
 * divideBy children in document order. As in the other aspects, the element's own source overrides
 * the parent's.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Aspects
{
	public class UnitAspect : Aspect
	{
		#region PrivateMembers
		private XElement element;

		private bool augment;

		#endregion
		#region Properties
		internal XElement Element
		{
			get
			{
				return element;
			}
			set
			{
				element = value;
			}
		}

		internal bool Augment
		{
			get
			{
				return augment;
			}
			set
			{
				augment = value;
			}
		}

		/// <summary>
		/// Filled only by the XElement constructor. The parameterless constructor leaves both lists
		/// null.
		/// </summary>
		public List<MultiplyByAspect> MultiplyByAspectFormulas { get; set; }

		public List<DivideByAspect> DivideByAspectFormulas { get; set; }
		#endregion
		#region Constructors
		/// <summary>
		/// Leaves both lists null and Augment false, unlike the parsing constructor, where augment
		/// defaults to true.
		/// </summary>
		public UnitAspect() { }

		public UnitAspect(XElement unitAspect)
		{
			MultiplyByAspectFormulas = new List<MultiplyByAspect>();
			DivideByAspectFormulas = new List<DivideByAspect>();
			Element = unitAspect;
			XElement parent = unitAspect.Parent;
			if (parent.Attribute("source") != null)
			{
				Source = parent.Attribute("source").Value;
			}

			if (unitAspect.Attribute("source") != null)
			{
				Source = unitAspect.Attribute("source").Value;
			}

			// Augment defaults to true when the attribute is absent. The numeric forms "1" and "0"
			// are accepted as well as "true" or "false" in any case.
			if (unitAspect.Attribute("augment") != null)
			{
				string augmentValue = unitAspect.Attribute("augment").Value.Trim();
				// Values other than 1, 0, true or false make Boolean.Parse throw FormatException,
				// so the constructor fails. Example: "TRUE " becomes "TRUE", which gives true.
				Augment = augmentValue == "1" || (augmentValue != "0" && Boolean.Parse(augmentValue));
			}
			else
			{
				Augment = true;
			}

			// Only direct children in the formula namespace are collected, and their order is
			// kept.
			foreach (XElement multiplyByAspect in unitAspect.Elements(formula + "multiplyBy"))
			{
				MultiplyByAspectFormulas.Add(new MultiplyByAspect(multiplyByAspect));
			}

			foreach (XElement divideByAspect in unitAspect.Elements(formula + "divideBy"))
			{
				DivideByAspectFormulas.Add(new DivideByAspect(divideByAspect));
			}

		}

		#endregion
	}
}
