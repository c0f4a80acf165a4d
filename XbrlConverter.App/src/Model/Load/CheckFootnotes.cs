/*
 * Validates the footnote links of a loaded XBRL report and registers an error for each problem it
 * finds. It first gathers the ids of every fact from the source. Then, for each non-null link, it
 * checks footnotes, then locators, then arcs. Footnote and locator labels are collected per link,
 * so an arc can resolve only labels defined in its own link. Each faulty element is marked
 * Invalid, and its error is tied to the element's place in the source file. The method returns
 * true whatever it finds, so callers see the outcome only through the registered errors and the
 * Invalid flags.
 */
using System.Collections.Generic;
using System.IO;

using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model.Load
{
    [CheckInstanceStrategy]
    public class CheckFootnotes : ICheckFootnotes
    {
        public bool Check(IList<FootnoteLinkType> footnoteLink, IXbrlDataLoaderSource source, IXbrlDataLoaderInformationProvider informationProvider)
        {
            // проверка 12.54.XX
            IList<Fact> facts = source.GetFacts();
            // Fact ids that locator hrefs must resolve to; facts with an empty id are not added,
            // so they can't be referenced.
            HashSet<string> factIds = new HashSet<string>();
            // Labels of the footnotes in the current link, which are the allowed targets of an
            // arc's "to".
            HashSet<string> footnoteLabels = new HashSet<string>();
            // Labels of the locators in the current link, which are the allowed sources of an
            // arc's "from"; a locator's label is added even when its href turns out to be invalid.
            HashSet<string> factLabels = new HashSet<string>();
            foreach (Fact f in facts)
            {
                if (!string.IsNullOrEmpty(f.Id))
                {
                    if (!factIds.Contains(f.Id))
                    {
                        factIds.Add(f.Id);
                    }
                }
            }
            foreach (FootnoteLinkType link in footnoteLink)
            {
                if (link != null)
                {
                    // Both label sets are reset for each link, so a label from an earlier link
                    // never satisfies an arc in this one.
                    footnoteLabels.Clear();
                    factLabels.Clear();
                    foreach (FootnoteType f in link.Footnotes)
                    {
                        // Source location used to attach each error raised for this footnote.
                        IXbrlDataLoaderSourceFileRelation fileRelation = source.GetSourceFileRelation(new XbrlSourceObjectFootnote(f));
                        if (!string.IsNullOrEmpty(f.Label))
                        {
                            if (!footnoteLabels.Contains(f.Label))
                            {
                                footnoteLabels.Add(f.Label);
                            }
                        }
                        // 12.23.05
                        if (string.IsNullOrEmpty(f.Lang))
                        {
                            informationProvider.RegisterError($"Ресурс примечания должен иметь атрибут xml:lang, идентифицирующий язык, используемый в содержимом примечания", fileRelation);
                            f.Invalid = true;
                        }
                        // 12.23.06
                        if (string.IsNullOrEmpty(f.Role))
                        {
                            informationProvider.RegisterError($"Ресурс примечания должен иметь атрибут xlink:role со значением http://www.xbrl.org/2003/role/footnote", fileRelation);
                            f.Invalid = true;
                        }
                    }

                    foreach (FootnoteLocatorType f in link.FootnoteLocators)
                    {
                        if (!string.IsNullOrEmpty(f.Label))
                        {
                            if (!factLabels.Contains(f.Label))
                            {
                                factLabels.Add(f.Label);
                            }
                        }
                        IXbrlDataLoaderSourceFileRelation fileRelation = source.GetSourceFileRelation(new XbrlSourceObjectFootnoteLocator(f));
                        // проверка 12.23.01
                        if (string.IsNullOrEmpty(f.Href))
                        {
                            informationProvider.RegisterError($"Элемент <loc> при использовании в <footnoteLink> должен только ссылаться на элементы (items) того же самого отчета XBRL, который содержит элемент <loc>; Для элемента <loc> отсутствует значение \"href\"", fileRelation);
                            f.Invalid = true;
                        }
                        else
                        {
                            // The default id covers an href with no '#', such as "f-001", which
                            // stays as is.
                            string factId = f.Href.TrimStart('#');
                            // report\#f-001
                            string[] loc = f.Href.Split('#');
                            if (loc.Length > 1)
                            {
                                string fileNameSource = Path.GetFileName(loc[0]);
                                if (!string.IsNullOrEmpty(source.SourceXbrlFileName))
                                {
                                    string sourceFileName = Path.GetFileName(source.SourceXbrlFileName);
                                    if (!string.IsNullOrEmpty(fileNameSource))
                                    {
                                        // Only bare file names are compared, so directory parts of
                                        // either path don't matter; the comparison is exact and
                                        // case-sensitive.
                                        if (!fileNameSource.Equals(sourceFileName))
                                        {
                                            // проверка 12.23.03
                                            informationProvider.RegisterError($"Элемент <loc> при использовании в <footnoteLink> должен только ссылаться на элементы (items) того же самого отчета XBRL, который содержит элемент <loc>; Некорректное значение href={f.Href} элемента <loc> ссылка на факт из другого отчета", fileRelation);
                                            f.Invalid = true;
                                        }
                                    }
                                }
                                // The fact id is taken from the text after the first '#'.
                                factId = loc[1];
                            }
                            // A locator already marked invalid, for example by the file-name check
                            // above, skips the lookup, so a reference to another report gets one
                            // error and not two.
                            if (!f.Invalid && !factIds.Contains(factId))
                            {
                                // проверка 12.23.02
                                informationProvider.RegisterError($"Элемент <loc> при использовании в <footnoteLink> должен только ссылаться на элементы (items) того же самого отчета XBRL, который содержит элемент <loc>; Некорректное значение href={f.Href} элемента <loc> факт не найден в отчете", fileRelation);
                                f.Invalid = true;
                            }
                        }
                    }
                    foreach (FootnoteArcType f in link.FootnoteArcs)
                    {
                        IXbrlDataLoaderSourceFileRelation fileRelation = source.GetSourceFileRelation(new XbrlSourceObjectFootnoteArc(f));
                        if (string.IsNullOrEmpty(f.From))
                        {
                            informationProvider.RegisterError($"Для элемента дуга <arc> отсутствует значение \"from\"", fileRelation);
                            f.Invalid = true;
                        }
                        if (string.IsNullOrEmpty(f.To))
                        {
                            informationProvider.RegisterError($"Для элемента дуга <arc> отсутствует значение \"to\"", fileRelation);
                            f.Invalid = true;
                        }
                        // An arc missing "from" or "to" skips the label and arcrole checks below.
                        if (!f.Invalid)
                        {
                            // 12.23.07
                            if (!factLabels.Contains(f.From))
                            {
                                informationProvider.RegisterError($"Для элемента дуга <arc> значение \"from\" не указывает на локатор факта <loc> в том же линке <footnoteLink>. Элемент <loc> при использовании в <footnoteLink> должен только ссылаться на элементы (items) того же самого отчета XBRL, который содержит элемент <loc>", fileRelation);
                                f.Invalid = true;
                            }
                            // 12.23.08
                            if (!footnoteLabels.Contains(f.To))
                            {
                                informationProvider.RegisterError($"Для элемента дуга <arc> значение \"to\" не указывает на элемент примечание <footnote> в том же линке <footnoteLink>. Элемент <loc> при использовании в <footnoteLink> должен только ссылаться на элементы (items) того же самого отчета XBRL, который содержит элемент <loc>", fileRelation);
                                f.Invalid = true;
                            }
                            // 12.23.09
                            if (string.IsNullOrEmpty(f.Arcrole))
                            {
                                informationProvider.RegisterError($"Значение атрибута xlink:arcrole должно быть URI, который показывает значение дуги со значением http://www.xbrl.org/2003/arcrole/fact-footnote", fileRelation);
                                f.Invalid = true;
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
