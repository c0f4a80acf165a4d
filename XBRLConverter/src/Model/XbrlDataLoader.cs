/*
 * Copies contexts, units, footnotes and facts from an IXbrlDataLoaderSource into a target
 * Instance, checks each item with rule objects that are either injected or found by reflection,
 * and reports every outcome through the information provider. LoadData runs a fixed sequence:
 * instance rules, then contexts, units, footnotes and finally facts. Each stage fills per-load
 * tables held in instance fields (source-id to target-id maps, rejected-id sets, duplicate keys),
 * and later stages read them, so a fact whose context or unit was refused is refused too. Contexts
 * are rebuilt with the provider's target entity and with prefixes taken from the taxonomy's
 * namespace manager. Facts are matched against existing target facts by concept, context and unit,
 * and overwritten only on request. Footnotes are deduplicated by exact text and linked through
 * locators and arcs, so concurrent LoadData calls on one loader would share these tables.
 */
namespace XBRLConverter.Model
{    
    using XBRLConverter.Instance;
    using XBRLConverter.Taxonomy;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Reflection;

    /// <summary>
    /// Класс загружающий данные из xbrl в xbrl
    /// </summary>

    public class XbrlDataLoader: IXbrlDataLoader
    {
        /// <summary>
        /// Отклоненные контексты
        /// </summary>
        private HashSet<string> rejectedContexts = new HashSet<string>();
        /// <summary>
        /// Отклоненные unit-ы
        /// </summary>
        private HashSet<string> rejectedUnits = new HashSet<string>();
        /// <summary>
        /// Отклоненные факты
        /// </summary>
        private HashSet<string> rejectedFacts = new HashSet<string>();
        /// <summary>
        /// Загруженные контексты
        /// </summary>
        private Dictionary<string, string> loadedContexts = new Dictionary<string, string>();
        /// <summary>
        /// Загруженные units
        /// </summary>
        private Dictionary<string, string> loadedUnits = new Dictionary<string, string>();
        /// <summary>
        /// Загруженные контексты
        /// </summary>
        private Dictionary<Context, Context> processedContexts = new Dictionary<Context, Context>();
        /// <summary>
        /// Загруженные unit
        /// </summary>
        private Dictionary<Unit, Unit> processedUnits = new Dictionary<Unit, Unit>();
        /// <summary>
        /// Элементы множества загружаемых фактов с зачениями
        /// </summary>
        private HashSet<FactKey> processedFactsWithValue = new HashSet<FactKey>();
        /// <summary>
        /// Элементы множества загружаемых фактов без значений
        /// </summary>
        private HashSet<FactKey> processedFactsWoValue = new HashSet<FactKey>();
        /// <summary>
        /// Загруженные факты
        /// </summary>
        private HashSet<FactKey> loadedFacts = new HashSet<FactKey>();

        /// <summary>
        /// Rules run against the whole source instance before anything is loaded; the first rule
        /// that returns false ends the load without an exception.
        /// </summary>
        private IList<ICheckInstance> instanceValidationRules;

        /// <summary>
        /// Context rules; their boolean results are ANDed, so one false result rejects the context,
        /// but the remaining rules still run and report.
        /// </summary>
        private IList<ICheckContext> contextValidationRules;
        /// <summary>
        /// Unit rules; each one runs in its own try, so a throwing rule counts as a failure without
        /// skipping the rules after it.
        /// </summary>
        private IList<ICheckUnit> unitValidationRules;
        /// <summary>
        /// Fact rules, ANDed in the same way as unit rules, with a separate try around each rule.
        /// </summary>
        private IList<ICheckFact> factValidationRules;
        /// <summary>
        /// Footnote rules; their return values are ignored, so they can only report through the
        /// provider or throw, and a throw aborts the whole load.
        /// </summary>
        private IList<ICheckFootnotes> footnoteValidationRules;


        /// <summary>
        /// The fields are still null at this point, so every list is filled by scanning the
        /// assembly for classes that carry CheckInstanceStrategyAttribute.
        /// </summary>
        public XbrlDataLoader()
        {
            instanceValidationRules = instanceValidationRules ?? GetCheckInstanceStrategies<ICheckInstance>();            
            contextValidationRules = contextValidationRules ?? GetCheckInstanceStrategies<ICheckContext>();
            unitValidationRules = unitValidationRules ?? GetCheckInstanceStrategies<ICheckUnit>();
            factValidationRules = factValidationRules ?? GetCheckInstanceStrategies<ICheckFact>();
            footnoteValidationRules = footnoteValidationRules ?? GetCheckInstanceStrategies<ICheckFootnotes>();
        }

        /// <summary>
        /// Chains to the default constructor, so discovery always runs first; a null argument keeps
        /// the discovered list for that category, while an empty list switches the category's rules
        /// off.
        /// </summary>
        public XbrlDataLoader(   
            IList<ICheckInstance> instanceValidationRules,
            IList<ICheckContext> contextValidationRules,
            IList<ICheckUnit> unitValidationRules,
            IList<ICheckFact> factValidationRules,
            IList<ICheckFootnotes> footnoteValidationRules)
            : this()
        {
            this.instanceValidationRules = instanceValidationRules ?? this.instanceValidationRules;
            this.contextValidationRules = contextValidationRules ?? this.contextValidationRules;
            this.unitValidationRules = unitValidationRules ?? this.unitValidationRules;
            this.factValidationRules = factValidationRules ?? this.factValidationRules;
            this.footnoteValidationRules = footnoteValidationRules ?? this.footnoteValidationRules;
        }



