using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using XbrlConverter.Instance;
using XbrlConverter.Model.Load.Instance;
using XbrlTaxonomyNet.Utilities;
using Context = XbrlConverter.Model.Load.Instance.Context;
using Unit = XbrlConverter.Model.Load.Instance.Unit;
using Fact = XbrlConverter.Model.Load.Instance.Fact;
using Scenario = XbrlConverter.Model.Load.Instance.Scenario;
using ExplicitMember = XbrlConverter.Model.Load.Instance.ExplicitMember;
using TypedMember = XbrlConverter.Model.Load.Instance.TypedMember;
using Entity = XbrlConverter.Instance.Entity;
using IConcept = XbrlTaxonomyNet.IConcept;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Загрузчик данных XBRL ориентированный на многоразовое поведение кода.
    /// </summary>
    /// <remarks> Паттерн применяется для загрузки большого количества файлов в одном цикле
    /// с настройкой условий загрузки реализованных интерфейсах и скопах:
    /// IXbrlDataLoaderInformationProvider - информационный провайдер, IXbrlDataLoaderSource - источник данных.
    /// </remarks>
    public class XbrlDataLoader : IXbrlDataLoader
    {
        // Сохраняем результаты предварительных проверок подлежащих валидации объектов
        
        /// <summary>
        /// Правила проверки инстанса
        /// </summary>
        /// <remarks> Устанавливаются пользователем(-ями) посредством механизма
        /// реализации интерфейс и навешивание Attribute над классом.
        /// Загрузчик контролирует, что атрибут указывается, только если корректен экземпляр(-ы).
        /// Инстанс - это физическое представление экземпляра документа XBRL
        /// в виде контейнера XDocument системы .NET, который соответствует спецификации XBRL.
        /// </remarks>
        private IList<ICheckInstance> instanceValidationRules;
        /// <summary>
        /// Правила проверки контекста
        /// </summary>
        /// <remarks> Устанавливаются пользователем(-ями) посредством механизма
        /// реализации интерфейс и навешивание Attribute над классом.
        /// Загрузчик контролирует, что атрибут указывается, только если корректен экземпляр(-ы).
        /// Контекст – один из ключевых элементов XBRL. Он используется,
        /// чтобы определить, к какому отчетному периоду и каким объектам учета относится
        /// значение конкретного отчетного элемента, а также для каких измерений
        /// из многомерной отчетной модели указано это значение.
        /// Некоторые элементы отчета могут иметь измерения, которые могут определяться
        /// через сценарий в контекстном пространстве (сценарий содержит сведения о значениях
        /// измерений по умолчанию и значениях типизированных измерений).
        /// </remarks>
        private IList<ICheckContext> contextValidationRules;
        /// <summary>
        /// Правила проверки единицы измерения
        /// </summary>
        /// <remarks> Устанавливаются пользователем(-ями) посредством механизма
        /// реализации интерфейс и навешивание Attribute над классом.
        /// Загрузчик контролирует, что атрибут указывается, только если корректен экземпляр(-ы).
        /// Единица измерения – используется для определения
        /// единиц измерения в которых представлены числовые значения элементов.
        /// </remarks>
        private IList<ICheckUnit> unitValidationRules;
        /// <summary>
        /// Правила проверки факта
        /// </summary>
        /// <remarks> Устанавливаются пользователем(-ями) посредством механизма
        /// реализации интерфейс и навешивание Attribute над классом.
        /// Загрузчик контролирует, что атрибут указывается, только если корректен экземпляр(-ы).
        /// Факт - значениями единичных отчетных элементов XBRL.
        /// Факт определяется сочетанием атрибутов контекста и единицы измерения.
        /// Контекст указывает на отчетный период
        /// и необходимые измерения в многомерной отчетной модели.
        /// Единица измерения обозначает на единицу измерения данных,
        /// поэтому неотъемлемой частью факта она является только для числовых элементов.
        /// </remarks>
        private IList<ICheckFact> factValidationRules;
        /// <summary>
        /// Правила проверки сноски
        /// </summary>
        /// <remarks> Устанавливаются пользователем(-ями) посредством механизма
        /// реализации интерфейс и навешивание Attribute над классом.
        /// Загрузчик контролирует, что атрибут указывается, только если корректен экземпляр(-ы).
        /// Сноска – представляет собой аннотацию, которая может прилагаться к значениям
        /// фактов и включать прочие аннотации вроде примечаний или ссылок на новости.
        /// </remarks>
        private IList<ICheckFootnotes> footnoteValidationRules;

        /// <summary>
        /// Все отклоненные контексты
        /// </summary>
        private HashSet<string> rejectedContexts = new HashSet<string>();
        /// <summary>
        /// Все отклоненные единицы измерения
        /// </summary>
        private HashSet<string> rejectedUnits = new HashSet<string>();
        /// <summary>
        /// Все отклоненные факты
        /// </summary>
        private HashSet<string> rejectedFacts = new HashSet<string>();
        /// <summary>
        /// Все идентификаторы в отчете (для присвоения id во вкладках)
        /// </summary>
        private Dictionary<string, List<object>> allIds = new Dictionary<string, List<object>>();

        /// <summary>
        /// Все загруженные контексты
        /// </summary>
        private Dictionary<string, string> loadedContexts = new Dictionary<string, string>();
        /// <summary>
        /// Все загруженные единицы измерения
        /// </summary>
        private Dictionary<string, string> loadedUnits = new Dictionary<string, string>();
        /// <summary>
        /// Все загруженные факты (сохраняем перевод атрибутов Id из загружаемого элемента на те, что создаются)
        /// </summary>
        private Dictionary<string, string> loadedFactsId = new Dictionary<string, string>();


        /// <summary>
        /// Все разобранные контексты
        /// </summary>
        private Dictionary<Context, Context> processedContexts = new Dictionary<Context, Context>();
        /// <summary>
        /// Все разобранные единицы измерения
        /// </summary>
        private Dictionary<Unit, Unit> processedUnits = new Dictionary<Unit, Unit>();
        /// <summary>
        /// Все разобранные контексты по Id
        /// </summary>
        private Dictionary<string, Context> processedContextsById = new Dictionary<string, Context>();
        /// <summary>
        /// Все разобранные единицы измерения по Id
        /// </summary>
        private Dictionary<string, Unit> processedUnitsById = new Dictionary<string, Unit>();
        /// <summary>
        /// Все разобранные факты по Id
        /// </summary>
        private Dictionary<string, Fact> processedFactsById = new Dictionary<string, Fact>();
        /// <summary>
        /// Все разобранные факты (для проверки дублирования фактов)
        /// </summary>
        private HashSet<FactKey> processedFactsWithValue = new HashSet<FactKey>();
        /// <summary>
        /// Все разобранные факты (для проверки дублирования фактов)
        /// </summary>
        private HashSet<FactKey> processedFactsWoValue = new HashSet<FactKey>();
        /// <summary>
        /// Загруженные факты (для проверки дублирования фактов)
        /// </summary>
        private HashSet<FactKey> loadedFacts = new HashSet<FactKey>();

        #region Constructors

        /// <summary>
        /// Загрузчик данных XBRL
        /// </summary>
        /// <remarks>Загружает все зарегистрированные параметры проверки</remarks>
        public XbrlDataLoader()
        {
            // The fields are still null inside the constructor, so rules are always discovered by
            // reflection.
            instanceValidationRules = instanceValidationRules ?? GetCheckInstanceStrategies<ICheckInstance>();
            contextValidationRules = contextValidationRules ?? GetCheckInstanceStrategies<ICheckContext>();
            unitValidationRules = unitValidationRules ?? GetCheckInstanceStrategies<ICheckUnit>();
            factValidationRules = factValidationRules ?? GetCheckInstanceStrategies<ICheckFact>();
            footnoteValidationRules = footnoteValidationRules ?? GetCheckInstanceStrategies<ICheckFootnotes>();
        }

        /// <summary>
        /// Загрузчик данных XBRL
        /// </summary>
        /// <param name="instanceValidationRules">Правила проверки параметров инстанса загружаемых данных</param>
        /// <param name="contextValidationRules">Правила проверки контекстов загружаемых данных</param>
        /// <param name="unitValidationRules">Правила проверки единиц измерения загружаемых данных</param>
        /// <param name="factValidationRules">Правила проверки фактov загружаемых данных</param>
        /// <param name="footnoteValidationRules">Правила проверки сносок загружаемых данных</param>
        public XbrlDataLoader(IList<ICheckInstance> instanceValidationRules,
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
        #endregion

        #region IXbrlDataLoader

        /// <summary>
        /// Загружает данные в инстанс XBRL
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="source">Данные для загрузки</param>
        /// <param name="overwriteExistingValues">Перезаписать существующие факты</param>
        /// <param name="autoCreatePeriods">Автоматически создавать периоды</param>
        /// <param name="changeIds">Могут ли меняться идентификаторы загружаемых файлов</param>
        /// <exception cref="XbrlLoaderUserCancelledException">Операция отменена пользователем</exception>
        /// <exception cref="XbrlLoaderLoadErrorException">Ошибка загрузки</exception>
        public void LoadData(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool overwriteExistingValues = false, bool autoCreatePeriods = false, bool changeIds = true)
        {
            // Only the per-load maps and key sets are reset here. The rejected sets, the
            // cross-type id registry and the by-id maps keep their entries, so an id seen in an
            // earlier call on the same loader still counts as taken.
            loadedContexts.Clear();
            loadedUnits.Clear();
            loadedFacts.Clear();

            processedUnits.Clear();
            processedContexts.Clear();
            processedFactsWoValue.Clear();
            processedFactsWithValue.Clear();
            try
            {
                // The steps run in a fixed order. Facts resolve their contextRef and unitRef
                // through loadedContexts and loadedUnits, so contexts and units must be loaded
                // first. Footnotes are created before facts so that SetFootNote can find them by
                // value and language.
                ip.CheckIfUserCancelled();
                if (!CheckAndLoadInstanceParams(xbrl, ip, source))
                    return;
                CheckAndLoadContexts(xbrl, ip, source, autoCreatePeriods, changeIds);
                CheckAndLoadUnits(xbrl, ip, source, changeIds);
                CheckFootnotes(xbrl, ip, source, changeIds);
                CheckAndLoadFacts(xbrl, ip, source, overwriteExistingValues, changeIds);
            }
            catch (OperationCanceledException)
            {
                ip.RegisterError("Загрузка данных отменена пользователем.", null);
                throw new XbrlLoaderUserCancelledException("Загрузка данных отменена пользователем.");
            }
            catch (XbrlLoaderUserCancelledException e)
            {
                ip.RegisterError(e.Message, null, e);
                throw;
            }
            catch (Exception e)
            {
                ip.RegisterError("Критическая ошибка при загрузке данных XBRL: " + e.Message, null, e);
                throw new XbrlLoaderLoadErrorException("Критическая ошибка при загрузке данных XBRL: " + e.Message, e);
            }
        }
        #endregion

        /// <summary>
        /// Получает правила проверки, подходящие реализации T интерфейсу
        /// </summary>
        /// <typeparam name="T">Интерфейс для поиска реализаций</typeparam>
        /// <returns>Список экземпляров классов с правилами для проверки</returns>
        private List<T> GetCheckInstanceStrategies<T>()
        {
            List<T> instanceValidationRules = new List<T>();

            // Only types in this same assembly are scanned. A type qualifies when it carries
            // CheckInstanceStrategyAttribute, including an inherited one, and implements T.
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.GetCustomAttributes(typeof(CheckInstanceStrategyAttribute), true).Length > 0 &&
                    typeof(T).IsAssignableFrom(type))
                {
                    // Activator.CreateInstance needs a public parameterless constructor. A marked
                    // type without one throws, and the loader constructor fails.
                    var rule = (T)Activator.CreateInstance(type);
                    instanceValidationRules.Add(rule);
                }
            }

            return instanceValidationRules;
        }

        /// <summary>
        /// Проверяет и загружает параметры отчета
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="source">Данные для загрузки</param>
        private bool CheckAndLoadInstanceParams(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source)
        {
            ip.CheckIfUserCancelled();

            XbrlInstance sourceInstance = source.GetInstance();

            // Выполняем проверки импортируемого отчета
            foreach (var instanceValidationRule in instanceValidationRules)
            {
                // Instance rules stop at the first rule that returns false. Later rules are not
                // run.
                if (!instanceValidationRule.Check(sourceInstance, source, ip))
                    return false;
            }

            // Задаем параметры отчетной системы
            xbrl.SchemaReference ??= new SchemaReference("simple", ip.TargetSchemaReferenceHref);
            if (!"simple".Equals(xbrl.SchemaReference?.Type))
                xbrl.SchemaReference.Type = "simple";

            // An existing schema reference value is kept. The target href is used only when the
            // value is null or empty.
            if (string.IsNullOrEmpty(xbrl.SchemaReference?.Value))
                xbrl.SchemaReference.Value = ip.TargetSchemaReferenceHref;
            return true;
        }

        /// <summary>
        /// Проверяет и добавляет в результирующий инстанс XBRL все корректные исходные контексты
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="source">Данные для загрузки</param>
        /// <param name="autoCreatePeriods">Автоматически создавать периоды</param>
        /// <param name="changeIds">Могут ли меняться идентификаторы загружаемых файлов</param>
        private void CheckAndLoadContexts(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool autoCreatePeriods = false, bool changeIds = true)
        {
            var sourceContexts = source.GetContexts();
            var defaultEntity = new Entity(ip.TargetEntityScheme, ip.TargetEntityIdentifier);
            var loadedEntity = defaultEntity;

            foreach (var sourceContext in sourceContexts)
            {
                ip.CheckIfUserCancelled();

                var sourceRelation = source.GetSourceFileRelation(new XbrlSourceObjectContext(sourceContext));

                // The source entity is kept only when ids are preserved, the source entity differs
                // from the target and both scheme and value are non-empty. Every other case falls
                // back to the target entity from ip.
                if(!changeIds)
                {
                    if (!ip.TargetEntityScheme.Equals(sourceContext.Entity?.Identifier?.Scheme) ||
                        !ip.TargetEntityIdentifier.Equals(sourceContext.Entity?.Identifier?.Value))
                    {
                        if (!string.IsNullOrEmpty(sourceContext.Entity?.Identifier?.Scheme) &&
                            !string.IsNullOrEmpty(sourceContext.Entity?.Identifier?.Value))
                        {
                            try
                            {
                                // The previous Entity object is reused while consecutive contexts
                                // name the same entity, so a new one is built only on a change.
                                if (!loadedEntity.Identifier.Scheme.Equals(sourceContext.Entity?.Identifier?.Scheme) ||
                                    !loadedEntity.Identifier.Value.Equals(sourceContext.Entity?.Identifier?.Value))
                                    loadedEntity = new(sourceContext.Entity.Identifier.Scheme, sourceContext.Entity.Identifier.Value);
                            }
                            catch
                            {
                                loadedEntity = defaultEntity;
                            }
                        }
                        else
                        {
                            loadedEntity = defaultEntity;
                        }
                    }
                    else
                    {
                        loadedEntity = defaultEntity;
                    }
                }
                else
                {
                    loadedEntity = defaultEntity;
                }

                bool success = true;

                // Выполняем проверки загружаемого контекста
                try
                {
                    // Every rule runs even after one has failed, so all of their errors are
                    // registered. The try wraps the whole loop, so an exception skips the
                    // remaining rules for this context.
                    foreach (var contextValidationRule in contextValidationRules)
                    {
                        bool result = contextValidationRule.Check(sourceContext, sourceRelation, ip);
                        success &= result;
                    }
                }
                catch (Exception e)
                {
                    ip.RegisterError("Ошибка при проверке контекста id = " + sourceContext.Id + ": " + e.Message, sourceRelation, e);
                    success = false;
                }

                // The period is copied into the target model here. It is checked even if the rules
                // already failed, so a period error is reported as well.
                var period = new Instance.Period()
                {
                    EndDate = sourceContext.Period.EndDate,
                    Instant = sourceContext.Period.Instant,
                    StartDate = sourceContext.Period.StartDate
                };
                // CheckPeriod may create a missing period when autoCreatePeriods is set. On
                // refusal it supplies the message to register.
                if (!ip.CheckPeriod(period, autoCreatePeriods, out string error2Register))
                {
                    ip.RegisterError(error2Register, sourceRelation);
                    success = false;
                }

                // Проводим предварительные проверки контекстов объекта загрузки
                if (!string.IsNullOrEmpty(sourceContext.Id))
                {
                    // The first context with a given id wins and stays in the map. Later ones with
                    // the same id are refused.
                    if (processedContextsById.Keys.Contains(sourceContext.Id))
                    {
                        ip.RegisterError("Ошибка при проверке контекста id = " + sourceContext.Id + ": Дублирование контекста по id. Значение атрибута ID должно соответствовать правилам применяемым к атрибутам ID в соответствии со спецификациями XML - значение ID не должно появляться в отчете более 1 раза, то есть ID должен быть уникальным идентификатором идентифицируемого элемента. Содержание атрибута id должно соответствовать правилам присвоения идентификаторов по спецификации XML ", sourceRelation);
                        success = false;
                    }
                    else
                    {
                        processedContextsById.Add(sourceContext.Id, sourceContext);
                    }

                    // This duplicate check uses the Context equality used by the dictionary. When
                    // two contexts are equal, the earlier one is also added to rejectedContexts,
                    // so facts that reference either id are refused.
                    if (processedContexts.Keys.Contains(sourceContext))
                    {
                        ip.RegisterError("Ошибка при проверке контекста id = " + sourceContext.Id + ": Контекст идентичен контексту c id = " + processedContexts[sourceContext].Id, sourceRelation);
                        rejectedContexts.Add(processedContexts[sourceContext].Id);
                        success = false;
                    }
                    else
                    {
                        processedContexts.Add(sourceContext, sourceContext);
                    }
                }

                // Регистрируем идентификатор контекста в общем списке идентификаторов отчета
                if (AddObjectToIdDict(sourceContext, ip, sourceRelation))
                {
                    rejectedContexts.Add(sourceContext.Id);
                    success = false;
                }

                if (success)
                {
                    // Если проверки подтверждают загрузку данных - загружаем в результирующий инстанс XBRL
                    try
                    {
                        var sourceScenario = sourceContext.Scenario;

                        // When the source has no scenario but has a segment, its dimension members
                        // are moved into a new scenario. The target always stores dimensions in
                        // the scenario.
                        if ((sourceScenario == null) && (sourceContext.Entity?.Segment != null)) {
                            sourceScenario = new Scenario();
                            foreach (var dimension in sourceContext.Entity?.Segment.DimensionMembers.Members)
                            {
                                if (dimension is ExplicitMember exDim) {
                                    // A namespace is registered on the target only when it has no
                                    // prefix there yet. The prefix comes from the taxonomy's
                                    // namespace manager so that it matches the prefixes written
                                    // into member names below.
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(exDim.Dimension.Namespace))) {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(exDim.Dimension.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, exDim.Dimension.Namespace);
                                    }
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(exDim.Value.Namespace)))
                                    {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(exDim.Value.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, exDim.Value.Namespace);
                                    }


                                    var explicitMemeber = new ExplicitMember(exDim.Dimension, exDim.Value);

                                    sourceScenario.AddDimensionMember(explicitMemeber);
                                }
                                else if (dimension is TypedMember tDim) {
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(tDim.Dimension.Namespace))) {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(tDim.Dimension.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, tDim.Dimension.Namespace);
                                    }
                                    // A typed dimension's domain element is found through
                                    // TypedDomainRef. Its namespace must also be declared because
                                    // it names the typed member element.
                                    var dim = ip.Taxonomy.GetConceptByQname(tDim.Dimension);
                                    var dom = ip.Taxonomy.GetElementByHref(dim.TypedDomainRef).FirstOrDefault() as IConcept;
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(dom.Qname.Namespace)))
                                    {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(dom.Qname.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, dom.Qname.Namespace);
                                    }
                                    var typedMemeber = new TypedMember(tDim.Dimension, tDim.Domain, tDim.Value);
                                    sourceScenario.AddDimensionMember(typedMemeber);
                                }
                            }
                        }
                        else if (sourceScenario != null) {
                            // An existing scenario still needs its dimension and member namespaces
                            // declared in the target before members are written with prefixes.
                            foreach (var dimension in sourceScenario.DimensionMembers.Members) {
                                if (dimension is ExplicitMember exDim)
                                {
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(exDim.Dimension.Namespace)))
                                    {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(exDim.Dimension.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, exDim.Dimension.Namespace);
                                    }
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(exDim.Value.Namespace)))
                                    {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(exDim.Value.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, exDim.Value.Namespace);
                                    }
                                }
                                else if (dimension is TypedMember tDim)
                                {
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(tDim.Dimension.Namespace)))
                                    {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(tDim.Dimension.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, tDim.Dimension.Namespace);
                                    }
                                    var dim = ip.Taxonomy.GetConceptByQname(tDim.Dimension);
                                    var dom = ip.Taxonomy.GetElementByHref(dim.TypedDomainRef).FirstOrDefault() as IConcept;
                                    if (string.IsNullOrEmpty(xbrl.Namespaces.LookupPrefix(dom.Qname.Namespace)))
                                    {
                                        string prefix = ip.Taxonomy.NamespaceManager.LookupPrefix(dom.Qname.Namespace);
                                        xbrl.Namespaces.AddNamespace(prefix, dom.Qname.Namespace);
                                    }
                                }
                            }
                        }
                        // Members are written as "prefix:name" strings. For example, dimension
                        // namespace prefix "dim" and name "Region" give "dim:Region", with the
                        // namespace passed alongside.
                        var scenario = new Instance.Scenario(xbrl);
                        if (sourceScenario != null)
                        {
                            foreach (var dimension in sourceScenario.DimensionMembers.Members)
                            {
                                if (dimension is ExplicitMember exDim)
                                {
                                    var dim = ip.Taxonomy.NamespaceManager.LookupPrefix(exDim.Dimension.Namespace);
                                    var mem = ip.Taxonomy.NamespaceManager.LookupPrefix(exDim.Value.Namespace);
                                    scenario.AddExplicitMember(dim + ":" + exDim.Dimension.Name, mem + ":" + exDim.Value.Name, exDim.Dimension.Namespace, exDim.Value.Namespace);
                                }
                                else if (dimension is TypedMember tDim)
                                {
                                    var dimPrefix = ip.Taxonomy.NamespaceManager.LookupPrefix(tDim.Dimension.Namespace);
                                    var dim = ip.Taxonomy.GetConceptByQname(tDim.Dimension);
                                    var dom = ip.Taxonomy.GetElementByHref(dim.TypedDomainRef).FirstOrDefault() as IConcept;
                                    var domPrefix = ip.Taxonomy.NamespaceManager.LookupPrefix(dom.Qname.Namespace);
                                    scenario.AddTypedMember(dimPrefix + ":" + tDim.Dimension.Name, domPrefix + ":" + dom.Qname.Name, tDim.Value, tDim.Dimension.Namespace, dom.Qname.Namespace);
                                }
                            }
                        }

                        Instance.Context context = new Instance.Context()
                        {
                            Entity = loadedEntity,
                            Period = period
                        };

                        // The scenario is attached only when it holds at least one member, so
                        // contexts without dimensions carry no empty scenario.
                        if (scenario.ExplicitMembers is { Count: > 0 }
                            || scenario.TypedMembers is { Count: > 0 })
                        {
                            context.Scenario = scenario;
                        }

                        // The source id is mapped to the id returned by Contexts.Add, which can
                        // differ from the source id when changeIds is true. Facts are resolved
                        // through this map.
                        string loadedContextSourceId = sourceContext.Id;
                        if (!changeIds)
                        {
                            context.Id = sourceContext.Id;
                        }

                        var loadedContext = xbrl.Contexts.Add(context);
                        loadedContexts.Add(loadedContextSourceId, loadedContext.Id);
                    }
                    catch (Exception e)
                    {
                        // A failure while building the target context rejects it, so its facts are
                        // refused later with a "context has errors" message.
                        ip.RegisterError("Ошибка при создании контекста id = " + sourceContext.Id + ": " + e.Message, sourceRelation, e);
                        rejectedContexts.Add(sourceContext.Id);
                    }
                }
                else
                {
                    rejectedContexts.Add(sourceContext.Id);
                }
            }
        }

        /// <summary>
        /// Проверяет и добавляет в результирующий инстанс XBRL все корректные исходные единицы измерения
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="source">Данные для загрузки</param>
        /// <param name="changeIds">Могут ли меняться идентификаторы загружаемых файлов</param>
        private void CheckAndLoadUnits(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool changeIds = true)
        {
            foreach (var sourceUnit in source.GetUnits())
            {
                ip.CheckIfUserCancelled();

                var sourceRelation = source.GetSourceFileRelation(new XbrlSourceObjectUnit(sourceUnit));

                bool success = true;

                // Выполняем проверки загружаемой единицы измерения
                foreach (var unitValidationRule in unitValidationRules)
                {
                    // Unlike contexts, each unit rule has its own try, so an exception in one rule
                    // does not stop the others.
                    try
                    {
                        bool result = unitValidationRule.Check(sourceUnit, sourceRelation, ip);
                        success &= result;
                    }
                    catch (Exception e)
                    {
                        ip.RegisterError("Ошибка при проверке единицы измерения id = " + sourceUnit.Id + ": " + e.Message, sourceRelation, e);
                        success = false;
                    }
                }

                // Проводим предварительные проверки контекстов объекта загрузки
                if (!string.IsNullOrEmpty(sourceUnit.Id))
                {
                    // The first unit with a given id is kept. Later ones with the same id are
                    // refused.
                    if (processedUnitsById.Keys.Contains(sourceUnit.Id))
                    {
                        ip.RegisterError("Ошибка при проверке единицы измерения id = " + sourceUnit.Id + ": Дублирование единицы измерения по id. Каждый элемент unit (единица измерения) должен включать атрибут id. Значение id должно удовлетворять правилам присвоения идентификаторов XML.", sourceRelation);
                        success = false;
                    }
                    else
                    {
                        processedUnitsById.Add(sourceUnit.Id, sourceUnit);
                    }

                    // When two units are equal by the dictionary's Unit equality, the earlier one
                    // is also rejected, and facts on either id fail.
                    if (processedUnits.Keys.Contains(sourceUnit))
                    {
                        ip.RegisterError("Ошибка при проверке единицы измерения id = " + sourceUnit.Id + ": Единица измерения идентична единице измерения c id = " + processedUnits[sourceUnit].Id, sourceRelation);
                        rejectedUnits.Add(processedUnits[sourceUnit].Id);
                        success = false;
                    }
                    else
                    {
                        processedUnits.Add(sourceUnit, sourceUnit);
                    }
                }

                // Регистрируем идентификатор единицы измерения в общем списке идентификаторов отчета
                if (AddObjectToIdDict(sourceUnit, ip, sourceRelation))
                {
                    rejectedUnits.Add(sourceUnit.Id);
                    success = false;
                }

                if (success)
                {
                    // Если проверки подтверждают загрузку данных - загружаем в результирующий инстанс XBRL
                    try
                    {
                        // A unit whose measure already exists in the target is not added again.
                        // Its source id is mapped onto the existing unit's id.
                        if (xbrl.Units.Contains(sourceUnit.Measure))
                        {
                            loadedUnits.Add(sourceUnit.Id, xbrl.Units[sourceUnit.Measure].Id);
                        }
                        else
                        {
                            string newId = sourceUnit.Id;
                            int counter = 0;
                            // A counter is appended while the id is taken, and each suffix is
                            // added to the id already built. For example, with "u" and "u1" both
                            // present the result is "u12".
                            while (xbrl.Units.FirstOrDefault(p => p.Id.Equals(newId)) is not null) {
                                counter++;
                                newId = $"{newId}{counter}";
                            }
                            Instance.Unit newUnit = new Instance.Unit(newId, sourceUnit.Measure);
                            // When ids must be preserved, the source id is used even if it matched
                            // an existing unit above.
                            if (!changeIds)
                            {
                                newUnit.Id = sourceUnit.Id;
                            }
                            xbrl.Units.Add(newUnit);
                            loadedUnits.Add(sourceUnit.Id, newUnit.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        ip.RegisterError("Ошибка при создании единицы измерения id = " + sourceUnit.Id + ": " + e.Message, sourceRelation, e);
                        rejectedUnits.Add(sourceUnit.Id);
                    }
                }
                else
                {
                    rejectedUnits.Add(sourceUnit.Id);
                }
            }
        }

        /// <summary>
        /// Проверяет и добавляет в результирующий инстанс XBRL все корректные исходные факты
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="source">Данные для загрузки</param>
        /// <param name="overwriteExisting">Перезаписать существующие факты</param>
        /// <param name="changeIds">Могут ли меняться идентификаторы загружаемых файлов</param>
        private void CheckAndLoadFacts(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool overwriteExisting, bool changeIds = true)
        {
            var sourceFacts = source.GetFacts();
            var sourceFootnotes = source.GetFootnotes();

            foreach (var sourceFact in sourceFacts)
            {
                ip.CheckIfUserCancelled();

                var sourceRelation = source.GetSourceFileRelation(new XbrlSourceObjectFact(sourceFact));

                Instance.Unit loadedUnit = null;
                Instance.Context loadedContext = null;

                bool success = true;

                // Every fact is reported as loading before any check, so the provider can match it
                // to its later loaded, skipped or rejected report.
                ip.RegisterLoadingValue(sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef);

                // The contextRef checks are mutually exclusive and ordered. An empty reference
                // comes first, then a rejected context, then an unknown one. Only a known,
                // accepted context is resolved.
                if (string.IsNullOrEmpty(sourceFact.ContextRef))
                {
                    ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Отсутствует ссылка на контекст contextRef. Отчетный факт должен содержать атрибут contextRef, который представляет собой ссылку на элемент контекст (context) одного и того же отчета XBRL. Все отчетные элементы должны иметь контекст (context).", sourceRelation);
                    success = false;
                }
                else if (rejectedContexts.Contains(sourceFact.ContextRef))
                {
                    ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Контекст содержит ошибки id = {sourceFact.ContextRef}", sourceRelation);
                    success = false;
                }
                else if (!loadedContexts.ContainsKey(sourceFact.ContextRef))
                {
                    ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Контекст не найден по id = {sourceFact.ContextRef}. Отчетный факт должен содержать атрибут contextRef, который представляет собой ссылку на элемент контекст (context) одного и того же отчета XBRL. Значение атрибута contextRef отчетного факта должно быть идентичным значению атрибута id контекста.", sourceRelation);
                    success = false;
                }
                else if (!string.IsNullOrEmpty(sourceFact.ContextRef))
                {
                    loadedContext = xbrl.Contexts[loadedContexts[sourceFact.ContextRef]];
                }

                // An empty unitRef is allowed and leaves loadedUnit null for non-numeric facts.
                // Only a non-empty ref that is rejected or unknown fails the fact.
                if (!string.IsNullOrEmpty(sourceFact.UnitRef) && rejectedUnits.Contains(sourceFact.UnitRef))
                {
                    ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Unit содержит ошибки unitRef = {sourceFact.UnitRef}", sourceRelation);
                    success = false;
                }
                else if (!string.IsNullOrEmpty(sourceFact.UnitRef) && !loadedUnits.ContainsKey(sourceFact.UnitRef))
                {
                    ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Unit не найден по unitRef = {sourceFact.UnitRef}. Атрибут unitRef должен быть объявлен для числовых элементов и при этом должен ссылаться на элемент unit одного и того же отчета XBRL ", sourceRelation);
                    success = false;
                }
                else if (!string.IsNullOrEmpty(sourceFact.UnitRef))
                {
                    if (loadedUnits.TryGetValue(sourceFact.UnitRef, out var loadedUnitRef))
                    {
                        loadedUnit = xbrl.Units.FirstOrDefault(p => p.Id.Equals(loadedUnitRef));
                    }
                }

                // Находим элемент в таксономии
                var elementQName = new XmlQualifiedName(sourceFact.ElementName, sourceFact.ElementUri);
                IConcept concept = null;

                // Footnotes are collected for every fact, including ones that fail, because the
                // lookup depends only on the fact id.
                List<FootnoteType> footNoteValues = GetFootNote(sourceFootnotes, sourceFact.Id);

                // A concept missing from the taxonomy is registered as an error. The fact is then
                // refused while concept remains null.
                try
                {
                    concept = ip.Taxonomy.GetConceptByQname(elementQName);
                }
                catch (Exception)
                {
                    ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Концепт не найден в таксономии {elementQName}", sourceRelation);
                    success = false;
                }

                // The key without a value spots a second fact with the same concept, context and
                // unit. The key with the value separates an exact repeat from a repeat with a
                // different value. Any repeat refuses the later fact.
                FactKey key = new FactKey(sourceFact.ElementUri, sourceFact.ElementName, "", sourceFact.ContextRef, sourceFact.UnitRef);
                FactKey key2 = new FactKey(sourceFact.ElementUri, sourceFact.ElementName, sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef);

                if (processedFactsWoValue.Contains(key))
                {
                    // loadedFacts gets entries only when an existing fact is overwritten. Outside
                    // that path every repeat is reported as a repeat with differing values.
                    if (loadedFacts.Contains(key2))
                    {
                        ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Дублирование факта в загружаемом файле", sourceRelation);
                    }
                    else
                    {
                        processedFactsWithValue.Add(key2);
                        ip.RegisterError($"Ошибка при загрузке факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: Дублирование факта в загружаемом файле c различием в значениях", sourceRelation);
                    }
                    success = false;
                }
                else
                {
                    processedFactsWoValue.Add(key);
                }

                if (!string.IsNullOrEmpty(sourceFact.Id))
                {
                    if (processedFactsById.Keys.Contains(sourceFact.Id))
                    {
                        ip.RegisterError("Ошибка при проверке факта id = " + sourceFact.Id + ": Дублирование факта по id. Значение атрибута ID должно соответствовать правилам применяемым к атрибутам ID в соответствии со спецификациями XML - значение ID не должно появляться в отчете более 1 раза, то есть ID должен быть уникальным идентификатором идентифицируемого элемента ", sourceRelation);
                    }
                    else
                    {
                        processedFactsById.Add(sourceFact.Id, sourceFact);
                    }
                }

                // Регистрируем идентификатор факта в общем списке идентификаторов отчета
                if (AddObjectToIdDict(sourceFact, ip, sourceRelation))
                {
                    success = false;
                }

                // Fact rules run only after the structural checks pass. They receive the resolved
                // target context and unit, which may be null for facts without a unitRef.
                if (success)
                {
                    // Выполняем проверки загружаемого факта
                    foreach (var factValidationRule in factValidationRules)
                    {
                        try
                        {
                            bool result = factValidationRule.Check(sourceFact, loadedContext, loadedUnit, sourceRelation, ip);
                            success &= result;
                        }
                        catch (Exception e)
                        {
                            ip.RegisterError($"Ошибка при проверке значения {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}: {e.Message}", sourceRelation, e);
                            success = false;
                        }
                    }
                }

                if (success)
                {
                    // Пытаемся найти уже существующий факт с данным QName
                    try
                    {
                        // An existing fact is matched by concept QName and target context id only.
                        // The unit is not compared, and the first match is used.
                        Instance.Fact fact = FindFact(xbrl, ip, concept, sourceFact);

                        if (fact is not null)
                        {
                            if (overwriteExisting)
                            {
                                // Обновляем значения факта
                                fact.Value = sourceFact.Value;
                                // Overwrite replaces only the value and decimals. The existing
                                // fact keeps its context, unit and id.
                                fact.Decimals = sourceFact.Decimals;
                                ip.RegisterLoadedValue(sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef);
                                loadedFacts.Add(key2);
                            }
                            else
                            {
                                ip.RegisterSkippedValue(sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef,
                                  $"Значение факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef} уже присутствует в отчете и флаг перезаписи не установлен", sourceRelation);
                            }
                        }
                        else
                        {
                            // Создаем
                            fact = CreateFact(xbrl, ip, concept, source.GetInstance(), sourceFact);
                            ip.RegisterLoadedValue(sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef);
                        }

                        //Создаем сноски для загружаемого факта

                        SetFootNote(xbrl, fact, footNoteValues, overwriteExisting);
                    }
                    catch (Exception e)
                    {
                        // A save failure rejects only this fact. The loop goes on with the next
                        // one.
                        ip.RegisterRejectedValue(sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef,
                            $"Ошибка при сохранении факта {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}: {e.Message}", sourceRelation, e);
                    }
                }
                else
                {
                    ip.RegisterRejectedValue(sourceFact.Value, sourceFact.ContextRef, sourceFact.UnitRef,
                        $"Факт не загружен из-за ошибки: {sourceFact.ElementName}, контекст = {sourceFact.ContextRef}, значение = {sourceFact.Value}", sourceRelation);

                    if (string.IsNullOrEmpty(sourceFact.Id))
                        rejectedFacts.Add(sourceFact.Id);
                }
            }
        }

        /// <summary>
        /// Проверяет и добавляет в результирующий инстанс XBRL все корректные исходные сноски
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="source">Данные для загрузки</param>
        /// <param name="changeIds">Могут ли меняться идентификаторы загружаемых файлов</param>
        private void CheckFootnotes(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source, bool changeIds = true)
        {
            var sourceFootnotes = source.GetFootnotes();
            if (sourceFootnotes != null)
            {
                foreach (var footnoteValidationRule in footnoteValidationRules)
                {
                    ip.CheckIfUserCancelled();
                    // Footnote rules run over the whole footnote set. Below, only entries not
                    // flagged Invalid and with a non-empty value are created.
                    footnoteValidationRule.Check(sourceFootnotes, source, ip);
                }

                foreach (var sourceFootnote in sourceFootnotes)
                {
                    if (sourceFootnote != null)
                    {
                        foreach (var sourceFnElement in sourceFootnote.Footnotes)
                        {
                            if (!sourceFnElement.Invalid && !string.IsNullOrEmpty(sourceFnElement.Value))
                            {
                                // Если проверки подтверждают корректность
                                // загружаем сноску в результирующий инстанс XBRL
                                CreateFootNote(xbrl, sourceFnElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Создает сноску и добавляет ее в результирующий инстанс XBRL
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="footNoteValue">Значение сноски</param>
        /// <returns>Загружаемая сноска</returns>
        private FootNote CreateFootNote(Instance.Instance xbrl, FootnoteType footNoteValue)
        {
            //Ищем загружаемую сноску среди существующих
            var fn = xbrl.FootNoteLink.FootNotes.FirstOrDefault(f => f.Value == footNoteValue.Value && f.Lang == footNoteValue.Lang); ;
            // Footnotes are shared by value and language. A matching existing footnote is reused,
            // and a new one gets a GUID label so labels stay unique.
            if (fn == null)
            {
                //Если не нашли, то создаем новую сноску.
                fn = new FootNote()
                {
                    Label = "footnote_" + Guid.NewGuid().ToString(),
                    Value = footNoteValue.Value,
                    Lang = footNoteValue.Lang
                };
                //Добавляем новую сноску в инстанс.
                xbrl.FootNoteLink.FootNotes.Add(fn);
            }

            return fn;
        }

        /// <summary>
        /// Создает факт и добавляет его в результирующий инстанс XBRL
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="concept">Концепт факта таксономии</param>
        /// <param name="sourceInstance">Импортируемый инстанс XBRL</param>
        /// <param name="factModel">Модель факта</param>
        /// <returns>Загружаемый факт</returns>
        private Instance.Fact CreateFact(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IConcept concept, XbrlInstance sourceInstance, Fact factModel)
        {
            string ns = concept.Qname.Namespace;
            string nsPrefix = ip.Taxonomy.NamespaceManager.LookupPrefix(concept.Qname.Namespace);
            string name = concept.Qname.Name;

            if (!xbrl.Namespaces.HasNamespace(nsPrefix)) {
                xbrl.Namespaces.AddNamespace(nsPrefix, ns);
            }

            // For extensible enumeration concepts the value is a prefixed name. IndexOf(":") > 1
            // requires a prefix of at least two characters. That prefix's namespace is copied from
            // the source instance so that the value still resolves in the target.
            if ((concept.Type?.Name == "enumerationItemType" && concept.Type.Namespace == "http://xbrl.org/2014/extensible-enumerations") && factModel.Value.IndexOf(":") > 1) {
                string nsPrefix2 = factModel.Value.GetPrefix();
                string ns2 = sourceInstance.Namespaces.LookupNamespace(nsPrefix2);
                if (!xbrl.Namespaces.HasNamespace(nsPrefix2) && !string.IsNullOrEmpty(ns2)) {
                    xbrl.Namespaces.AddNamespace(nsPrefix2, ns2);
                }
            }

            // The context was resolved before this call. The indexer throws if contextRef was
            // never loaded.
            var context = xbrl.Contexts[loadedContexts[factModel.ContextRef]];

            Instance.Unit unit = null;
            if (!string.IsNullOrEmpty(factModel.UnitRef))
            {
                if (loadedUnits.TryGetValue(factModel.UnitRef, out var loadedUnitRef))
                {
                    unit = xbrl.Units.FirstOrDefault(p => p.Id.Equals(loadedUnitRef));
                }
            }
            // Non-numeric facts get an empty measure. The source fact id is passed through to the
            // target fact.
            var fact = xbrl.AddFact(context, nsPrefix + ":" + name, unit == null ? "" : unit.Measure, factModel.Decimals, null, factModel.Value, factModel.Id);

            return fact;
        }

        /// <summary>
        /// Находим загружаемый факт во входящем инстансе
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="ip">Параметры валидации</param>
        /// <param name="concept">Загружаемый концепт таксономии XBRL</param>
        /// <param name="factModel">Модель загружаемого факта</param>
        /// <returns>Найденный факт</returns>
        private Instance.Fact FindFact(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IConcept concept, Fact factModel)
        {
            // The dictionary indexer throws for an unknown contextRef. It is called only after the
            // context has been resolved.
            var loadedContext = loadedContexts[factModel.ContextRef];

            Instance.Fact fact = null;

            // With an empty target context id no lookup is made, and the fact is treated as new.
            if (!string.IsNullOrEmpty(loadedContext))
                fact = xbrl?.GetFactByQName(concept.Qname, loadedContext)?.FirstOrDefault();

            return fact;
        }

        /// <summary>
        /// Получаем значения снолок для загружаемого факта.
        /// </summary>
        /// <param name="links">Загружаемые значения сносок.</param>
        /// <param name="factId">Идентификатор загружаемого факта.</param>
        private List<FootnoteType> GetFootNote(IList<FootnoteLinkType> links, string factId)
        {
            List<FootnoteType> result = new List<FootnoteType>();
            // A fact without an id gets no footnotes, because locators are matched by an href that
            // ends in "#" followed by the id.
            if (!string.IsNullOrEmpty(factId))
            {
                foreach (var group in links)
                {
                    // The chain is locator, then arc from the locator label, then footnote at the
                    // arc's target label. Entries flagged Invalid are skipped at every step.
                    foreach (var locator in group?.FootnoteLocators.Where(l2 => l2.Href.EndsWith("#" + factId) && !l2.Invalid))
                    {
                        if (locator != null) //Locator реально существует
                        {
                            foreach (var arc in group?.FootnoteArcs.Where(f => f.From == locator.Label && !f.Invalid))
                            {
                                if (arc != null)//Стрелка существует
                                {
                                    foreach (var footnote in group?.Footnotes.Where(f => f.Label == arc.To && !f.Invalid))
                                    {
                                        if (footnote != null) // Если сноска реально существует
                                        {
                                            result.Add(footnote); //Заполняем список параметрвов сноск, подлежащих загрузке
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Создаем сноски к загружаемому факту
        /// </summary>
        /// <param name="xbrl">Инстанс XBRL</param>
        /// <param name="fact">Загружаемый факт</param>
        /// <param name="footNoteValues">Список значений сносок</param>
        /// <param name="overwriteExistingFact">Заменить существующие связи факта со сносками</param>
        private void SetFootNote(Instance.Instance xbrl, Instance.Fact fact, List<FootnoteType> footNoteValues, bool overwriteExistingFact)
        {
            // With no footnotes the fact's existing links are left as they are, even when
            // overwriting.
            if (footNoteValues.Count > 0)
            {
                string factId = fact.Id;
                FootNoteFactLoc loc = null;
                // A fact without an id gets a GUID-based locator that is stored on the fact. No
                // existing locator can match it.
                if (string.IsNullOrEmpty(factId))
                {
                    //Уникальный идентификатор для загружаемого факта
                    factId = "fact_" + Guid.NewGuid().ToString();
                    //Добавляем локатор для загружаемого факта
                    loc = new FootNoteFactLoc()
                    {
                        Id = factId,
                        Label = factId
                    };
                    xbrl.FootNoteLink.Locators.Add(loc);
                    fact.Locator = loc;
                }
                else
                {
                    //Ищем локатор с таким же идентификатором фактов.
                    loc = xbrl.FootNoteLink.Locators.FirstOrDefault(l => l.Id == factId);
                    // An existing locator with the fact's id is reused, so the fact has one
                    // locator.
                    if (loc == null)
                    {
                        //Если не нашли, то создаем новый локатор
                        loc = new FootNoteFactLoc()
                        {
                            Id = fact.Id,
                            Label = factId
                        };
                        xbrl.FootNoteLink.Locators.Add(loc);
                    }
                    else if (overwriteExistingFact) {
                        var oldSnosk = xbrl.FootNoteLink.FootNoteArcs.Where(f => f.FromLabel == loc.Label)?.ToArray();
                        if (oldSnosk != null) {
                            foreach (var item in oldSnosk) {
                                xbrl.FootNoteLink.FootNoteArcs.Remove(item);
                            }
                        }
                    }
                }

                //Обрабатываем все сноски ассоциированные с загружаемым фактом.
                foreach (var footNoteValue in footNoteValues)
                {
                    //Ищем загружаемую сноску среди существующих
                    var fn = xbrl.FootNoteLink.FootNotes.FirstOrDefault(f => f.Value == footNoteValue.Value && f.Lang == footNoteValue.Lang); ;
                    if (fn == null)
                    {
                        //Если не нашли, то создаем новую сноску.
                        fn = new FootNote()
                        {
                            Label = "footnote_" + Guid.NewGuid().ToString(),
                            Value = footNoteValue.Value,
                            Lang = footNoteValue.Lang
                        };
                        //Добавляем новую сноску в инстанс.
                        xbrl.FootNoteLink.FootNotes.Add(fn);
                    }

                    //Проверим, есть ли между существующим фактом и сноской стрелка
                    var fNa = xbrl.FootNoteLink.FootNoteArcs.FirstOrDefault(f => f.FromLabel == loc.Label && f.ToLabel == fn.Label);
                    //Если стрелки на добавляем новую стрелку.
                    if(fNa == null) {
                        xbrl.FootNoteLink.FootNoteArcs.Add(new FootNoteArc()
                        {
                            FromLabel = loc.Label,
                            ToLabel = fn.Label
                        });
                    }
                }
            }
        }

        #region Helper methods

        /// <summary>
        /// Добавляет объект с идентификатором в глобальный список идентификаторов отчета 
        /// </summary>
        /// <param name="id">Идентификатор объекта для присвоения</param>
        /// <param name="obj">Объект, который регистрируется</param>
        /// <returns>Результат поиска совпадений по id в других объектах (true - есть совпадения типов, false - совпадений нет)</returns>
        private bool AddObjectToIdDict(string id, object obj)
        {
            // Empty ids are never registered and always return false.
            bool result = false;
            if (!string.IsNullOrEmpty(id))
            {
                if (!allIds.TryGetValue(id, out var li))
                {
                    li = new List<object>();
                    allIds.Add(id, li);
                }
                //Проверяем, что если у объектов присутствуют идентичные идентификаторы, то они идентичны по типу
                if (li.Count > 0) {
                    foreach (var obj2 in li) {
                        if (obj2.GetType() != obj.GetType())
                            result = true;
                    }
                }
                li.Add(obj);
            }
            return result;
        }

        private bool AddObjectToIdDict(Context obj, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSourceFileRelation relation)
        {
            // The context, unit and fact overloads register a type-specific error when the id
            // clashes across types, and then return true so the caller rejects the object.
            if (AddObjectToIdDict(obj.Id, obj))
            {
                ip.RegisterError("Ошибка при проверке контекста id = " + obj.Id + ": Дублирование контекста по id c элементом другого типа. Значение атрибута ID должно соответствовать правилам применяемым к атрибутам ID в соответствии со спецификациями XML - значение ID не должно появляться в отчете более 1 раза, то есть ID должен быть уникальным идентификатором идентифицируемого элемента ", relation);
                return true;
            }
            return false;
        }

        private bool AddObjectToIdDict(Unit obj, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSourceFileRelation relation)
        {
            if (AddObjectToIdDict(obj.Id, obj))
            {
                ip.RegisterError("Ошибка при проверке единицы измерения id = " + obj.Id + ": Дублирование единицы измерения по id c элементом другого типа. Значение атрибута ID должно соответствовать правилам применяемым к атрибутам ID в соответствии со спецификациями XML - значение ID не должно появляться в отчете более 1 раза, то есть ID должен быть уникальным идентификатором идентифицируемого элемента ", relation);
                return true;
            }
            return false;
        }

        private bool AddObjectToIdDict(Fact obj, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSourceFileRelation relation)
        {
            if (AddObjectToIdDict(obj.Id, obj))
            {
                ip.RegisterError("Ошибка при проверке факта id = " + obj.Id + ": Дублирование факта по id c элементом другого типа. Значение атрибута ID должно соответствовать правилам применяемым к атрибутам ID в соответствии со спецификациями XML - значение ID не должно появляться в отчете более 1 раза, то есть ID должен быть уникальным идентификатором идентифицируемого элемента ", relation);
                return true;
            }
            return false;
        }

        #endregion
    }
}
