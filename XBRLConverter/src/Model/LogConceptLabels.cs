/*
 * A list of concept labels that writes itself as a sequence of item elements, each wrapping one
 * LogConceptLabelInfo serialized by XmlSerializer, and reads the same shape back.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Подробное описание заданного тега.
    /// </summary>
    [XmlRoot("conceptLabels")]
    public class LogConceptLabels : List<LogConceptLabelInfo>, IXmlSerializable
    {

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(LogConceptLabelInfo));

			// The empty flag is read before Read moves past the start element. An empty element
			// leaves the list as it was and skips the closing ReadEndElement.
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();
			if (wasEmpty) return;

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				reader.ReadStartElement("item");
				LogConceptLabelInfo xItem = (LogConceptLabelInfo)xs.Deserialize(reader);
				this.Add(xItem);
				reader.ReadEndElement();
				// Skips whitespace so the loop test sees either the next item or the closing
				// element.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes only the item elements; the enclosing root element is written by the serializer.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(LogConceptLabelInfo));

			foreach (var item in this)
			{
				writer.WriteStartElement("item");
				xs.Serialize(writer, item);
				writer.WriteEndElement();
			}
		}		

		#endregion
	}


}