        /// <summary>
        /// Загрузить данные в XBRL Instance
        /// </summary>
        /// <param name="xbrl">Паттерн</param>
        /// <param name="ip">Провайдер с информацией о загрузке</param>
        /// <param name="source">Карта загружаемых значений</param>
        /// <param name="overwriteExistingValues">Перезаписывать значения, если они существуют</param>
        /// <param name="autoCreatePeriods">Разрешить создание новых периодов, если они не найдены</param>
        public void LoadData(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool overwriteExistingValues = false, bool autoCreatePeriods = false)
        {
            // Resets the lookup tables that later stages consult, so that ids, duplicates and
            // rejections from an earlier call on the same loader do not affect this one.
            loadedContexts.Clear();
            loadedUnits.Clear();
            rejectedContexts.Clear();
            rejectedUnits.Clear();
            loadedFacts.Clear();
            processedUnits.Clear();
            processedContexts.Clear();
            processedFactsWoValue.Clear();
            processedFactsWithValue.Clear();

            try
            {
                // Lets cancellation take effect before the instance rules run; each stage checks
                // again for every item it processes.
                ip.CheckIfUserCancelled();
                // A false result means an instance rule refused the source; the method then
                // returns quietly with the target untouched.
                if (!CheckAndLoadInstanceParams(xbrl, ip, source))
                    return;
                // The stages must stay in this order: facts read loadedContexts, loadedUnits and
                // the rejected sets filled by the context and unit stages, and SetFootNotes reuses
                // by text the footnotes that CheckFootnotes has already created.
                CheckAndLoadContexts(xbrl, ip, source, autoCreatePeriods);
                CheckAndLoadUnits(xbrl, ip, source);
                CheckFootnotes(xbrl, ip, source);
                CheckAndLoadFacts(xbrl, ip, source, overwriteExistingValues);
            }
            catch (OperationCanceledException)
            {
                // Cancellation that arrives as an OperationCanceledException is logged and
                // re-raised as the loader's own cancellation exception.
                ip.RegisterError("Загрузка данных отменена пользователем.", null, null);
                throw new XbrlLoaderUserCancelledException("Загрузка данных отменена пользователем.");
            }
            catch (XbrlLoaderUserCancelledException e)
            {
                // This clause comes before the general Exception clause, so a loader cancellation
                // is rethrown as it is instead of being wrapped as a load error.
                ip.RegisterError(e.Message, null, e);
                throw;                
            }
            catch (Exception e)
            {
                // Any other failure that escapes a stage is logged with the prefix and wrapped,
                // keeping the original as the inner exception.
                ip.RegisterError("Критическая ошибка при загрузке данных XBRL: " + e.Message, null, e);
                throw new XbrlLoaderLoadErrorException("Критическая ошибка при загрузке данных XBRL: " + e.Message, e);
            }
        }

