/*
 * Cleans an XBRL instance held by a package, writes it to a file, and provides static helpers that
 * build the instance's pieces. SaveInstance drops facts with empty values, then contexts, units
 * and footnote locators that no fact references. It adds units that facts use but the instance
 * lacks and copies the entity identifier into every context. After writing the file it detaches
 * the removed facts and their contexts from the cell-value cache in FactsValuesObjects. The other
 * helpers create an empty instance, entities, facts with their namespaces and per-cell contexts,
 * and select and delete facts whose contexts touch a period's boundaries.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using TaxonomyReader;
using XBRLConverter.Infrastructure;
using System.Linq.Expressions;
using XBRLConverter.Model;
using GalaSoft.MvvmLight;
using System.Windows.Interop;
using Microsoft.Practices.ServiceLocation;

namespace XBRLConverter.Xbrl_Handle
{
    // Класс создает объект XBRL типа "XBRLInstance" и заполняет его по примеру XBRLTrial
    public class InstanceCreator : ViewModelBase
    {
        /// <summary>
        /// Объекты значений ячеек с данными
        /// key - код ячейки (full key в контейнере), к примеру "e.2_.0"
        /// value - объект значения ячейки
        /// </summary>
        private Dictionary<string, ValueClass> FactsValuesObjects { get; set; }
        
        /// <summary>
        /// Resolved from the service locator when the object is constructed, so the locator must be
        /// configured before any InstanceCreator is created; SaveInstance uses it to add units
        /// through Invoke.
        /// </summary>
        private IDispatcherService _dispatcher = ServiceLocator.Current.GetInstance<IDispatcherService>();

        /// <summary>
        /// The dictionary is stored as passed, not copied, so the Context and FactFromInstance
        /// changes SaveInstance makes to its values are visible to the caller.
        /// </summary>
        public InstanceCreator(Dictionary<string, ValueClass> factValueItems)
        {
            this.FactsValuesObjects = factValueItems;
        }

        /// <summary>
        /// Сохранить отчет в инстанс
        /// </summary>
        public string SaveInstance(PackageModel package, bool saveInTemp)
        {
            // saveInTemp chooses the path and also decides below whether unused units are pruned;
            // temporary saves keep them.
            string path = package.GetFilePath(saveInTemp);

            //инстанс после кеширования фактов, может содержать лишние
            //удаляем их для того чтобы выявить лишние контексты
            var factsToRemove = package.XBRLInstance.Facts.Where(f => String.IsNullOrEmpty(f.Value)).ToList();
            //Эта проверка только на перестраховку
            if (package.XBRLInstance.Entity == null || !package.XBRLInstance.Entity.Identifier.Value.Equals(package.OgrnValue))
                package.XBRLInstance.Entity = GetNewEntity(package.OgrnValue);
            // factsToRemove was materialised with ToList, so removing from Facts here does not
            // disturb the loop. Each empty fact is removed, and its context goes too as soon as no
            // remaining fact refers to it.
            foreach (var fact in factsToRemove)
            {
                int index = package.XBRLInstance.Facts.IndexOf(fact);
                package.XBRLInstance.Facts.RemoveAt(index);
                //фильтруем по найденному контексту
                var cont = fact.Context;
                // Contexts are matched with ==, so a context counts as used only when a remaining
                // fact holds that same context value.
                var factsWithCont = package.XBRLInstance.Facts.Where(f => f.Context == cont).ToList();
                //если факты с найденным контекстом отсутствуют, то удаляем такой контекст в инстансе
                if (factsWithCont.Count() == 0)
                {
                    package.XBRLInstance.Contexts.Remove(cont);
                }
            }
            //Выбираем лишние контексты
            var contextsToRemove = package.XBRLInstance.Contexts.Except(package.XBRLInstance.Facts.Select(f => f.Context).Distinct()).ToList();
            //Выбираем используемые контексты
            var usedContexts = package.XBRLInstance.Facts.Select(f => f.Context).Distinct();
            //Выбираем неиспользуемые контексты
            var unusedContexts = contextsToRemove.Except(usedContexts);

            //Удаляем контексты из значений, ссылающихся на лишние контексты
            Dictionary<string, bool> contextsToRemoveWithId = new Dictionary<string, bool>();
            // The dictionary maps each Id of an unreferenced context to true only when no used
            // context has the same Id. For example, if two contexts share Id c1 and only one is
            // used, c1 maps to false, and cache values with context c1 keep it.
            foreach (var cont in contextsToRemove)
            {
                if (!contextsToRemoveWithId.TryGetValue(cont.Id, out bool val))
                {
                    contextsToRemoveWithId.Add(cont.Id, !usedContexts.Any(u => u.Id == cont.Id));
                }
            }

            List<ValueClass> valuesWithContext = new List<ValueClass>();
            // Collects cache values whose context Id is flagged true; values with a null context
            // or an empty Id are skipped.
            foreach (string key in FactsValuesObjects.Keys)
            {
                ValueClass vc = FactsValuesObjects[key];
                if (vc.Context != null && !String.IsNullOrEmpty(vc.Context.Id))
                    if (contextsToRemoveWithId.TryGetValue(vc.Context.Id, out bool val) && val)
                        valuesWithContext.Add(vc);
            }
            // Their context is cleared so the cache no longer points at contexts that are about to
            // leave the instance.
            foreach (var vc in valuesWithContext.ToList())
                vc.Context = null;

            if (contextsToRemoveWithId.Any())
            {
                // Walks backwards so that RemoveAt does not shift the indices still to be visited.
                // Only the contexts selected for removal are removed, even if another context shares their Id.
                for (int i = package.XBRLInstance.Contexts.Count() - 1; i >= 0; i--)
                {
                    var ourCont = package.XBRLInstance.Contexts.ElementAt(i);
                    if (contextsToRemoveWithId.TryGetValue(ourCont.Id, out bool val) && contextsToRemove.Contains(ourCont))
                        package.XBRLInstance.Contexts.RemoveAt(i);
                }
            }
            //Выбираем юниты фактов, отсутствующие в инстансе
            var missingUnits = package.XBRLInstance.Facts.Where(p => p.Unit != null).Select(f => f.Unit).Distinct().Except(package.XBRLInstance.Units).ToList();
            //Добавляем недостающие Юниты в инстанс
            foreach (var unit in missingUnits)
            {
                // Each missing unit is added to both the instance and the package's own unit list
                // inside the dispatcher's Invoke, keeping the two lists in step.
                _dispatcher.Invoke(() =>
                {
                    package.XBRLInstance.Units.Add(unit);
                    package.AddUnit(unit);
                });
            }

            //Остануться только используемые
            if (saveInTemp == false)
            {
                // Only for a final save: units that no fact references are removed from the
                // instance and from the package list.
                var unitsToRemove = package.XBRLInstance.Units.Except(package.XBRLInstance.Facts.Select(f => f.Unit)).Distinct().ToList();
                foreach (var unitToRemove in unitsToRemove.ToList())
                {
                    package.XBRLInstance.Units.Remove(unitToRemove);
                    package.Units.Remove(unitToRemove);
                }
            }
            // Every context takes the identifier value of the instance entity, which was replaced
            // earlier if it did not match OgrnValue. Contexts built with another identifier
            // therefore match the entity in the written file.
            for (int i = 0; i < package.XBRLInstance.Contexts.Count; i++)
            {
                var cont = package.XBRLInstance.Contexts[i];
                cont.Entity.Identifier.Value = package.XBRLInstance.Entity.Identifier.Value;
            }
            // СОХРАНЕНИЕ XML
            if (package.XBRLInstance.FootNoteLinkObj != null)
            {
                // usedLocs holds the Ids of locators that match no fact Id. Those locators are
                // removed, along with every arc whose Loc_label equals one of their labels.
                var usedLocs = package.XBRLInstance.FootNoteLinkObj.Locators.Select(f => f?.Id).Except(package.XBRLInstance.Facts.Select(f1 => f1.Id)).ToList();
                var locs = package.XBRLInstance.FootNoteLinkObj.Locators.Where(f => usedLocs.Contains(f?.Id)).ToList();
                var arcs = package.XBRLInstance.FootNoteLinkObj.FootNoteArcs.Where(f => locs.Select(f1 => f1?.Label).Contains(f.Loc_label)).ToList();
                foreach (var loc in locs)
                    package.XBRLInstance.FootNoteLinkObj.Locators.Remove(loc);
                foreach (var arc in arcs)
                    package.XBRLInstance.FootNoteLinkObj.FootNoteArcs.Remove(arc);
                // If FootNotes is null, the comparison is false and the footnote link is kept;
                // only an empty, non-null list drops it.
                if (package.XBRLInstance.FootNoteLinkObj.FootNotes?.Count == 0)
                {
                    package.XBRLInstance.FootNoteLinkObj = null;
                }
            }
            package.XBRLInstance.ToFile(path);

            //Удаляем из кеша факты, лишние в инстансе
            foreach (var factToRemove in factsToRemove)
            {
                // Runs after the file is written. Each cache entry bound to a removed fact loses
                // that fact and its context, and every other cache entry sharing that same context
                // loses it as well.
                List<KeyValuePair<string, ValueClass>> pairToRemove = FactsValuesObjects.Where(vc => vc.Value.FactFromInstance == factToRemove).ToList();
                foreach (var ourFact in pairToRemove)
                {
                    List<KeyValuePair<string, ValueClass>> vcToRemove = FactsValuesObjects.Where(vc => vc.Value.Context == ourFact.Value.Context).ToList();
                    foreach (var vc in vcToRemove)
                        vc.Value.Context = null;
                    ourFact.Value.FactFromInstance = null;
                    ourFact.Value.Context = null;
                }
            }

            // Only the file name is returned, without its directory.
            FileInfo instanceFileInfo = new FileInfo(path);
            string name = instanceFileInfo.Name;
            return name;
        }

        /// <summary>
        /// Builds an instance with no facts or contexts. The schema href is a fixed prefix followed
        /// by the entry point's xsd path with backslashes turned into slashes; if EntryPoint is
        /// null, the href is just the prefix. Package units are copied, and a unit already
        /// contained is not added twice.
        /// </summary>
        public static Instance.Instance CreateEmptyInstance(PackageModel pack)
        {
            Instance.Instance inst = new Instance.Instance();
            inst.CheckExplicitMemberDomainExists = true;
            string hrefEnding = "http:/" + pack.EntryPoint?.PathToXsd.Replace(@"\", "/");
            inst.SchemaReference = new SchemaReference("simple", hrefEnding);
            inst.Entity = GetNewEntity(pack.OgrnValue);
            foreach (Instance.Unit u in pack.Units)
                if (!inst.Units.Contains(u))
                    inst.Units.Add(u);
            return inst;
        }

        /// <summary>
        /// Creates an entity with a fixed identifier scheme and the given value. SaveInstance and
        /// GetContext pass OgrnValue here.
        /// </summary>
        public static Entity GetNewEntity(string identifierValue)
        {
            return new Entity("http://www.cbr.ru", identifierValue);
        }

        public static Instance.Fact AddFact(Instance.Instance instance, FactValue item,
            bool isAdditional, string value, Context itemContext,
            string decimalVal, string precisionVal, IGetFullNmspByPrefix builder, string unitRef)
        {
            // exists is true when the prefix is not yet registered. The full namespace is then
            // fetched from builder, so the fact's qualified name always resolves.
            bool exists = !instance.Namespaces.HasNamespace(item.NamespacePrefix);
            if (exists)
            {
                var fullNmsp = builder.GetFullNmspByPrefix(item.NamespacePrefix);
                instance.Namespaces.AddNamespace(item.NamespacePrefix, fullNmsp);
            }

            // The concept name is the prefix, a colon and NameForInstance. The locator Id comes
            // from AdditionalValue when isAdditional is set, otherwise from Value.
            Instance.Fact f = instance.AddFact(itemContext,
                item.NamespacePrefix + ":" + item.NameForInstance, unitRef, decimalVal, precisionVal, value, isAdditional ? item.AdditionalValue.LocatorId : item.Value.LocatorId);
            return f;
        }

        /// <summary>
        /// Same registration step as in AddFact, for a prefix that does not belong to a fact, such
        /// as an axis or member.
        /// </summary>
        public static void CheckIfNecessaryAddNamespace(Instance.Instance instance, string prefix, IGetFullNmspByPrefix builder)
        {
            if (!instance.Namespaces.HasNamespace(prefix))
                instance.Namespaces.AddNamespace(prefix, builder.GetFullNmspByPrefix(prefix));
        }

        /// <summary>
        /// Определяет контекст для значения ячейки
        /// </summary>
        public static Context GetContext(ValueClass item, IMainViewModel parentModel)
        {
            // Returns null without a parent model, package or parent fact, when GetPeriod gives
            // null, or when it gives anything but one or two values. One value builds Period from
            // it, and two build it from both in order.
            if (!(parentModel != null && parentModel.Package != null) || item.FirstParentFact == null)
                return null;
            FactValue firstParentFact = item.FirstParentFact;
            var periods = item.GetPeriod();
            Period period = null;
            if (periods == null)
                return null;
            if (periods.Length == 1)
                period = new Period(periods[0]);
            else if (periods.Length == 2)
                period = new Period(periods[0], periods[1]);
            else
                return null;
            Context itemContext = new Context();
            itemContext.Period = period;
            // Line items with ContextElement item get their dimension members in a scenario, and
            // those with segment get them in a segment inside the entity. Either one is attached
            // only if it received at least one explicit or typed member. Other facts get a plain
            // entity.
            if (firstParentFact.IsLineItem)
            {
                if (firstParentFact.ContextElement == TaxonomyReader.ContextElement.item)
                {
                    Scenario scenario = new Scenario(parentModel.Package.XBRLInstance);
                    AddMemberToScenarioOrSegment(firstParentFact, scenario, null, parentModel.Package.XBRLInstance, parentModel.NamespacesOwner);
                    itemContext.Entity = GetNewEntity(parentModel.Package.OgrnValue);
                    if (scenario.ExplicitMembers.Count != 0 || scenario.TypedMembers.Count != 0)
                        itemContext.Scenario = scenario;
                }
                else if (firstParentFact.ContextElement == TaxonomyReader.ContextElement.segment)
                {
                    Segment segment = new Segment(parentModel.Package.XBRLInstance);
                    AddMemberToScenarioOrSegment(firstParentFact, null, segment, parentModel.Package.XBRLInstance, parentModel.NamespacesOwner);
                    if (segment.ExplicitMembers.Count != 0 || segment.TypedMembers.Count != 0)
                    {
                        Entity e = GetNewEntity(parentModel.Package.OgrnValue);
                        e.Segment = segment;
                        itemContext.Entity = e;
                    }
                    else
                        itemContext.Entity = GetNewEntity(parentModel.Package.OgrnValue);
                }
            }
            else
            {
                itemContext.Entity = GetNewEntity(parentModel.Package.OgrnValue);
            }
            return itemContext;
        }

        /// <summary>
        /// KeyPath is split into axis-member pieces. The loop stops before the last piece, the
        /// cell's own tag, so only dimension pieces become members. Each piece splits into axis,
        /// member and an optional third part. A third part that is more than the bare prefix-name
        /// delimiter makes a typed member; otherwise an explicit member is added.
        /// </summary>
        private static void AddMemberToScenarioOrSegment(FactValue item, Scenario scenario, Segment segment, Instance.Instance instance, IGetFullNmspByPrefix builder)
        {
            //Получаем полный путь без тэга ячейки
            string[] lineKeyWithoutFacts = item.KeyPath.Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_AXISES_WITH_MEMBERS);
            for (int i = 0; i < lineKeyWithoutFacts.Count() - 1; i++)
            {
                string[] axisWithMemberParts = lineKeyWithoutFacts[i].Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_AXIS_AND_MEMBER);
                string axisNameNmsp = axisWithMemberParts[0].Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_NMSP_AND_NAME)[0];
                if (!instance.Namespaces.HasNamespace(axisNameNmsp))
                    instance.Namespaces.AddNamespace(axisNameNmsp, builder.GetFullNmspByPrefix(axisNameNmsp));
                if (axisWithMemberParts.Length > 2 &&
                    axisWithMemberParts[2] != TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_NMSP_AND_NAME.ToString())
                {
                    //Есть  Data Type Value temp
                    var memberAndTypeParts = axisWithMemberParts[2].Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_NMSP_AND_NAME);
                    string typeNmsp = axisWithMemberParts[1].Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_NMSP_AND_NAME)[0];
                    // The type is the second part without its prefix: for a second part "t" +
                    // delimiter + "Str", typeNmsp is "t" and Remove(0, 2) leaves "Str".
                    string type = axisWithMemberParts[1].Remove(0, typeNmsp.Length + 1);
                    if (scenario != null)
                        scenario.AddTypedMember(axisWithMemberParts[0], axisWithMemberParts[2], type,
                            builder.GetFullNmspByPrefix(axisNameNmsp), builder.GetFullNmspByPrefix(memberAndTypeParts[0]));
                    else if (segment != null)
                        segment.AddTypedMember(axisWithMemberParts[0], axisWithMemberParts[2], type,
                            builder.GetFullNmspByPrefix(axisNameNmsp), builder.GetFullNmspByPrefix(memberAndTypeParts[0]));
                }
                else
                {
                    // The member's namespace comes from the prefix of the second part. The
                    // scenario wins when both targets are given, since it is checked first.
                    if (scenario != null)
                        scenario.AddExplicitMember(axisWithMemberParts[0], axisWithMemberParts[1],
                            builder.GetFullNmspByPrefix(axisNameNmsp), builder.GetFullNmspByPrefix(axisWithMemberParts[1].Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_NMSP_AND_NAME)[0]));
                    else if (segment != null)
                        segment.AddExplicitMember(axisWithMemberParts[0], axisWithMemberParts[1],
                            builder.GetFullNmspByPrefix(axisNameNmsp), builder.GetFullNmspByPrefix(axisWithMemberParts[1].Split(TaxonomyReaderApp.TreeViewItem.DELIMITER_BETWEEN_NMSP_AND_NAME)[0]));
                }
            }
        }

        /// <summary>
        /// Gathers three groups of contexts from xBRLInstance. The first is instants on the day
        /// before the start date, the second is instants on the end date, and the third is
        /// durations that exactly match the period. Each group is taken only when no other period
        /// shares that boundary. For a period starting on day S, instants on S-1 are taken only if
        /// no other period starts on S or ends on S-1.
        /// </summary>
        public static List<Context> GetContextsForPeriodWithoutCrosses(Instance.Instance xBRLInstance, 
                                                            ContextPeriod period, List<ContextPeriod> periodsWithoutCurrent)
        {
            List<Context> contexts = new List<Context>();
            DateTime startDate = period.StartDate;
            DateTime startDateInContext = startDate.AddDays(-1);
            if (periodsWithoutCurrent.FirstOrDefault(p => p.StartDate == startDate || p.EndDate == startDateInContext) == null)
                contexts.AddRange(xBRLInstance.Contexts.Where(c => c.Period.Instant == startDateInContext).ToList());
            DateTime endDate = period.EndDate;
            DateTime endDateInContextForStart = endDate.AddDays(1);
            if (periodsWithoutCurrent.FirstOrDefault(p => p.StartDate == endDateInContextForStart || p.EndDate == endDate) == null)
                contexts.AddRange(xBRLInstance.Contexts.Where(c => c.Period.Instant == endDate).ToList());
            if (periodsWithoutCurrent.FirstOrDefault(p => p.StartDate == startDate && p.EndDate == endDate) == null)
            contexts.AddRange(xBRLInstance.Contexts.Where(c => c.Period.StartDate == startDate && c.Period.EndDate == endDate).ToList());
            return contexts;
        }

        /// <summary>
        /// Facts are gathered context by context in list order, so a context listed twice adds its
        /// facts twice.
        /// </summary>
        public static List<Instance.Fact> GetFactsWithContexts(Instance.Instance xBRLInstance, List<Context> contexts)
        {
            List<Instance.Fact> facts = new List<Instance.Fact>();
            foreach (var context in contexts)
                facts.AddRange(xBRLInstance.Facts.Where(f => f.Context == context));
            return facts;
        }

        /// <summary>
        /// Only the facts are removed; their contexts stay in the instance.
        /// </summary>
        public static void DeleteFacts(Instance.Instance xBRLInstance, List<Instance.Fact> facts)
        {
            foreach (var fact in facts)
                xBRLInstance.Facts.Remove(fact);
        }
    }
}
