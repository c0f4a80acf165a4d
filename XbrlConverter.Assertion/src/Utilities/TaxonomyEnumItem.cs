using System.Collections.Generic;

namespace XbrlConverter.Assertion.Utilities
{
	/// <summary>
	/// Base of the enumerations whose items carry a numeric value, the name the taxonomy gives them
	/// and a name to display. Each item registers under its taxonomy name, so Parse finds it again.
	/// </summary>
	public abstract class TaxonomyEnumItem
	{
		/// <summary>
		/// Все созданные элементы по таксономическому имени
		/// </summary>
		protected static readonly Dictionary<string, TaxonomyEnumItem> instance = new Dictionary<string, TaxonomyEnumItem>();

		protected int value;

		public string TaxonomyName { get; private set; }

		public string DisplayName { get; private set; }

		protected TaxonomyEnumItem(int value, string taxonomyName, string displayName)
		{
			this.value = value;
			TaxonomyName = taxonomyName;
			DisplayName = displayName;
			instance.Add(taxonomyName, this);
		}

		protected TaxonomyEnumItem() { }

		public static bool TryParse(string taxonomyName, out TaxonomyEnumItem parsedValue)
		{
			parsedValue = null;
			return taxonomyName != null && instance.TryGetValue(taxonomyName, out parsedValue);
		}

		public static TaxonomyEnumItem Parse(string taxonomyName)
		{
			TryParse(taxonomyName, out TaxonomyEnumItem parsedValue);
			return parsedValue;
		}
	}
}