        /// <summary>
        /// Builds one new instance of each matching type, using its parameterless constructor, in
        /// the order returned by Assembly.GetTypes; a class that implements several check
        /// interfaces ends up as a separate instance in each list.
        /// </summary>
        private List<T> GetCheckInstanceStrategies<T>()
        {
            List<T> list = new List<T>();

            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // The attribute lookup passes inherit = true, so a subclass of a marked class is
                // also picked up.
                if (type.GetCustomAttributes(typeof(CheckInstanceStrategyAttribute), true).Length > 0)
                {
                    // Only types that can be assigned to the requested check interface are kept;
                    // marked types that implement other interfaces are skipped for this list.
                    if (typeof(T).IsAssignableFrom(type))
                    {                        
                        T instance = (T)Activator.CreateInstance(type);
                        list.Add(instance);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Проверить и загрузить инстанс документа
        /// </summary>
        /// <param name="xbrl">Паттерн</param>
        /// <param name="ip">Провайдер с информацией о загрузке</param>
        /// <param name="source">Карта загружаемых значений</param>
        /// <returns>False - ошибка, не следует продолжать загрузку</returns>
        private bool CheckAndLoadInstanceParams(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source)
        {
            // Cancellation is checked before the source instance is fetched and validated.
            ip.CheckIfUserCancelled();

            // The rules receive the source instance together with the source object and the
            // provider, so they can also look at context, unit or fact lists.
            Instance sourceInstance = source.GetInstance();

            // Evaluation stops at the first rule that returns false; the rules after it do not
            // run.
            foreach (ICheckInstance rule in instanceValidationRules)
            {
                if (!rule.Check(sourceInstance, source, ip))
                    return false;
            }
            
            // A missing or empty target schemaRef takes the required href. A different non-empty
            // one stops the whole load. The comparison is exact and ordinal.
            if (string.IsNullOrEmpty(xbrl.SchemaReference?.Value))
                xbrl.SchemaReference = new SchemaReference(xbrl.SchemaReference?.Type ?? "simple", ip.TargetSchemaReferenceHref);
            else if (!xbrl.SchemaReference.Value.Equals(ip.TargetSchemaReferenceHref))
                throw new XbrlLoaderLoadErrorException("Элемент schemaRef документа в который производится загрузка (" + xbrl.SchemaReference.Value + ") отличается от требуемого параметрами загрузки " + ip.TargetSchemaReferenceHref);

            // Reached only when all rules passed and the schemaRef was either empty or equal to
            // the required href.
            return true; // Разрешить дальнейшую загрузку
        }

        /// <summary>
        /// Проверить и добавить контексты в xbrl
        /// </summary>
        /// <param name="xbrl">Паттерн</param>
        /// <param name="ip">Провайдер с информацией о загрузке</param>
        /// <param name="source">Карта загружаемых значений</param>
        /// <param name="autoCreatePeriods">Разрешить создание новых периодов, если они не найдены</param>
        private void CheckAndLoadContexts(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool autoCreatePeriods = false)
        {
            // Contexts are loaded in the order the source returns them; that order decides which
            // of two duplicates is kept.
            IList<Context> contexts = source.GetContexts();
            // Every loaded context gets this same entity from the provider, and the source
            // entity's scheme and identifier are dropped; only a source segment survives, moved
            // into the scenario.
            Entity targetEntity = new Entity(ip.TargetEntityScheme, ip.TargetEntityIdentifier);

            // Обходимcодержимое контекстов                           
            foreach (Context sourceElementContext in contexts)
            {
                // Cancellation is checked once per context, so a long list can be stopped partway,
                // with earlier contexts already added to the target.
                ip.CheckIfUserCancelled();

                // The relation object ties each reported error back to the context's position in
                // the source file.
                IXbrlDataLoaderSourceFileRelation sfs = source.GetSourceFileRelation(new XbrlSourceObjectContext(sourceElementContext));
                // check starts true and is only ever cleared, so every check below can reject the
                // context but none can reinstate it.
                bool check = true;

                #region Проверить правила

                // A single try covers all context rules, so a rule that throws skips the remaining
                // rules for this context, unlike the unit and fact stages.
                try
                {
                    foreach (ICheckContext rule in contextValidationRules)
                    {
                        bool ruleResult = rule.Check(sourceElementContext, sfs, ip);
                        // &= keeps running later rules after a false result, so all problems with
                        // a context are reported in one pass.
                        check &= ruleResult;
                    }
                }
                catch (Exception e)
                {
                    // A throwing rule is reported against this context and counts as a failed
                    // check rather than aborting the load.
                    ip.RegisterError("Ошибка при проверке контекста id = " + sourceElementContext.Id + ": " + e.Message, sfs, e);
                    check = false;
                }

                // Проверить даты контекста
                if (!ip.CheckPeriod(sourceElementContext.Period, autoCreatePeriods, out string periodMessage))
                {
                    // CheckPeriod decides whether the period is acceptable; with autoCreatePeriods
                    // set the provider may accept periods it does not yet know, and any refusal
                    // message it gives is logged here.
                    ip.RegisterError(periodMessage, sfs, null);
                    check = false;
                }

                // Проверить, был ли загружен контекст с таким же id ранее
                if (loadedContexts.Keys.Contains(sourceElementContext.Id))
                {
                    // loadedContexts holds only successfully loaded ids, so this catches a repeat
                    // of an id that already loaded; the repeat is then added to rejectedContexts,
                    // and that blocks every fact with this id, including facts of the first copy.
                    ip.RegisterError("Ошибка при проверке контекста id = " + sourceElementContext.Id + ": Дублирование контекста по id", sfs, null);
                    check = false;
                }

                // Проверить, был ли загружен контекст с идентичным id ранее
                if (processedContexts.Keys.Contains(sourceElementContext))
                {
                    // Equality here is Context's own Equals/GetHashCode, not the id, so two
                    // contexts that are equal under different ids are detected, and the earlier id
                    // is reported.
                    ip.RegisterError("Ошибка при проверке контекста id = " + sourceElementContext.Id + ": Контекст идентичен контексту c id = " + processedContexts[sourceElementContext].Id, sfs, null);
                    // The earlier, equal context is marked rejected as well, so facts that point
                    // to either id are refused later, although the earlier context stays in the
                    // target.
                    rejectedContexts.Add(processedContexts[sourceElementContext].Id);
                    // The else branch records a context even when other checks have already
                    // failed, so a later equal context is still caught.
                    check = false;
                }
                else
                    processedContexts.Add(sourceElementContext, sourceElementContext);

                #endregion


                #region Проверить и добавить контекст

                // Creation runs only for contexts that passed every check; the failure paths below
                // add the id to rejectedContexts.
                if (check)
                {
                    // Any exception while building or adding the context rejects only this context
                    // and lets the loop go on.
                    try
                    {

                        // Копируем дату
                        Period targetPeriod = new Period
                        {
                            EndDate = sourceElementContext.Period.EndDate,
                            Instant = sourceElementContext.Period.Instant,
                            StartDate = sourceElementContext.Period.StartDate,
                        };

                        // Копируем метрики
                        //Измерения и сценарии
                        Scenario sourceScenario = sourceElementContext.Scenario;
                        // A source with no scenario but with a segment has its segment's dimension
                        // members moved into a new scenario, so they appear under the scenario in
                        // the target.
                        if (sourceScenario == null && sourceElementContext.Entity?.Segment != null)
                        {
                            sourceScenario = new Scenario(xbrl);

                            // Each explicit member needs both its dimension namespace and its
                            // value namespace declared in the target, using the prefix the
                            // taxonomy assigns.
                            foreach (ExplicitMember explicitMember in sourceElementContext.Entity?.Segment.ExplicitMembers)
                            {
                                //Добавляем namespacex и namespace если требуется
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(explicitMember.Dimension.Namespace)))
                                {
                                    // The prefix comes from the taxonomy's namespace manager and
                                    // not from the source document, so a source that uses a
                                    // different prefix is normalised here.
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(explicitMember.Dimension.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, explicitMember.Dimension.Namespace);
                                }
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(explicitMember.Value.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(explicitMember.Value.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, explicitMember.Value.Namespace);
                                }

                                sourceScenario.ExplicitMembers.Add(explicitMember);
                            }
                            // Typed members declare the dimension namespace and also the namespace
                            // of the domain element that the dimension's TypedDomainRef points to.
                            foreach (TypedMember typedMember in sourceElementContext.Entity?.Segment.TypedMembers)
                            {
                                //Добавляем namespacex и namespace если требуется
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(typedMember.Dimension.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(typedMember.Dimension.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, typedMember.Dimension.Namespace);
                                }

                                // Получить схему типизированного измерения (implicitDomain)
                                IConcept cDim = ip.Taxonomy.GetConceptByQname(new XmlQualifiedName(typedMember.Dimension.LocalName(), typedMember.Dimension.Namespace));
                                // DomainRef (ссылка на xsd)
                                IConcept cDomainMember = ip.Taxonomy.GetElementByHref(cDim.TypedDomainRef).FirstOrDefault() as IConcept;

                                // Declares the typed domain element's namespace, since the typed
                                // member value is written inside an element of that namespace.
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(cDomainMember.Qname.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(cDomainMember.Qname.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, cDomainMember.Qname.Namespace);
                                }

                                sourceScenario.TypedMembers.Add(typedMember);
                            }
                        }
                        else if (sourceScenario != null)
                        {
                            // Uses the same declaration rule as the segment branch: a namespace is
                            // added only when the target has no prefix for it yet.
                            foreach (ExplicitMember explicitMember in sourceScenario.ExplicitMembers)
                            {
                                //Добавляем namespacex и namespace если требуется
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(explicitMember.Dimension.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(explicitMember.Dimension.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, explicitMember.Dimension.Namespace);
                                }
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(explicitMember.Value.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(explicitMember.Value.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, explicitMember.Value.Namespace);
                                }
                            }
                            // Typed members again need their dimension namespace and the namespace
                            // of the resolved typed domain element.
                            foreach (TypedMember typedMember in sourceScenario.TypedMembers)
                            {
                                //Добавляем namespacex и namespace если требуется
                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(typedMember.Dimension.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(typedMember.Dimension.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, typedMember.Dimension.Namespace);
                                }

                                // Получить схему типизированного измерения (implicitDomain)
                                IConcept cDim = ip.Taxonomy.GetConceptByQname(new XmlQualifiedName(typedMember.Dimension.LocalName(), typedMember.Dimension.Namespace));
                                // DomainRef (ссылка на xsd)
                                IConcept cDomainMember = ip.Taxonomy.GetElementByHref(cDim.TypedDomainRef).FirstOrDefault() as IConcept;

                                if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(cDomainMember.Qname.Namespace)))
                                {
                                    string prefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(cDomainMember.Qname.Namespace);
                                    xbrl.Namespaces.AddNamespace(prefix, cDomainMember.Qname.Namespace);
                                }
                            }
                        }



                        // Создать сцекнарий
                        Scenario targetScenario = new Scenario(xbrl);

                        if (sourceScenario != null)
                        {
                            //Проставляем измерения
                            foreach (ExplicitMember explicitMember in sourceScenario.ExplicitMembers)
                            {
                                // Обработка пространств имен: source ns -> target ns
                                string dimensionPrefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(explicitMember.Dimension.Namespace);
                                string valuePrefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(explicitMember.Value.Namespace);

                                //проверяем наличие измерений в таксономии
                                targetScenario.AddExplicitMember(
                                   dimensionPrefix + ":" + explicitMember.Dimension.Name,
                                   valuePrefix + ":" + explicitMember.Value.Name
                                   ,explicitMember.Dimension.Namespace
                                   ,explicitMember.Value.Namespace
                                    );
                            }

                            //Проставляем типизированные измерения
                            foreach (TypedMember typedMember in sourceScenario.TypedMembers)
                            {
                                // Обработка пространств имен: source ns -> target ns
                                string dimensionPrefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(typedMember.Dimension.Namespace);

                                // Получить схему типизированного измерения (implicitDomain)
                                IConcept cDim = ip.Taxonomy.GetConceptByQname(new XmlQualifiedName(typedMember.Dimension.LocalName(), typedMember.Dimension.Namespace));
                                // DomainRef (ссылка на xsd)
                                IConcept cDomainMember = ip.Taxonomy.GetElementByHref(cDim.TypedDomainRef).FirstOrDefault() as IConcept;
                                // The domain element's prefix is looked up separately, because it
                                // may sit in a different namespace from the dimension.
                                string domainMemberPrefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(cDomainMember.Qname.Namespace);
                                //проверяем наличие измерений в таксономии
                                targetScenario.AddTypedMember(
                                    dimensionPrefix + ":" + typedMember.Dimension.Name.GetQname().LocalName(),
                                    domainMemberPrefix + ":" + cDomainMember.Qname.Name.GetQname().LocalName(),
                                    typedMember.Value,
                                    typedMember.Dimension.Namespace,
                                    cDomainMember.Qname.Namespace
                                    );
                            }
                        }

                        // Создать контекст с цепочкой копирования метрик
                        Context targetContext = new Context
                        {
                            Entity = targetEntity,
                            Period = targetPeriod,

                        };
                        //Добавляем сценарий если есть
                        if (targetScenario.ExplicitMembers.Count > 0 || targetScenario.TypedMembers.Count > 0)
                            targetContext.Scenario = targetScenario;

                        // The source id is captured so that it can be mapped to the id of the
                        // context returned by Add.
                        string sourceContextId = sourceElementContext.Id;
                        Context newContext = xbrl.Contexts.Add(targetContext);
                        // This source-to-target id map is what FindFact and CreateFact use to
                        // place facts, and what the fact checks use to tell whether a context
                        // loaded.
                        loadedContexts.Add(sourceContextId, newContext.Id);
                    }
                    catch (Exception e)
                    {
                        // A creation failure is reported, and the id is rejected so that facts
                        // using this context are refused later with a clear reason.
                        ip.RegisterError("Ошибка при создании контекста id = " + sourceElementContext.Id + ": " + e.Message, sfs, e);
                        rejectedContexts.Add(sourceElementContext.Id);
                    }
                }
                else
                    rejectedContexts.Add(sourceElementContext.Id);
                #endregion
            }

        }

