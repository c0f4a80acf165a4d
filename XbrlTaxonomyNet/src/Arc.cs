using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Положение об организации связей в стандартных расширенных ссылках
    /// http://www.cbr.ru/Content/Document/File/130180/XBRL_taxonomy_rules_roleRef_2013-12-18_2014-09-01.zip/resources/standard-arcs.html
    /// </summary>
    public class Arc : GenericElement
    {
        /// <summary>
        /// Ссылка XLink
        /// </summary>
        public typeType type { get; private set; }

        /// <summary>
        /// Тип связи
        /// </summary>
        public string arcrole { get; private set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string title { get; private set; }

        /// <summary>
        ///Способ представления ресурса 
        ///показывает как открывать целевой ресурс для связи
        ///типичные значения: new (новое браузерное окно), replace (текущее окно), embed (встроенный), other, none.
        /// </summary>
        public showType show { get; private set; }
        /// <summary>
        /// Set only when the show attribute was present in the arc; when false, the value of show
        /// carries no meaning from the source.
        /// </summary>
        public bool showSpecified { get; private set; }

        public actuateType actuate { get; private set; }
        /// <summary>
        /// Set only when the actuate attribute was present in the arc; when false, actuate holds a
        /// default rather than a read value.
        /// </summary>
        public bool actuateSpecified { get; private set; }

        /// <summary>
        /// Исходный конец связи
        /// </summary>
        public string from { get; private set; }

        /// <summary>
        /// Целевой конец связи
        /// </summary>
        public string to { get; private set; }

        /// <summary>
        /// Будет ли соединение обязательным
        /// </summary>
        public useEnum use { get; private set; }

        /// <summary>
        /// Последовательность оборота
        /// </summary>
        public decimal order { get; private set; }

        /// <summary>
        /// Приоритет отображения
        /// </summary>
        public int priority { get; private set; }

        /// <summary>
        /// Ссылка на элемент XSD
        /// </summary>
        public arcType arc { get; private set; }

        /// <summary>
        /// Copies every attribute once at construction, so later changes to the arc object are not
        /// reflected here except through the kept arc reference.
        /// </summary>
        public Arc(TaxonomyXBRL taxonomy, arcType arc) : base(taxonomy, arc)
        {
            type = arc.type;
            arcrole = arc.arcrole;
            title = arc.title;
            show = arc.show;
            showSpecified = arc.showSpecified;
            actuate = arc.actuate;
            actuateSpecified = arc.actuateSpecified;
            from = arc.from;
            to = arc.to;
            use = arc.use;
            order = arc.order;
            priority = arc.priority;
            this.arc = arc;
        }

    }
}
