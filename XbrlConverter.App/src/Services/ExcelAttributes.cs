using System;

namespace XbrlConverter.Services
{
    // ExcelTabAttribute and ExcelColumnAttribute are taken over from the older version's ExcelService.cs (XBRLConverter).

    /// <summary>
    /// Атрибут определяющий имя вкладки
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExcelTabAttribute : Attribute
    {
        private string _label;
        public string Label
        {
            get => _label;
            set => _label = value;
        }

        /// <summary>
        /// A null label makes the sheet name fall back to "Лист 1".
        /// </summary>
        public ExcelTabAttribute(string label = null)
        {
            _label = label;
        }
    }

    /// <summary>
    /// Атрибут определяющий изменяемое имя колонки
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelColumnAttribute : Attribute
    {
        private string _header;
        private int _width;

        public string Header
        {
            get => _header;
            set => _header = value;
        }

        public int Width
        {
            get => _width;
            set => _width = value;
        }

        /// <summary>
        /// Width is in pixels. A property without this attribute is not exported.
        /// </summary>
        public ExcelColumnAttribute(string header = null, int width = 50)
        {
            _header = header;
            _width = width;
        }
    }

    /// <summary>
    /// A list property exported as a sub-table beside its record, moved right by Shift columns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelNestedTabAttribute : Attribute
    {
        public int Shift { get; set; }

        public ExcelNestedTabAttribute(int shift = 0)
        {
            Shift = shift;
        }
    }
}
