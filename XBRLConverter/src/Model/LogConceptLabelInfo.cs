/*
 * Holds one label of a concept, with its role, language code and text; the parameterless
 * constructor lets XmlSerializer create it and set the properties.
 */
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Метка заданного тега.
    /// </summary>
    public class LogConceptLabelInfo
    {
        public string RoleName { get; set; }
        public string LangCode { get; set; }
        public string Text { get; set; }

        public LogConceptLabelInfo() { }
        public LogConceptLabelInfo(string roleName, string langCode, string text)
        {
            RoleName = roleName;
            LangCode = langCode;
            Text = text;
        }


    }

}
