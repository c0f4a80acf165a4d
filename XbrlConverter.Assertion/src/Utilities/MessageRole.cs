using System;
using System.Linq;

namespace XbrlConverter.Assertion.Utilities
{
	/// <summary>
	/// Fixed set of message roles. Each instance pairs a numeric value with a taxonomy role name
	/// and a display name. Static fields initialize in textual order, so DEFAULT_DISPLAY_ROLE must
	/// stay below ROLE_TECH to receive a non-null instance.
	/// </summary>
	public sealed class MessageRole : TaxonomyEnumItem
	{
		/// <summary>
		/// Имя роли по умолчанию для вывода пользовательского сообщения
		/// Для сравнения сальдо содержимое сообщений с ролью по умолчанию 
		/// отличается от содержимого такового по умолчанию остальных проверок формул:
		/// http://www.xbrl.org/2010/role/message : Signature Data should be in range: -99999999999999, 99999999999999 The current value is: -123456789012345"
		/// http://www.xbrl.org/2010/role/terseMessage : Signature Data should be in range: -99999999999999, 99999999999999
		/// остальные:
		/// http://www.xbrl.org/2010/role/terseMessage : Value should be in range: 90, 90.9999 The current value is: 0"
		/// http://www.xbrl.org/2010/role/message : Value should be in range: 90, 90.9999 The current value is: 0"
		/// </summary>
		public static readonly MessageRole ROLE_TECH = new MessageRole(0, "http://www.xbrl.org/2010/role/message", "Сообщения об ошибке");

		/// <summary>
		/// Сообщение краткое, без расшифровок
		/// </summary>
		public static readonly MessageRole ROLE_ERROR = new MessageRole(1, "http://www.xbrl.org/2010/role/terseMessage", "Технические сообщения");

		/// <summary>
		/// Сообщение полное, с расшифровками
		/// </summary>
		public static readonly MessageRole ROLE_VERBOSE = new MessageRole(2, "http://www.xbrl.org/2010/role/verboseMessage", "Полные сообщения");

		/// <summary>
		/// Значение по умолчанию
		/// </summary>
		public static readonly MessageRole DEFAULT_DISPLAY_ROLE = ROLE_TECH;

		// Without a static constructor the fields above may be created only when one of them is
		// read, so Parse and GetValues called first would find no roles registered.
		static MessageRole() { }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="value">Используемый обработчиком ID</param>
		/// <param name="taxonomyName">Таксономическое имя</param>
		/// <param name="displayName">Название для отображения</param>
		private MessageRole(int value, string taxonomyName, string displayName) : base(value, taxonomyName, displayName) { }

		/// <summary>
		/// Сериализовпнный конструктор по умолчанию
		/// </summary>
		private MessageRole() { }

		/// <summary>
		/// Пытается получить тип из Таксономического имени
		/// </summary>
		/// <param name="taxonomyName">Таксономическое имя</param>
		/// <param name="parsedValue">Найденное значение</param>
		/// <returns>true - если такое таксономическое имя встретилось, false - иначе</returns>
		public static bool TryParse(string taxonomyName, out MessageRole parsedValue)
		{
			TaxonomyEnumItem outValue;
			bool returnValue = TaxonomyEnumItem.TryParse(taxonomyName, out outValue);
			// The return value comes from the base lookup. parsedValue is null whenever the item
			// found is not a MessageRole, even when true is returned.
			parsedValue = outValue as MessageRole;
			return returnValue;
		}

		/// <summary>
		/// Получает значение из Таксономического имени  или возвращает null, если такого имени нет
		/// </summary>
		/// <param name="taxonomyName">таксономическое имя</param>
		/// <returns>тип с таким таксономическим именем</returns>
		public static MessageRole Parse(string taxonomyName)
		{
			// Any result that is not a MessageRole comes back as null.
			return TaxonomyEnumItem.Parse(taxonomyName) as MessageRole;
		}

		/// <summary>
		/// Приведение типа строки к типу элемента перечисления.
		/// Если имя не таксономическое то возвращает null
		/// </summary>
		public static explicit operator MessageRole(string taxonomyName)
		{
			return MessageRole.Parse(taxonomyName);
		}

		/// <summary>
		/// Two roles are equal when their numeric values match. Null and objects of other types are
		/// never equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			MessageRole other = obj as MessageRole;
			if (other == null)
				return false;
			return this.value.Equals(other.value);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Получить все доступные значения
		/// </summary>
		/// <returns>Массив всех доступных значений</returns>
		public static MessageRole[] GetValues()
		{
			// Lists every item held in TaxonomyEnumItem.instance. Items that are not a MessageRole
			// appear as null entries.
			return TaxonomyEnumItem.instance.Select(item => item.Value as MessageRole).ToArray();
		}
	}
}
