using System.Xml;

namespace XbrlConverter.Model
{
	/// <summary>
	/// Набор параметров, однозначно идентифицирующий факт XBRL в отчете.
	/// </summary>
	public class TableIndexerXbrlValue
	{
		private XmlQualifiedName conceptQname;
		private string contextId;
		private string unitId;

		/// <summary>
		/// Initializes a new instance of the <see cref="TableIndexerXbrlValue"/> class.
		/// </summary>
		/// <param name="conceptQname">Параметр Концепция.</param>
		/// <param name="contextId">Параметр Контекст.</param>
		/// <param name="unitId">Параметр Единица измерения.</param>
		public TableIndexerXbrlValue(XmlQualifiedName conceptQname, string contextId, string unitId)
		{
			this.conceptQname = conceptQname ?? throw new System.ArgumentNullException(nameof(conceptQname));
			this.contextId = contextId ?? throw new System.ArgumentNullException(nameof(contextId));
			// A missing unit becomes an empty string, so null and empty units compare equal.
			this.unitId = unitId ?? "";
		}

		/// <summary>
		/// Get параметра Концепция.
		/// </summary>
		public XmlQualifiedName ConceptQname
		{
			get
			{
				return conceptQname;
			}
		}

		/// <summary>
		/// Get параметра Контекст.
		/// </summary>
		public string ContextId
		{
			get
			{
				return contextId;
			}
		}

		/// <summary>
		/// Get параметра Единица измерения. Может быть игнорирован для фактов XBRL со значением в строковом представлении.
		/// </summary>
		public string UnitId
		{
			get
			{
				return unitId;
			}
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Qualified names compare by name and namespace; the context and unit Ids compare
			// ordinally.
			if (obj is TableIndexerXbrlValue xbrlValue
				&& object.Equals(conceptQname, xbrlValue.conceptQname)
				&& contextId == xbrlValue.contextId
				&& unitId == xbrlValue.unitId)
				return true;

			return false;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Combines the same three fields that Equals compares, so equal instances hash
			// equally; the multiplication may overflow and wrap, which an unchecked context
			// allows.
			int hashCode = 2085579171;
			hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<XmlQualifiedName>.Default.GetHashCode(conceptQname);
			hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(contextId);
			hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(unitId);
			return hashCode;
		}
	}
}
