/*
 * Aspect values of a fact, each with equality, hashing and ordering, plus a collection type that
 * sorts them so facts with the same aspects give equal, equally hashed keys. Every aspect carries
 * an aspect name; subclasses add the concept QName, a dimension and its member, or the period
 * dates. Ordering is by aspect name, with dimension aspects ordered among themselves by dimension
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlConverter.Assertion.Instance;

namespace XbrlConverter.Assertion.Formula.ImplicitFilter
{
	public abstract class FactAspect : IComparable<FactAspect>
	{
		readonly string aspect;

		protected FactAspect(string aspect)
		{
			// A null aspect name is rejected at construction, so ordering and equality can use
			// Aspect directly.
			this.aspect = aspect ?? throw new ArgumentNullException("aspect");
		}
		public string Aspect
		{
			get
			{
				return aspect;
			}
		}

		/// <summary>
		/// Orders by name with string.CompareTo, which is culture-sensitive; for example,
		/// "concept", "dimensions" and "period" sort in that order.
		/// </summary>
		public virtual int CompareTo(FactAspect other)
		{
			return Aspect.CompareTo(other.Aspect);
		}

		/// <summary>
		/// Equal only to another FactAspect with the same name; subclasses add their own fields on
		/// top of this test.
		/// </summary>
		public override bool Equals(object? obj)
		{
			var aspect = obj as FactAspect;
			if (aspect == null) return false;

			return Aspect == aspect.Aspect;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Aspect);
		}
	}

	public class FactAspectConcept : FactAspect
	{
		readonly XmlQualifiedName concept;

		public XmlQualifiedName Concept
		{
			get
			{
				return concept;
			}
		}

		/// <summary>
		/// Records the fact's concept QName, so two facts with the same concept give equal aspects.
		/// </summary>
		public FactAspectConcept(FactItem fact)
			: base("concept")
		{
			this.concept = fact.Concept.Qname;
		}

		public override bool Equals(object? obj)
		{
			var aspect = obj as FactAspectConcept;
			if (aspect == null) return false;
			
			return base.Equals(obj) && (EqualityComparer<XmlQualifiedName>.Default.Equals(Concept, aspect.Concept));
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(base.GetHashCode(), Concept);
		}
	}

	public abstract class FactAspectDimension : FactAspect
	{
		readonly string dimension;

		public string Dimension
		{
			get
			{
				return dimension;
			}
		}

		/// <summary>
		/// All dimension aspects share the name "dimensions" and differ by dimension and, for
		/// explicit ones, by member.
		/// </summary>
		protected FactAspectDimension(string dimension)
			: base("dimensions")
		{
			this.dimension = dimension;
		}

		public override bool Equals(object? obj)
		{
			var aspect = obj as FactAspectDimension;
			if (aspect == null) return false;

			return base.Equals(obj) && Dimension == aspect.Dimension;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(base.GetHashCode(), Dimension);
		}

		/// <summary>
		/// Between two dimension aspects the dimension name decides; against any other kind of
		/// aspect, the aspect names decide.
		/// </summary>
		public override int CompareTo(FactAspect other)
		{
			FactAspectDimension? otherDimension = other as FactAspectDimension;
			if (otherDimension != null)
				return Dimension.ToString().CompareTo(otherDimension.Dimension.ToString());

			return base.CompareTo(other);
		}
	}

	public class FactAspectExplicitDimension : FactAspectDimension
	{
		readonly string member;

		public FactAspectExplicitDimension(string dimension, string member)
			: base(dimension)
		{
			this.member = member;
		}

		public string Member
		{
			get
			{
				return member;
			}
		}

		public override bool Equals(object? obj)
		{
			var aspect = obj as FactAspectExplicitDimension;
			if (aspect == null) return false;

			return base.Equals(obj) && Member == aspect.Member;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(base.GetHashCode(), Member);
		}
	}

	public class FactAspectPeriod : FactAspect
	{
		readonly DateTime periodStartDate;
		readonly DateTime periodEndDate;
		readonly DateTime instantDate;

		public DateTime PeriodStartDate
		{
			get
			{
				return periodStartDate;
			}
		}

		public DateTime PeriodEndDate
		{
			get
			{
				return periodEndDate;
			}
		}

		public DateTime InstantDate
		{
			get
			{
				return instantDate;
			}
		}

		/// <summary>
		/// Copies all three dates from the fact's context; equality below needs every one of them
		/// to match.
		/// </summary>
		public FactAspectPeriod(FactItem fact)
			: base("period")
		{
			this.periodStartDate = fact.ContextRef.PeriodStartDate;
			this.periodEndDate = fact.ContextRef.PeriodEndDate;
			this.instantDate = fact.ContextRef.InstantDate;
		}

		public override bool Equals(object? obj)
		{
			var aspect = obj as FactAspectPeriod;
			if (aspect == null) return false;

			return base.Equals(obj)
			&& PeriodStartDate == aspect.PeriodStartDate
			&& PeriodEndDate == aspect.PeriodEndDate
			&& InstantDate == aspect.InstantDate;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(base.GetHashCode(), PeriodStartDate, PeriodEndDate, InstantDate);
		}
	}

	public class FactAspects
	{
		/// <summary>
		/// Built once in the constructor and never changed afterwards, which is what makes caching
		/// the hash possible.
		/// </summary>
		readonly IList<FactAspect> aspects;
		/// <summary>
		/// Cached hash, filled on the first GetHashCode call.
		/// </summary>
		int? hashCode = null;

		protected FactAspects(ISet<FactAspect> aspects)
		{
			// Sorting with CompareTo lets Equals compare the two lists position by position.
			this.aspects = aspects.OrderBy(p => p).ToList();
		}

		/// <summary>
		/// An empty set gives the instance returned by FactEmptyAspects.getInstance() rather than a
		/// new FactAspects.
		/// </summary>
		public static FactAspects createFactAspects(ISet<FactAspect> aspects)
		{
			if (aspects.Count == 0)
				return FactEmptyAspects.getInstance();
			return new FactAspects(aspects);
		}
		public override bool Equals(object? obj)
		{
			if (this == obj)
				return true;
			if (obj == null || !(obj is FactAspects))
				return false;
			FactAspects that = (FactAspects)obj;
			// Different counts can never be equal. Otherwise elements are compared pairwise, using
			// the hash first as a quick reject and then Equals.
			if (aspects.Count != that.aspects.Count)
				return false;
			for (int i = 0; i < aspects.Count; i++)
			{
				if (aspects[i].GetHashCode() != that.aspects[i].GetHashCode())
					return false;
				if (!aspects[i].Equals(that.aspects[i]))
					return false;

			}
			return true;
		}

		public override int GetHashCode()
		{
			if (hashCode != null)
				return hashCode.Value;

			// Combines element hashes in list order as h = 31*h + hash, wrapping on overflow under
			// C#'s default unchecked arithmetic; for example, hashes 5 and 7 give 31*5+7 = 162.
			int aspectHashCode = 0;
			foreach(var aspect in aspects)
				aspectHashCode = (31 * aspectHashCode) + aspect.GetHashCode();
			hashCode = aspectHashCode;
			return aspectHashCode;
		}
	}
}
