/*
 * Base node of the dimension-member tree. It carries the dimension qname, a generic
 * parent/children link used by the IParentChild hierarchy, and a separate Members list of child
 * dimension members. Both lists are created lazily on first access.
 */
using System.Collections.Generic;
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlTaxonomyNet.Dimension;

public class DimensionMember : IParentChild
    {
        private IParentChild _parentNode = null;

        private List<IParentChild> _children = null;

        public IParentChild Parent
        {
            get
            {
                return _parentNode;
            }
            set
            {
                _parentNode = value;
            }
        }
        public List<IParentChild> Children
        {
            get
            {
                if (_children == null) _children = new List<IParentChild>();
                return _children;
            }
        }
        /// <summary>
        /// Sets the child's Parent to this node; the child is not detached from any earlier
        /// parent's list.
        /// </summary>
        public void AddChild(IParentChild newChild)
        {
            Children.Add(newChild);
            newChild.Parent = this;
        }

        public void RemoveChild(IParentChild newChild)
        {
            Children.Remove(newChild);
            newChild.Parent = null;
        }

        /// <summary>
        /// Protected, so instances come only from subclasses such as the explicit and typed
        /// members.
        /// </summary>
        protected DimensionMember(XmlQualifiedName dimensionQname)
        {
            this.DimensionQname = dimensionQname;
        }

        /// <summary>
        /// Код дименшена
        /// </summary>
        public XmlQualifiedName DimensionQname
        {
            get; private set;
        }

        private List<DimensionMember> _members = null;

        public List<DimensionMember> Members
        {
            get
            {
                return _members ?? (_members = new List<DimensionMember>());
            }
        }

        /// <summary>
        /// Fills only Members and does not touch Children or Parent, so the two hierarchies are
        /// kept independently.
        /// </summary>
        public virtual void AddMember(DimensionMember member)
        {
            Members.Add(member);
        }
    }