        /// <summary>
        /// Проверить и загрузить unit-ы
        /// </summary>
        /// <param name="xbrl">Паттерн</param>
        /// <param name="ip">Провайдер с информацией о загрузке</param>
        /// <param name="source">Карта загружаемых значений</param>
        private void CheckAndLoadUnits(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source)
        {
            // Units are processed in source order; there is no id-to-unit map for the target until
            // loadedUnits is filled here.
            IList<Unit> units = source.GetUnits();

            foreach (Unit sourceElementUnit in units)
            {
                // Cancellation is checked once per unit.
                ip.CheckIfUserCancelled();


                IXbrlDataLoaderSourceFileRelation sfs = source.GetSourceFileRelation(new XbrlSourceObjectUnit(sourceElementUnit));
                bool check = true;

                #region Проверить правила

                // Each rule has its own try, so one throwing rule is logged and counted as a
                // failure while the others still run.
                foreach (ICheckUnit rule in unitValidationRules)
                {
                    try
                    {
                        bool ruleResult = rule.Check(sourceElementUnit, sfs, ip);
                        check &= ruleResult;
                    }
                    catch (Exception e)
                    {
                        ip.RegisterError("Ошибка при проверке единицы измерения id = " + sourceElementUnit.Id + ": " + e.Message, sfs, e);
                        check = false;
                    }
                }

                // Проверить, был ли загружен unit с таким же id ранее
                if (loadedUnits.Keys.Contains(sourceElementUnit.Id))
                {
                    ip.RegisterError("Ошибка при проверке единицы измерения id = " + sourceElementUnit.Id + ": Дублирование единицы измерения по id", sfs, null);
                    check = false;
                }

                // Проверить, был ли загружен unit с идентичным id ранее
                if (processedUnits.Keys.Contains(sourceElementUnit))
                {
                    ip.RegisterError("Ошибка при проверке единицы измерения id = " + sourceElementUnit.Id + ": Единица измерения идентична единице измерения c id = " + processedUnits[sourceElementUnit].Id, sfs, null);
                    rejectedUnits.Add(processedUnits[sourceElementUnit].Id);
                    check = false;
                }


                #endregion

                #region Проверить и добавить unit

                // Units that fail any check go into rejectedUnits.
                if (check)
                {
                    try
                    {
                        // Проверить, есть ли unit с таким же измерением, если есть, то создавать новый не нужно, хотя это не корректно по спецификации XBRL
                        if (!xbrl.Units.Contains(sourceElementUnit.Measure))
                        {
                            // Создаем новую единицу измерения
                            Unit newUnit = new Unit(sourceElementUnit.Id, sourceElementUnit.Measure);
                            // A new unit keeps the source id and measure.
                            xbrl.Units.Add(newUnit);
                            // loadedUnits maps the source id to the target unit id, so the fact
                            // checks can confirm that the unit loaded.
                            loadedUnits.Add(sourceElementUnit.Id, newUnit.Id);
                        }
                        else
                        {
                            // В качестве новой единицы измерения возьмем первую попавшуюся единицу с таким же измерением
                            loadedUnits.Add(sourceElementUnit.Id, xbrl.Units[sourceElementUnit.Measure].Id);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failure to create or map the unit rejects only this unit.
                        ip.RegisterError("Ошибка при создании единицы измерения id = " + sourceElementUnit.Id + ": " + e.Message, sfs, e);
                        rejectedUnits.Add(sourceElementUnit.Id);
                    }
                }
                else
                    rejectedUnits.Add(sourceElementUnit.Id);

                #endregion
            }
        }

        /// <summary>
        /// Проверить и загрузить факты
        /// </summary>
        /// <param name="xbrl">Паттерн</param>
        /// <param name="ip">Провайдер с информацией о загрузке</param>
        /// <param name="overwriteExisting">Перезаписывать значения, если они существуют</param>
        /// <param name="source">Карта загружаемых значений</param>
        private void CheckAndLoadFacts(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool overwriteExisting)
        {
            // Facts are processed in source order, so for duplicate facts the first one wins and
            // the later ones are rejected.
            IList<Fact> facts = source.GetFacts();
            // The source footnote link is read once and used to find each fact's footnote texts by
            // fact id.
            FootNoteLink footnotes = source.GetFootnotes();

            // Обходим записи иерархического массива facts
            foreach (Fact sourceElementValue in facts)
            {
                // Cancellation is checked per fact; facts already loaded stay in the target.
                ip.CheckIfUserCancelled();

                IXbrlDataLoaderSourceFileRelation sfs = source.GetSourceFileRelation(new XbrlSourceObjectFact(sourceElementValue));
                bool check = true;

                // Each fact is announced to the provider before checking, and later reported again
                // as either loaded or rejected.
                ip.RegisterLoadingValue(sourceElementValue.Value, sourceElementValue.Context?.Id, sourceElementValue.Unit?.Id);

                #region Проверить правила

                // Each fact rule runs in its own try, like the unit rules.
                foreach (ICheckFact rule in factValidationRules)
                {
                    try
                    {
                        bool ruleResult = rule.Check(sourceElementValue, sfs, ip);
                        check &= ruleResult;
                    }
                    catch (Exception e)
                    {
                        ip.RegisterError("Ошибка при проверке значения " + sourceElementValue.ElementName +
                            ", контекст = " + sourceElementValue.Context.Id +
                            ", значение = " + sourceElementValue.Value +
                            ": " + e.Message, sfs, e);
                        check = false;
                    }
                }

                // Если источник содержит контекст с ошибкой - больше с этим контекстом факт не загружать
                if (rejectedContexts.Contains(sourceElementValue.Context.Id))
                {
                    ip.RegisterError("Ошибка при загрузке факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value + ": Контекст содержит ошибки id = " + sourceElementValue.Context.Id, sfs, null);
                    check = false;
                }

                // Аналогично Unit
                if (sourceElementValue.Unit != null && rejectedUnits.Contains(sourceElementValue.Unit.Id))
                {
                    ip.RegisterError("Ошибка при загрузке факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value + ": Unit содержит ошибки id = " + sourceElementValue.Unit.Id, sfs, null);
                    check = false;
                }

                // Если целевой контекст не существует из-за ошибки - больше с этим контекстом факт не загружать
                if (!loadedContexts.ContainsKey(sourceElementValue.Context.Id))
                {
                    ip.RegisterError("Ошибка при загрузке факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value + ": Контекст не найден по id = " + sourceElementValue.Context.Id, sfs, null);
                    check = false;
                }

                // Если целевой Unit не существует из-за ошибки - больше с этим Unit факт не загружать
                if (sourceElementValue.Unit != null && !loadedUnits.ContainsKey(sourceElementValue.Unit.Id))
                {
                    ip.RegisterError("Ошибка при загрузке факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value + ": Unit не найден по id = " + sourceElementValue.Unit.Id + " ", sfs, null);
                    check = false;
                }

                // Проверить наличие концепта в целевой таксономии
                // Получить по Qname метрики
                XmlQualifiedName targetElementName = new XmlQualifiedName(sourceElementValue.ElementName, sourceElementValue.Metric.Namespace);
                // targetConcept stays null when the lookup throws; check is then false, so the
                // null never reaches FindFact or CreateFact.
                IConcept targetConcept = null;

                // Footnote texts are collected before the checks, keyed by the source fact id; a
                // fact with no id gets an empty list.
                List<string> footNotesList = GetFootNotes(footnotes, sourceElementValue.Id);

                try
                {
                    // A lookup that throws is treated as a concept missing from the taxonomy, and
                    // the original exception is not logged.
                    targetConcept = ip.Taxonomy.GetConceptByQname(targetElementName);
                }
                catch (Exception)
                {
                    ip.RegisterError(string.Format("Ошибка при загрузке факта {0}, контекст = {1}," +
                        " значение = {2}: Концепт не найден в таксономии {3}",
                      sourceElementValue.ElementName, sourceElementValue.Context.Id, sourceElementValue.Value, targetElementName), sfs, null);
                    check = false;
                }

                //Проверка уникальности фактов

                FactKey key = new FactKey(
                    sourceElementValue.Metric.Namespace,
                    sourceElementValue.ElementName,
                    "",
                    sourceElementValue.Context?.Id,
                    sourceElementValue.Unit?.Id);

                FactKey key2 = new FactKey(
                    sourceElementValue.Metric.Namespace,
                    sourceElementValue.ElementName,
                    sourceElementValue.Value,
                    sourceElementValue.Context?.Id,
                    sourceElementValue.Unit?.Id);

                // A second fact for the same slot is rejected; for example, two facts for the same
                // element, context "c1" and unit "u1" with values "10" and "10" give the first
                // message, while "10" and "20" give the second.
                if (processedFactsWoValue.Contains(key))
                {
                    if (processedFactsWithValue.Contains(key2))
                        ip.RegisterError("Ошибка при загрузке факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value + ": Дублирование факта в загружаемом файле", sfs, null);
                    else
                        ip.RegisterError("Ошибка при загрузке факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value + ": Дублирование факта в загружаемом файле c различием в значениях", sfs, null);
                    check = false;
                }

                // Both keys are recorded even when the fact failed other checks, so a rejected
                // first occurrence still causes later facts for the same slot to be refused.
                processedFactsWithValue.Add(key2);
                processedFactsWoValue.Add(key);

                #endregion

                #region Проверить и добавить факт

                // Only facts that passed every check reach the target; the others are reported as
                // rejected and their ids recorded.
                if (check)
                {
                    try
                    {
                        // Найти факт в кубе по концепту, контексту и юниту
                        Fact factElement = FindFact(xbrl, ip, targetConcept, sourceElementValue);

                        // Если он есть - обновить значение
                        if (factElement != null)
                        {
                            // With overwrite on, the existing fact is updated in place (value and
                            // decimals only) and its key is recorded in loadedFacts.
                            if (overwriteExisting)
                            {
                                // Обновляем значение без создания новых элементов
                                factElement.Value = sourceElementValue.Value;
                                factElement.Decimals = sourceElementValue.Decimals;

                                ip.RegisterLoadedValue(sourceElementValue.Value, sourceElementValue.Context.Id, sourceElementValue.Unit?.Id, null);
                                loadedFacts.Add(key2);
                            }
                            else
                            {
                                // Факт не перезаписан
                                ip.RegisterRejectedValue(sourceElementValue.Value, sourceElementValue.Context.Id, sourceElementValue.Unit?.Id, "Значение факта " + sourceElementValue.ElementName +
                                    ", контекст = " + sourceElementValue.Context.Id +
                                    " уже присутствует в отчете и флаг перезаписи не установлен", sfs, null);
                            }
                        }
                        else
                        {

                            // Создать новый факт
                            factElement = CreateFact(xbrl, ip, targetConcept, sourceElementValue);

                            ip.RegisterLoadedValue(sourceElementValue.Value, sourceElementValue.Context.Id, sourceElementValue.Unit?.Id, null);

                        }

                        //Проставляем сноски со значениями
                        SetFootNotes(xbrl, factElement, footNotesList, overwriteExisting);

                    }
                    catch (Exception e)
                    {
                        // Exceptions from finding, creating or linking are reported as a rejected
                        // value; if the failure happens in SetFootNotes, the fact has already been
                        // created and reported as loaded.
                        ip.RegisterRejectedValue(sourceElementValue.Value, sourceElementValue.Context.Id, sourceElementValue.Unit?.Id, "Ошибка при сохранении факта " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ": " +
                            e.Message, sfs, e);
                    }
                }
                else
                {
                    ip.RegisterRejectedValue(sourceElementValue.Value, sourceElementValue.Context.Id, sourceElementValue.Unit?.Id, "Факт не загружен из-за ошибки: " + sourceElementValue.ElementName + ", контекст = " + sourceElementValue.Context.Id + ", значение = " + sourceElementValue.Value, sfs, null);

                    // Only rejected facts that have an id are recorded, because a fact without an
                    // id cannot be referred to by a footnote locator.
                    if (!string.IsNullOrEmpty(sourceElementValue.Id))
                        this.rejectedFacts.Add(sourceElementValue.Id);
                }
                #endregion
            }
        }

        /// <summary>
        /// Runs the footnote rules and then makes sure every non-empty source footnote text exists
        /// in the target, before any fact is loaded.
        /// </summary>
        private void CheckFootnotes(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source)
        {
            FootNoteLink footNoteLink = source.GetFootnotes();
            // A source without a footnote link skips both the rules and the footnote creation.
            if (footNoteLink != null)
            {
                foreach (ICheckFootnotes rule in footnoteValidationRules)
                {
                    // Cancellation is checked before each footnote rule.
                    ip.CheckIfUserCancelled();
                    // The result is discarded; a rule that throws propagates to LoadData and ends
                    // the load as a critical error.
                    rule.Check(footNoteLink, source, ip);
                }

                // Создадим сноски, которые не привязаны к фактам
                foreach (FootNote footnote in footNoteLink.FootNotes)
                {
                    // Every non-empty footnote is created (or found by text), whether or not an
                    // arc links it to a fact; SetFootNotes later finds the same footnote again by
                    // exact text.
                    if(!string.IsNullOrEmpty(footnote.Value))
                        CreateFootNote(xbrl, footnote.Value);
                }
            }
        }

        /// <summary>
        /// Создать сноску
        /// </summary>
        private FootNote CreateFootNote(Instance xbrl, string footNoteValue)
        {
            // Сноски ищем по полному совпадению, если совпадения нет - новая сноска
            FootNote fn = xbrl.FootNoteLink.FootNotes.FirstOrDefault(f => f.Value == footNoteValue);
            // An exact ordinal text match reuses the existing footnote, so repeated loads do not
            // duplicate footnote text.
            if (fn == null)
            {
                // The label gets a new GUID suffix, so labels never collide with existing ones,
                // and arcs refer to footnotes by this label.
                fn = new FootNote()
                {
                    Label = "footnote_" + Guid.NewGuid().ToString(),
                    Value = footNoteValue
                };

                // Assumes the target already has a footnote link container.
                xbrl.FootNoteLink.FootNotes.Add(fn);
            }

            // Returns the found or created footnote.
            return fn;
        }


        /// <summary>
        /// Создает новый факт
        /// </summary>
        private Fact CreateFact(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IConcept concept, Fact factModel)
        {
            // Name, namespace and prefix come from the taxonomy concept, not from the source fact,
            // so the new fact uses the target's prefix for that namespace.
            string targetNamespace = concept.Qname.Namespace;
            string targetPrefix = ip.Taxonomy.NamsepaceManager.LookupPrefix(concept.Qname.Namespace);
            string targetName = concept.Qname.Name;
            string targetValue = factModel.Value;

            // HasNamespace checks the prefix; when the target has no such prefix, it is declared
            // with the concept's namespace.
            if (!xbrl.Namespaces.HasNamespace(targetPrefix))
            {
                // В отчете отсутствует такой namespace
                xbrl.Namespaces.AddNamespace(targetPrefix, targetNamespace);
            }

            // Извлечем контекст для установки факта
            Context targetContext = xbrl.Contexts[loadedContexts[factModel.Context.Id]];

            // Добавить факт
            Fact newFact = xbrl.AddFact(targetContext, targetPrefix + ":" + targetName, factModel.Unit == null ? "" : factModel.Unit.Measure, factModel.Decimals, null, targetValue, factModel.Locator?.Id);

            // Returns the new fact so that CheckAndLoadFacts can attach footnotes to it.
            return newFact;
        }

        /// <summary>
        /// Ищет существующий факт в отчете
        /// </summary>
        private Fact FindFact(Instance xbrl, IXbrlDataLoaderInformationProvider ip, IConcept concept, Fact factModel)
        {
            // The indexer requires the source context id to be in loadedContexts, which the fact
            // checks guarantee before this is called.
            string id = loadedContexts[factModel.Context.Id];
            // Stays null when no matching fact exists, which tells the caller to create one.
            Fact factElement = null;

            // An empty mapped id finds nothing and leads to a new fact being created.
            if (!string.IsNullOrEmpty(id))
            {
                // The candidates are facts with the concept's qualified name in the target context
                // with this id.
                var facts = xbrl?.GetFactByQName(concept.Qname, id);
                // For numeric facts the first candidate whose Unit equals the source unit is
                // chosen; for non-numeric facts the first candidate of any kind.
                if (factModel.Unit != null)
                    factElement = facts?.FirstOrDefault(p => p.Unit.Equals(factModel.Unit));
                else
                    factElement = facts?.FirstOrDefault();
            }

            // Returns the first match or null; a second matching fact in the target is never
            // considered.
            return factElement;
        }

        /// <summary>
        /// Возвращает сноски привязанные к указанному fact
        /// </summary>
        private List<string> GetFootNotes(FootNoteLink link, string factId)
        {
            // An empty list is returned when the link is null, the fact id is empty, or nothing is
            // linked.
            List<string> values = new List<string>();

            if (link != null && !string.IsNullOrEmpty(factId))
            {
                // Follows locator (Id == factId) to the arcs from its label, then to the footnotes
                // with each arc's ToLabel; only the first locator with this id is used.
                FootNoteFactLoc loc = link.Locators.FirstOrDefault(l => l.Id == factId);
                if (loc != null)
                    foreach (var arc in link.FootNoteArcs.Where(f => f.FromLabel == loc.Label))
                    {
                        // An arc whose ToLabel matches no footnote is skipped silently.
                        FootNote footNote = link.FootNotes.FirstOrDefault(f => f.Label == arc.ToLabel);
                        if (footNote != null)
                        {
                            // The texts are returned and not the footnote objects, because
                            // SetFootNotes matches footnotes in the target by text.
                            values.Add(footNote.Value);
                        }
                    }
            }

            // The list can contain the same text twice if two arcs point to equal footnotes;
            // SetFootNotes then finds the arc it already added and adds nothing.
            return values;
        }

        /// <summary>
        /// Привязывает сноски к факту
        /// </summary>
        private void SetFootNotes(Instance xbrl, Fact fact, List<string> footNoteValues, bool overwriteExistingFact)
        {

            // Does nothing for an empty list, so facts without footnotes get no locator.
            if (footNoteValues.Count > 0)
            {
                // The fact's id decides whether an existing locator can be reused or a new one
                // must be made.
                string factId = fact.Id;
                FootNoteFactLoc loc = null;

                // A fact with no id gets a locator with a generated "fact_" + GUID id and label,
                // and the locator is attached to the fact directly.
                if (string.IsNullOrEmpty(factId))
                {
                    // Если id факта не задано, то проще всего простаить уникальное
                    factId = "fact_" + Guid.NewGuid().ToString();
                    loc = new FootNoteFactLoc()
                    {
                        Id = factId,
                        Label = factId
                    };

                    // The locator is added to the target link so that arcs can point from its
                    // label.
                    xbrl.FootNoteLink.Locators.Add(loc);
                    fact.Locator = loc;
                }
                else
                {
                    // Если значение факта задано, то ищем локатор со значением Id
                    loc = xbrl.FootNoteLink.Locators.FirstOrDefault(l => l.Id == factId);
                    // A missing locator is created with label = id, so the new arcs below start
                    // from it.
                    if (loc == null)
                    {
                        //Добавляем новый локатор с привязкой к факту
                        loc = new FootNoteFactLoc()
                        {
                            Id = fact.Id,
                            Label = factId
                        };

                        xbrl.FootNoteLink.Locators.Add(loc);
                    }
                    else
                    {
                        // Типа перезапись: Сносим все сноски связанные с этим факом, потом привязываем найденные
                        if (overwriteExistingFact)
                            foreach (FootNoteArc arc in xbrl.FootNoteLink.FootNoteArcs.Where(f => f.FromLabel == loc.Label).ToArray())
                                xbrl.FootNoteLink.FootNoteArcs.Remove(arc);
                    }
                }


                // Adding links is idempotent: the same text and locator never produce a second
                // arc, so loading one file twice adds nothing.
                foreach (var footNoteValue in footNoteValues)
                {
                    // Empty texts are skipped, matching the way CheckFootnotes ignores empty
                    // footnotes.
                    if (!string.IsNullOrEmpty(footNoteValue))
                    {
                        // Сноски ищем по полному совпадению
                        FootNote fn = xbrl.FootNoteLink.FootNotes.FirstOrDefault(f => f.Value == footNoteValue);
                        // Same rule as CreateFootNote: reuse by exact text, otherwise a new
                        // footnote with a GUID label.
                        if (fn == null)
                        {
                            fn = new FootNote()
                            {
                                Label = "footnote_" + Guid.NewGuid().ToString(),
                                Value = footNoteValue
                            };

                            // New footnotes are added before the arc lookup, so the arc can refer
                            // to the new label.
                            xbrl.FootNoteLink.FootNotes.Add(fn);
                        }

                        // Связку ищем по полному совпадению с учетом привязки к факту, ведь сноска может быть привязана к неоднозначному факту
                        FootNoteArc arc = xbrl.FootNoteLink.FootNoteArcs.FirstOrDefault(f => f.FromLabel == loc.Label && f.ToLabel == fn.Label);
                        // The arc is added only when this locator is not yet linked to this
                        // footnote label.
                        if (arc == null)
                        {
                            // Each new arc links the fact's locator label to the footnote label.
                            xbrl.FootNoteLink.FootNoteArcs.Add(new FootNoteArc()
                            {
                                FromLabel = loc.Label,
                                ToLabel = fn.Label
                            });
                        }
                    }

                }
            }
        }
    }
}
