using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
	/// <summary>
	/// Хранит информацию о кортежах для вывода в таблицу
	/// </summary>
	public class TableTuples
	{
		public TableTuples()
		{
			
		}
		/// <summary>
		/// Значение измерения оси Z вывода в таблицу. При null - коретжи данные не привязаны к создержимому оси Z
		/// </summary>
		public AxisZHeaderCombination AxisZ { get; set; }
		/// <summary>
		/// Тип оси вывода кртежа в таблицу
		/// </summary>
		public Axis Axistype { get; set; }
		/// <summary>
		/// Хранит пары кортежей. 
		/// TupleMember1 - коретеж относится к тегу внизу, TupleMember2 - кортеж относится к тегу наверху.
		/// </summary>
		public List<TableTuple> Tuples { get; set; }


		/// <summary>
		/// Removes every pair whose Member2 has this id, then, level by level, every pair whose
		/// Member1 is one of the removed Member2 members, so the whole subtree goes. Tuples must
		/// not be null.
		/// </summary>
		public void DelTuplesById(string id)
		{
			// Запрос с любыми совпадениями
			IEnumerable<TableTuple> result = Tuples.Where(p => p.Member2.Id == id);
			IEnumerable<string> ids = result.Select(t => t.Member2.Id);
			int count = 0;
			do
			{
				// Each pass joins on the previous level's Member2 ids; the loop stops at the first
				// level that yields no pairs.
				var ownDescedantanTuples = Tuples.Join(ids, tp => tp.Member1.Id, i => i, (tp, i) => tp);
				// Union drops duplicates by reference, since TableTuple does not override Equals.
				result = result.Union(ownDescedantanTuples);
				ids = ownDescedantanTuples.Select(t => t.Member2.Id);
				count = ownDescedantanTuples.Count();
			} while (count > 0);
			// The queries are deferred and read Tuples, so they are materialised before removing;
			// enumerating them while the list changes would throw.
			TableTuple[] tupleForDelete = result.ToArray();
			foreach (var tuple in tupleForDelete)
				Tuples.Remove(tuple);
		}

		/// <summary>
		/// Looks one level up. For each pair whose Member2 has this id, it finds the pairs whose
		/// Member2 is that pair's Member1 and marks that member for data entry. A parent that
		/// appears only as Member1, such as a root, is left unchanged.
		/// </summary>
		public void SetTupleParentForDataEntryById(string id)
		{
			// Запрос с любыми совпадениями
			IEnumerable<TableTuple> result = Tuples.Where(p => p.Member2.Id == id);
			IEnumerable<string> ids = result.Select(t => t.Member1.Id);
			var parents = Tuples.Join(ids, tp => tp.Member2.Id, i => i, (tp, i) => tp);
			foreach (var p in parents)
				p.Member2.ForDataEntry = true;
		}
	}

	/// <summary>
	/// Пара элементов кортежа для вывода в таблицу
	/// </summary>
	public class TableTuple
	{
		public TableTuple()
		{
			
		}

		public TableTuple(TupleMember member1, TupleMember member2)
		{
			Member1 = member1;
			Member2 = member2;
		}

		/// <summary>
		/// XmlSerializer picks the element name from the runtime type. A new TupleMember subclass
		/// must be listed here and on Member2, or serializing it throws.
		/// </summary>
		[System.Xml.Serialization.XmlElement(typeof(TupleMember), ElementName = "TupleMember1")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberTyped), ElementName = "TupleMember1Typed")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberExplicit), ElementName = "TupleMember1Explicit")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberPeriodDuration), ElementName = "TupleMember1PeriodDuration")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberPeriodInstant), ElementName = "TupleMember1PeriodInstant")]
		public TupleMember Member1 { get; set; }

		[System.Xml.Serialization.XmlElement(typeof(TupleMember), ElementName = "TupleMember2")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberTyped), ElementName = "TupleMember2Typed")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberExplicit), ElementName = "TupleMember2Explicit")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberPeriodDuration), ElementName = "TupleMember2PeriodDuration")]
		[System.Xml.Serialization.XmlElement(typeof(TupleMemberPeriodInstant), ElementName = "TupleMember2PeriodInstant")]
		public TupleMember Member2 { get; set; }
	}
}
