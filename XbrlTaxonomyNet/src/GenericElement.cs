/*
 * Wraps objects deserialized from taxonomy XML into a tree of IParentChild nodes and chooses the
 * node class for each object. CreateTaxonomyElement tests the object's runtime type in a fixed
 * order, builds the matching subclass or a plain GenericElement, and attaches it to the given
 * parent. CreateTaxonomyElementFile does the same for TaxonomyFile nodes. AddChild keeps the
 * Parent link and the Children list in step, and GetParentOfType walks those Parent links upward,
 * which is how Locator, Resource and Parameter find the file they belong to.
 */
using System;
using System.Collections.Generic;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet
{
    public class GenericElement : IElement
    {
        List<IParentChild> _children;
        TaxonomyXBRL _taxonomyXBRL;

        public IParentChild Parent { get; set; }

        public List<IParentChild> Children
        {
            get 
            {
                // The list is created on first read, so Children is never null, even for a node
                // that never had a child.
                if (_children == null)
                {
                    _children = new List<IParentChild>();
                }
                return _children; 
            }
        }

        public void AddChild(IParentChild newChild)
        {
            // Parent is set before the add so both directions of the link agree; a child already
            // under another parent is not removed from that parent's list.
            newChild.Parent = this;
            Children.Add(newChild);
        }

        public void RemoveChild(IParentChild newChild)
        {
            // Parent is cleared whether or not the child is in the list, and List.Remove drops
            // only the first matching entry.
            newChild.Parent = null;
            Children.Remove(newChild);
        }

        public TaxonomyXBRL Taxonomy
        {
            get { return _taxonomyXBRL; }
        }

        protected GenericElement(TaxonomyXBRL taxonomy, object element)
        {
            _taxonomyXBRL = taxonomy;
            ElementObject = element;
        }

        public static IElement CreateTaxonomyElementFile(TaxonomyXBRL taxonomy, string fileName, string directortName, IParentChild parent = null)
        {
            var newElement = new TaxonomyFile(taxonomy, fileName, directortName);

            // The file node is attached only when a parent is given; otherwise it stays a root.
            if (parent != null)
            {
                parent.AddChild(newElement);
            }

            return newElement;
        }

        public static IElement CreateTaxonomyElement(TaxonomyXBRL taxonomy, object element, IParentChild parent = null)
        {
            IElement     newElement    = null;

            #region Элементы из Linkbase

            // Branches are tested top to bottom and the first match wins, so dimension filters,
            // labels and presentation and definition arcs are checked before the broader
            // resourceType, arcType and extendedType tests, which could otherwise claim them.
            if (element is locatorType)
            {
                newElement = Locator.CreateTaxonomyElement(taxonomy, (locatorType)element);
            }
            else if (element is XML.www_xbrl_org_2003_linkbase.label)
            {
                newElement = new Label(taxonomy, (XML.www_xbrl_org_2003_linkbase.label)element);
            }
            else if (element is XML.xbrl_org_2008_label.label)
            {
                newElement = new Label(taxonomy, (XML.xbrl_org_2008_label.label)element);
            }
            else if (element is extendedParameter)
            {
                newElement = new Parameter(taxonomy, (extendedParameter)element);
            }
            else if (element is XML.xbrl_org_2008_variable.resourcetype &&
                    (element is XML.xbrl_org_2008_filter_dimension.explicitDimension ||
                     element is XML.xbrl_org_2008_filter_dimension.typedDimension))
            {
                newElement = Filters.Filter.CreateFilter(taxonomy, (XML.xbrl_org_2008_variable.resourcetype)element);
            }
            else if (element is resourceType)
            {
                newElement = new Resource(taxonomy, (resourceType)element);
            }
            else if (element is presentationArc)
            {
                newElement = new PresentationArc(taxonomy, (presentationArc)element);
            }
            else if (element is definitionArc)
            {
                newElement = new DefinitionArc(taxonomy, (definitionArc)element);
            }
            else if (element is arcType)
            {
                newElement = new Arc(taxonomy, (arcType)element);
            }
            else if (element is XML.www_xbrl_org_2003_XLink.extendedType)
            {
                newElement = new Link(taxonomy, (XML.www_xbrl_org_2003_XLink.extendedType)element);
            }
            else
            {
                // Any object that no branch recognizes, including null, is kept as a plain
                // GenericElement wrapping it.
                newElement = new GenericElement(taxonomy, element);
            }

            #endregion

            if (parent != null)
            {
                parent.AddChild(newElement);
            }

            return newElement;
        }

        /// <summary>
        /// Получить родителя указанного типа
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetParentOfType<T>()
        {
            // Начальное значение
            T retVal = default(T);

            // The search starts at the parent, not at this node, so a node never returns itself;
            // with no ancestor of type T the result is default(T), which is null for reference
            // types.
            var curRoot = Parent;
            bool isSucceed = false;

            // Найти родителя указанного типа среди корневых родителей
            while (curRoot != null && !isSucceed)
            {
                // The loop ends at the first match, so the nearest matching ancestor is returned:
                // for a Locator under a Link under a TaxonomyFile, GetParentOfType<TaxonomyFile>()
                // skips the Link and returns the file.
                if (curRoot is T)
                {
                    // Родитель найден - выйти из цикла
                    isSucceed = true;

                    // Возвращаемое значение
                    retVal = (T)curRoot;
                }

                // Перейти на более старшего родителя
                curRoot = curRoot.Parent;
            }

            return retVal;
        }

        public Type ElementType
        {
            get
            {
                // Reports the runtime type of the wrapped object; a node built with a null
                // element, such as a TaxonomyFile, throws NullReferenceException here.
                return ElementObject.GetType();
            }
        }

        /// <summary>
        /// Объект, который расширяется
        /// </summary>
        public object ElementObject { get; private set; }
    }
}
