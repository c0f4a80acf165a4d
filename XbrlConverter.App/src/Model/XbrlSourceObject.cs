/*
 * Eight small wrappers implement IXbrlSourceObject, each holding one item of an instance document:
 * an element string, a context, a unit, a fact, a footnote, a footnote locator, a footnote arc or
 * a footnote link. Each wrapper is equal to another only when both are the same wrapper class and
 * their wrapped items are equal under that item's default equality. Each hashes its single item
 * with HashCode.Combine, which keeps the hash consistent with Equals. Two wrappers around the same
 * item therefore act as one key in a set or dictionary. Every wrapped item is assigned only in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using XbrlConverter.Model.Load;
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス
    /// </summary>
    public class XbrlSourceObjectInstance : IXbrlSourceObject
    {
        public XbrlSourceObjectInstance(string instanceElement)
        {
            this.InstanceElement = instanceElement;
        }

        /// <summary>
        /// The private setter is only used by the constructor, so the wrapped string never changes
        /// after creation.
        /// </summary>
        public string InstanceElement { get; private set; }
        public override bool Equals(object obj)
        {
            // String == is ordinal and case-sensitive; two wrappers holding null are equal.
            return obj is XbrlSourceObjectInstance instance &&
                   InstanceElement == instance.InstanceElement;
        }
        public override int GetHashCode()
        {
            // HashCode seeds its results randomly per process, so these hashes must not be stored
            // or compared across runs.
            return HashCode.Combine(InstanceElement);
        }

    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Context）
    /// </summary>
    public class XbrlSourceObjectContext : IXbrlSourceObject
    {
        public XbrlSourceObjectContext(Context context)
        {
            this.Context = context;
        }
        public Context Context { get; private set; }
        public override bool Equals(object obj)
        {
            return obj is XbrlSourceObjectContext context &&
                   EqualityComparer<Context>.Default.Equals(Context, context.Context);
        }
        public override int GetHashCode()
        {
            // Hashes the Context through its own GetHashCode, matching the comparer used in
            // Equals; null is accepted.
            return HashCode.Combine(Context);
        }
    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Unit）
    /// </summary>
    public class XbrlSourceObjectUnit : IXbrlSourceObject
    {
        public XbrlSourceObjectUnit(Unit unit)
        {
            this.Unit = unit;
        }

        public Unit Unit { get; private set; }

        public override bool Equals(object obj)
        {
            // The type test rejects every other wrapper class, so a unit wrapper never equals a
            // context wrapper, even when both wrap null.
            return obj is XbrlSourceObjectUnit unit &&
                   EqualityComparer<Unit>.Default.Equals(Unit, unit.Unit);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Unit);
        }
    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Fact）
    /// </summary>
    public class XbrlSourceObjectFact : IXbrlSourceObject
    {
        public XbrlSourceObjectFact(Fact fact)
        {
            this.Fact = fact;
        }

        public Fact Fact { get; private set; }

        public override bool Equals(object obj)
        {
            // Fact equality comes from the Fact type itself, so two distinct Fact objects match
            // here only if Fact defines value equality.
            return obj is XbrlSourceObjectFact fact &&
                   EqualityComparer<Fact>.Default.Equals(Fact, fact.Fact);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Fact);
        }
    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Footnote）
    /// </summary>
    public class XbrlSourceObjectFootnote : IXbrlSourceObject
    {
        /// <summary>
        /// Wraps a FootnoteType; equality and hashing follow the same single-item pattern as the
        /// other wrappers.
        /// </summary>
        public XbrlSourceObjectFootnote(FootnoteType footnote)
        {
            this.Footnote = footnote;
        }

        public FootnoteType Footnote { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is XbrlSourceObjectFootnote footnote &&
                   EqualityComparer<FootnoteType>.Default.Equals(Footnote, footnote.Footnote);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Footnote);
        }
    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Footnote）
    /// </summary>
    public class XbrlSourceObjectFootnoteLocator : IXbrlSourceObject
    {
        public XbrlSourceObjectFootnoteLocator(FootnoteLocatorType footnoteLocator)
        {
            this.FootnoteLocator = footnoteLocator;
        }

        public FootnoteLocatorType FootnoteLocator { get; private set; }

        public override bool Equals(object obj)
        {
            // A locator wrapper matches only another locator wrapper whose locator is equal by the
            // locator type's default comparer.
            return obj is XbrlSourceObjectFootnoteLocator locator &&
                   EqualityComparer<FootnoteLocatorType>.Default.Equals(FootnoteLocator, locator.FootnoteLocator);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FootnoteLocator);
        }
    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Footnote）
    /// </summary>
    public class XbrlSourceObjectFootnoteArc : IXbrlSourceObject
    {
        public XbrlSourceObjectFootnoteArc(FootnoteArcType footnoteArc)
        {
            this.FootnoteArc = footnoteArc;
        }

        public FootnoteArcType FootnoteArc { get; private set; }

        public override bool Equals(object obj)
        {
            // An arc wrapper matches only another arc wrapper, compared through the arc type's
            // default comparer.
            return obj is XbrlSourceObjectFootnoteArc arc &&
                   EqualityComparer<FootnoteArcType>.Default.Equals(FootnoteArc, arc.FootnoteArc);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FootnoteArc);
        }
    }

    /// <summary>
    /// インスタンスドキュメントの該当箇所へ移動する情報を保持するクラス（Footnote）
    /// </summary>
    public class XbrlSourceObjectFootnoteLink : IXbrlSourceObject
    {
        public XbrlSourceObjectFootnoteLink(FootnoteLinkType footnoteLink)
        {
            this.FootnoteLink = footnoteLink;
        }

        public FootnoteLinkType FootnoteLink { get; private set; }

        public override bool Equals(object obj)
        {
            // A link wrapper matches only another link wrapper, compared through the link type's
            // default comparer.
            return obj is XbrlSourceObjectFootnoteLink link &&
                   EqualityComparer<FootnoteLinkType>.Default.Equals(FootnoteLink, link.FootnoteLink);
        }

        public override int GetHashCode()
        {
            // Like every wrapper here, it hashes only the wrapped item, so equal links give equal
            // hashes.
            return HashCode.Combine(FootnoteLink);
        }
    }
}
