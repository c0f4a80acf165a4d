using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Comments on facts: the footnotes of an instance's footnote link, the locators of facts and
    /// the fact-footnote arcs between them.
    /// </summary>
    public static class FootnoteUtility
    {
        /// <summary>
        /// A new footnote with a unique label; it belongs to no instance until added to one.
        /// </summary>
        public static FootNote CreateFootNote(string text)
        {
            return new FootNote { Label = "fn_" + Guid.NewGuid().ToString("N"), Lang = "ru", Value = text };
        }

        /// <summary>
        /// Footnotes linked to the fact with the given id; none for a missing link or id.
        /// </summary>
        public static IEnumerable<FootNote> GetFootNotes(FootNoteLink link, string factId)
        {
            if (link == null || string.IsNullOrEmpty(factId))
            {
                return Enumerable.Empty<FootNote>();
            }
            var locLabels = link.Locators.Where(l => l.Id == factId).Select(l => l.Label).ToHashSet();
            var noteLabels = link.FootNoteArcs.Where(a => locLabels.Contains(a.FromLabel)).Select(a => a.ToLabel).ToHashSet();
            return link.FootNotes.Where(n => noteLabels.Contains(n.Label));
        }

        /// <summary>
        /// Links the fact to the footnote: the fact gets a locator (and an id, if it has none) and
        /// an arc from it to the footnote. With unlinkOthers the fact's other links go first.
        /// </summary>
        public static void LinkFootNote(Instance.Instance instance, Fact fact, string footNoteLabel, bool unlinkOthers)
        {
            if (unlinkOthers)
            {
                UnlinkAllFootNotes(instance, fact);
            }
            FootNoteLink link = instance.FootNoteLink;
            if (string.IsNullOrEmpty(fact.Id))
            {
                fact.Id = "f_" + Guid.NewGuid().ToString("N");
            }
            FootNoteFactLoc loc = link.Locators.FirstOrDefault(l => l.Id == fact.Id);
            if (loc == null)
            {
                loc = new FootNoteFactLoc { Id = fact.Id, Label = "loc_" + fact.Id };
                link.Locators.Add(loc);
            }
            fact.Locator = loc;
            if (!link.FootNoteArcs.Any(a => a.FromLabel == loc.Label && a.ToLabel == footNoteLabel))
            {
                link.FootNoteArcs.Add(new FootNoteArc { FromLabel = loc.Label, ToLabel = footNoteLabel });
            }
        }

        /// <summary>
        /// Removes the link between the fact and the footnote; a locator left without arcs goes too.
        /// </summary>
        public static void UnlinkFootNote(Instance.Instance instance, Fact fact, string footNoteLabel)
        {
            FootNoteLink link = instance.FootNoteLink;
            var locLabels = link.Locators.Where(l => l.Id == fact.Id).Select(l => l.Label).ToHashSet();
            link.FootNoteArcs.RemoveAll(a => locLabels.Contains(a.FromLabel) && a.ToLabel == footNoteLabel);
            RemoveUnusedLocators(instance);
        }

        /// <summary>
        /// Removes every link of the fact and its locator.
        /// </summary>
        public static void UnlinkAllFootNotes(Instance.Instance instance, Fact fact)
        {
            FootNoteLink link = instance.FootNoteLink;
            var locLabels = link.Locators.Where(l => l.Id == fact.Id).Select(l => l.Label).ToHashSet();
            link.FootNoteArcs.RemoveAll(a => locLabels.Contains(a.FromLabel));
            RemoveUnusedLocators(instance);
        }

        /// <summary>
        /// Removes the footnote and all its links to facts.
        /// </summary>
        public static void DeleteFootNote(Instance.Instance instance, string footNoteLabel)
        {
            FootNoteLink link = instance.FootNoteLink;
            link.FootNotes.RemoveAll(n => n.Label == footNoteLabel);
            link.FootNoteArcs.RemoveAll(a => a.ToLabel == footNoteLabel);
            RemoveUnusedLocators(instance);
        }

        private static void RemoveUnusedLocators(Instance.Instance instance)
        {
            FootNoteLink link = instance.FootNoteLink;
            var unused = link.Locators.Where(l => !link.FootNoteArcs.Any(a => a.FromLabel == l.Label)).ToList();
            foreach (FootNoteFactLoc loc in unused)
            {
                link.Locators.Remove(loc);
                foreach (Fact fact in instance.Facts.Where(f => f.Locator == loc))
                {
                    fact.Locator = null;
                }
            }
        }
    }
}
