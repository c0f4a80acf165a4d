using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace XbrlConverter.Assertion.Utilities
{

	/// <summary>
	/// Сообщение таксономии
	/// </summary>
	public class TaxonomyMessage
	{
		/// <summary>
		/// Текст сообщения
		/// </summary>
		public string TaxonomyMessageString { get; set; }

		/// <summary>
		/// Наименование роли сообщения.
		/// </summary>
		[XmlIgnore]
		public MessageRole MessageRole { get; set; }

		/// <summary>
		/// Наименование роли сообщения
		/// </summary>
		public string MessageRoleString
		{
			// MessageRole is ignored by XmlSerializer, so the role is saved and restored through
			// this taxonomy name string. On load, a name that does not resolve to a MessageRole
			// leaves MessageRole null.
			get { return MessageRole?.TaxonomyName; }
			set { MessageRole = MessageRole.Parse(value); }
		}

		/// <summary>
		/// Язык сообщения
		/// </summary>
		public string Lang { get; set; }
	}

	/// <summary>
	/// Результат вычисления типового утверждения
	/// </summary>
	[Serializable]
	public class AssertionEvaluationResult
	{
		/// <summary>
		/// Тип утверждения
		/// </summary>
		public string AssertionType { get; set; }

		/// <summary>
		/// Идентификатор утверждения
		/// </summary>
		public string VariableSetAssertionId { get; set; }

		/// <summary>
		/// Выражение оценки
		/// </summary>
		public string Test { get; set; }

		/// <summary>
		/// Выполняется ли утверждение
		/// </summary>
		public bool? IsSatisfied { get; set; }

		/// <summary>
		/// Сообщения в зависимости от роли сообщения
		/// </summary>
		public List<TaxonomyMessage> Messages { get; set; }

		/// <summary>
		/// Строковое представление текста сообщения
		/// </summary>
		[XmlIgnore]
		[Obsolete("Следует использовать GetMessage(messageRole) для получения сообщения с заданной ролью")]
		public string TaxonomyMessage
		{
			// Returns the text for DEFAULT_DISPLAY_ROLE, or null when no message has that role.
			// XmlIgnore keeps it out of saved files, since Messages already carry the text.
			get { return GetMessage(MessageRole.DEFAULT_DISPLAY_ROLE); }
		}

		/// <summary>
		/// Идентификатор уровня
		/// @severityId
		/// </summary>
		public string TaxonomySeverityId { get; set; }

		/// <summary>
		/// Название уровня
		/// @title
		/// </summary>
		public string TaxonomySeverityTitle { get; set; }

		/// <summary>
		/// Подстановленный текст сообщения
		/// </summary>
		public string ExtendedMessage { get; set; }

		/// <summary>
		/// Переменные, входящие в выражение проверки и их значения
		/// из их контекста
		/// </summary>
		public List<LogAssertionVariableData> Variables { get; set; }

		/// <summary>
		/// Пустой конструктор
		/// </summary>
		public AssertionEvaluationResult()
		{
			// Both lists start empty, so a new result can be filled without null checks. The
			// setters still accept null, and GetMessage allows for that.
			Variables = new List<LogAssertionVariableData>();
			Messages = new List<TaxonomyMessage>();
		}

		/// <summary>
		/// Получить сообщение по роли сообщения
		/// </summary>
		public string GetMessage(MessageRole messageRole)
		{
			// Returns null for a null or empty list and when no message has the role. With several
			// matching messages the first one wins. Roles are compared with MessageRole.Equals,
			// which compares their numeric values.
			if (Messages == null || Messages.Count < 1)
				return null;
			return Messages.FirstOrDefault(msg => msg.MessageRole != null && msg.MessageRole.Equals(messageRole))?.TaxonomyMessageString;
		}
	}

	/// <summary>
	/// Содержит в себе одну строку сообщения о том, что
	/// значение какого-то объекта не существует в контексте
	/// </summary>
	[Serializable]
	public class ExistenceAssertionEvaluationLogLine
	{
		/// <summary>
		/// Имя концепции заглушки
		/// </summary>
		public string ConceptName { get; set; }
		/// <summary>
		/// Строковое представление контекста заглушки
		/// </summary>
		public string ContextDescription { get; set; }
		/// <summary>
		/// Строковое представление даты заглушки
		/// </summary>
		public string Date { get; set; }
		/// <summary>
		/// Текст сообщения, из которого собирается строка в логе
		/// </summary>
		public string MessageText { get; set; }
		/// <summary>
		/// Идентификатор утверждения
		/// </summary>
		public string VariableSetAssertionId { get; set; }
	}

	/// <summary>
	/// Содержит в себе одну строку сообщения о значениях
	/// переменных типового утверждения
	/// </summary>
	[Serializable]
	public class EvaluationAssertionEvaluationLogLine
	{
		/// <summary>
		/// Выражение проверки
		/// </summary>
		public string Assertion { get; set; }
		/// <summary>
		/// Текст сообщения, из которого собирается строка в логе
		/// </summary>
		public string MessageText { get; set; }
		/// <summary>
		/// Имя переменной
		/// </summary>
		public string VariableName { get; set; }
		/// <summary>
		/// Текст сообщения, из которого собирается строка в логе
		/// </summary>
		public string VariableLabel { get; set; }
		/// <summary>
		/// Строковое представление контекста заглушки
		/// </summary>
		public string ContextDescription { get; set; }
		/// <summary>
		/// Строковое представление даты заглушки
		/// </summary>
		public string Date { get; set; }
		/// <summary>
		/// Идентификатор утверждения
		/// </summary>
		public string VariableSetAssertionId { get; set; }
	}


	/// <summary>
	/// Класс-обертка для XmlSerializer - возможность сериализации классов, которые
	/// реализуют IList.
	/// </summary>
	[XmlRoot("list")]
	public class SerializableList<TValue> : IXmlSerializable, IList<TValue>
	{
		/// <summary>
		/// Предоставляет доступ к объекту, который инкапсулирует класс SerializableList
		/// Все методы IList рассчитаны на реализацию его в этом объекте
		/// </summary>
		private List<TValue> _list;

		/// <summary>Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</summary>
		/// <returns>The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</returns>
		public int Count
        {
			get { return _list.Count; }
		}

		/// <summary>Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only.</summary>
		/// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only; otherwise, false.</returns>
		public bool IsReadOnly
        {
			// List<T> is never read-only, so this is always false.
			get { return ((IList<TValue>)_list).IsReadOnly; }
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <returns>The element at the specified index.</returns>
		/// <param name="index">The zero-based index of the element to get or set.</param>
		/// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index">index</paramref> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"></see>.</exception>
		/// <exception cref="T:System.NotSupportedException">The property is set and the <see cref="T:System.Collections.Generic.IList`1"></see> is read-only.</exception>
		public TValue this[int index]
        {
			get { return (_list[index]); }
			set { _list[index] = value; }
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public SerializableList(List<TValue> list)
		{
			// The given list is wrapped, not copied, so changes made through this wrapper and
			// through the original list show in both. Every member reads _list, so a null list
			// makes them throw.
			_list = list;
		}

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you 
        /// should return null from this method, and instead, if specifying a custom schema is required, apply the 
        /// System.Xml.Serialization.XmlSchemaProviderAttribute to the class. 
        /// </summary>
        /// <returns>An System.Xml.Schema.XmlSchema that describes the XML representation of the object that is produced
        /// by the ReadXml method and consumed by the WriteXml method. </returns>
        public System.Xml.Schema.XmlSchema GetSchema()
		{
			return (null);
		}

		/// <summary>
		/// Read input stream to recreate the object
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			// ReadXml, WriteXml and SaveToFile all use the layout <list><item><TValue
			// .../></item>...</list>. Read items are appended to whatever the list already holds.
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			// IsEmptyElement must be read before Read moves past the start tag. An empty <list/>
			// has no end tag, so ReadEndElement must then be skipped.
			bool wasEmpty = reader.IsEmptyElement;	// edge condition - empty list so nothing more to do
			reader.Read();
			if (!wasEmpty)
			{
				// The loop stops at </list>. Every child must be an <item> wrapping one serialized
				// TValue, otherwise ReadStartElement or ReadEndElement throws.
				while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
				{
					reader.ReadStartElement("item");			// read header

					TValue value = (TValue)valueSerializer.Deserialize(reader);	// get the real object
					Add(value);

					reader.ReadEndElement();					// consume the end tag
					reader.MoveToContent();	                    // MoveToContent will skip whitespace, XML header, comments, etc
				}
				// Consumes </list>, so the reader ends up past this element, as XmlSerializer
				// expects after ReadXml.
				reader.ReadEndElement();
			}
		}

        /// <summary>
        /// Write object to output stream as serialized form
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(System.Xml.XmlWriter writer)
		{
			// Only the items are written here. XmlSerializer writes the enclosing <list> element,
			// named by XmlRoot on this class.
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
			foreach (TValue value in this)
			{
				writer.WriteStartElement("item");				// header
				valueSerializer.Serialize(writer, value);		// data
				writer.WriteEndElement();						// footer
			}
		}


        /// <summary>
        /// Сохранение объекта SerializableList в файл
        /// </summary>
        public void SaveToFile(string fileName)
        {
            // Only the empty string is rejected here. Any failure while writing is wrapped in an
            // XbrlException that carries the file name.
            if (fileName == "")
            {
                throw new XbrlException("Не задано название файла, в который необходимо сохранить список");
            }
            try
            {
                XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
                // Writes the same layout WriteXml produces under XmlSerializer, so LoadFromFile
                // and ReadXml can read the file back. An existing file is overwritten.
                System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fileName);
                writer.WriteStartDocument();
                writer.WriteStartElement("list");
                foreach (TValue value in this)
                {
                    writer.WriteStartElement("item");				// header
                    valueSerializer.Serialize(writer, value);		// data
                    writer.WriteEndElement();						// footer
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            catch (Exception ex)
            {
                throw new XbrlException("Ошибка сохранения списка проверки в файл \"" + fileName + "\"", ex);
            }
        }

        /// <summary>
        /// Загрузка объекта SerializableList из файла
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            // FileMode.Open throws if the file does not exist. Exceptions here are not wrapped,
            // unlike in SaveToFile.
            using (FileStream stream = new FileStream(fileName, FileMode.Open))
            {
                XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
                System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream);
                reader.MoveToContent();
                // A root other than <list>, or an empty <list/>, loads nothing. Loaded items are
                // appended, and existing items are not cleared.
                if (reader.Name == "list" && !reader.IsEmptyElement)
                {
                    reader.ReadStartElement("list");
                    while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                    {
                        reader.MoveToContent();
                        reader.ReadStartElement("item");
                        TValue value = (TValue)valueSerializer.Deserialize(reader);
                        reader.ReadEndElement();
                        Add(value);
                    }
                    reader.ReadEndElement();
                }
                reader.Close();
            }
        }

        /// <summary>Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"></see>.</summary>
        /// <returns>The index of <paramref name="item">item</paramref> if found in the list; otherwise, -1.</returns>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1"></see>.</param>
        public int IndexOf(TValue item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"></see> at the specified index.</summary>
        /// <param name="index">The zero-based index at which <paramref name="item">item</paramref> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1"></see>.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index">index</paramref> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"></see>.</exception>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.IList`1"></see> is read-only.</exception>
        public void Insert(int index, TValue item)
        {
            _list.Insert(index, item);
        }

        /// <summary>Removes the <see cref="T:System.Collections.Generic.IList`1"></see> item at the specified index.</summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index">index</paramref> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"></see>.</exception>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.IList`1"></see> is read-only.</exception>
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        /// <summary>Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only.</exception>
        public void Add(TValue item)
        {
            _list.Add(item);
        }

        /// <summary>Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</summary>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only. </exception>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"></see> contains a specific value.</summary>
        /// <returns>true if <paramref name="item">item</paramref> is found in the <see cref="T:System.Collections.Generic.ICollection`1"></see>; otherwise, false.</returns>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
        public bool Contains(TValue item)
        {
            return _list.Contains(item);
        }

        /// <summary>Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1"></see> to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.</summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array">array</paramref> at which copying begins.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="array">array</paramref> is null.</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="arrayIndex">arrayIndex</paramref> is less than 0.</exception>
        /// <exception cref="T:System.ArgumentException"><paramref name="array">array</paramref> is multidimensional.-or-<paramref name="arrayIndex">arrayIndex</paramref> is equal to or greater than the length of <paramref name="array">array</paramref>.-or-The number of elements in the source <see cref="T:System.Collections.Generic.ICollection`1"></see> is greater than the available space from <paramref name="arrayIndex">arrayIndex</paramref> to the end of the destination <paramref name="array">array</paramref>.-or-Type <paramref name="T">T</paramref> cannot be cast automatically to the type of the destination <paramref name="array">array</paramref>.</exception>
        public void CopyTo(TValue[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</summary>
        /// <returns>true if <paramref name="item">item</paramref> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"></see>; otherwise, false. This method also returns false if <paramref name="item">item</paramref> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"></see>.</returns>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"></see>.</param>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1"></see> is read-only.</exception>
        public bool Remove(TValue item)
        {
            return _list.Remove(item);
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.</returns>
        public System.Collections.Generic.IEnumerator<TValue> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>Returns an enumerator that iterates through a collection.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_list).GetEnumerator();
        }
    }
}
