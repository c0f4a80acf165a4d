/*
 * Describes a dimension in use: an id, a one-letter type code that sets the explicit and typed
 * flags, source and name strings, an axis name and a default member.
 */
using System.Xml;

namespace XbrlConverter.Assertion.Instance
{
    public class UsedDimension
    {
        public int id;

        private string _typeCode;
        public string typeCode
        {
            get { return _typeCode; }
            // Setting the code recomputes both flags, so they never disagree with it: "e" gives
            // explicit, "t" gives typed, and any other value, null included, clears both.
            set
            {
                _typeCode = value;
                IsExplicit = _typeCode == "e";
                IsTyped    = _typeCode == "t";
            }
        }
        /// <summary>
        /// These flags have private setters, so the typeCode setter is their only writer.
        /// </summary>
        public       bool                                     IsExplicit { get; private set; }
        public       bool                                     IsTyped    { get; private set; }
        public       string                                   source           { get; set; }
        public       string                                   originalName     { get; set; }
        public       XmlQualifiedName                         axis             { get; set; }
        public       FactItemDimension defaultValue;
    }
}
