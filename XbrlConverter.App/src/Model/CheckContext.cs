/*
 * Validates one parsed XBRL instance context against structural rules and the loaded taxonomy, and
 * reports every problem it finds instead of stopping at the first. Check runs a fixed sequence of
 * independent tests: id, period, entity identifier and scheme, where dimension members are placed,
 * default members, per-member taxonomy lookups and repeated dimensions. Each failed test registers
 * a message with the file relation through the information provider and clears the shared result
 * flag. One private helper turns a context's dimension members into taxonomy member objects; the
 * other strips a prefix from a qualified name before taxonomy lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Tags the class with the marker attribute declared in the companion file.
    /// </summary>
    [CheckInstanceStrategy]
    public class CheckContext : ICheckContext
    {
        /// <summary>
        /// Matches an id whose first character is a letter or underscore and whose rest is word
        /// characters, dots or hyphens, so "ctx_1.a-b" passes and "1ctx" fails. It is static and
        /// compiled, so every instance shares one instance of it.
        /// </summary>
        private static Regex idRegEx = new Regex("^[a-zA-Z_][\\w.-]*$", RegexOptions.Compiled);

        /// <summary>
        /// Matches 13 to 15 characters, each of them a digit or a plus sign, over the whole string.
        /// </summary>
        private static Regex innRegEx = new Regex("^[\\d+]{13,15}$", RegexOptions.Compiled);

        /// <summary>
        /// Converts a context's explicit and typed members into taxonomy member objects and drops
        /// any other member kind. Scenario members take precedence: segment members are read only
        /// when the scenario is null or has no members. When neither has members, the result is an
        /// empty list, never null.
        /// </summary>
        private List<DimensionMember> GetMembersFromContext(Load.Instance.Context c)
        {
            List<DimensionMember> list = new List<DimensionMember>();
            if (c.Scenario != null && c.Scenario.DimensionMembers.Members.Count > 0)
            {
                foreach (Load.Instance.DimensionMember member in c.Scenario.DimensionMembers.Members)
                {
                    if (member is Load.Instance.ExplicitMember explicitMember)
                    {
                        list.Add(new DimensionExplicitMember(explicitMember.Dimension, explicitMember.Value));
                        continue;
                    }

                    if (member is Load.Instance.TypedMember typedMember)
                    {
                        list.Add(new DimensionTypedMember(typedMember.Dimension, typedMember.Value));
                    }
                }

                // Returning here keeps segment members out of the list whenever the scenario has
                // members.
                return list;
            }

            if (c.Entity != null && c.Entity.Segment != null && c.Entity.Segment.DimensionMembers.Members.Count > 0)
            {
                foreach (Load.Instance.DimensionMember member in c.Entity.Segment.DimensionMembers.Members)
                {
                    if (member is Load.Instance.ExplicitMember explicitMember)
                    {
                        list.Add(new DimensionExplicitMember(explicitMember.Dimension, explicitMember.Value));
                        continue;
                    }

                    if (member is Load.Instance.TypedMember typedMember)
                    {
                        list.Add(new DimensionTypedMember(typedMember.Dimension, typedMember.Value));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Removes a prefix from the local name and keeps the namespace, so "ns:Axis" becomes
        /// "Axis" in the same namespace, and a name without a colon is returned as it is. Only the
        /// part after the first colon is kept, so "a:b:c" becomes "b". Taxonomy lookups are made
        /// with the result.
        /// </summary>
        private XmlQualifiedName GetQnameWoPrefixFromMetric(XmlQualifiedName metric)
        {
            string[] array = metric.Name.Split(':');
            string name = metric.Name;
            if (array.Count() > 1)
            {
                name = array[1];
            }

            return new XmlQualifiedName(name, metric.Namespace);
        }

        /// <summary>
        /// Runs every test on the context and returns false when any of them fails. Each failure is
        /// also registered with the provider, except a context already flagged invalid, which only
        /// clears the flag. The tests do not short-circuit, so a single bad context can produce
        /// several messages.
        /// </summary>
        public bool Check(Load.Instance.Context context, IXbrlDataLoaderSourceFileRelation fileRelation, IXbrlDataLoaderInformationProvider informationProvider)
        {
            bool result = true;
            if (context.Invalid)
            {
                result = false;
            }

            if (string.IsNullOrEmpty(context.Id))
            {
                informationProvider.RegisterError("Каждый элемент контекста должен включать атрибут id.", fileRelation);
                result = false;
            }
            else if (context.Id.Length > 800)
            {
                informationProvider.RegisterError("Значение идентификатора контекста (атрибут id) превышает допустимую длину в 800 символов.", fileRelation);
                result = false;
            }

            // This test is separate from the length test above, so an id longer than 800
            // characters is still matched against the pattern and can produce two errors.
            if (!string.IsNullOrEmpty(context.Id) && !idRegEx.IsMatch(context.Id))
            {
                informationProvider.RegisterError("Содержание атрибута id должно соответствовать правилам присвоения идентификаторов по спецификации XML. Контекст " + context.Id, fileRelation);
                result = false;
            }

            // An Instant equal to DateTime.MinValue is taken to mean a duration period. The end
            // must then be strictly later than the start, so equal start and end dates fail.
            if (context.Period.Instant == DateTime.MinValue && context.Period.EndDate <= context.Period.StartDate)
            {
                informationProvider.RegisterError("Неверный контекст " + context.Id + ": Значение атрибута EndDate должно быть более поздним, чем значение StartDate.", fileRelation);
                result = false;
            }

            if (context.Entity == null)
            {
                informationProvider.RegisterError("Неверный контекст " + context.Id + ": Отсутствует обязательный элемент <entity>", fileRelation);
                result = false;
            }
            else
            {
                // The identifier value and the scheme are checked independently, so one identifier
                // can produce both errors.
                if (context.Entity.Identifier == null || string.IsNullOrEmpty(context.Entity.Identifier.Value))
                {
                    informationProvider.RegisterError("Неверный контекст " + context.Id + ": Элемент <entity> должен содержать элемент <identifier>", fileRelation);
                    result = false;
                }
                else if (!innRegEx.IsMatch(context.Entity.Identifier.Value))
                {
                    informationProvider.RegisterError("Неверный элемент <xbrli:identifier> контекста " + context.Id + ": В качестве идентификатора должен указываться ОГРН или ОГРНИП отчитывающейся организации. Элемент <identifier> должен быть токеном, который является допустимым идентификатором в пространстве имен, на которое ссылается атрибут scheme", fileRelation);
                    result = false;
                }

                if (context.Entity.Identifier == null || string.IsNullOrEmpty(context.Entity.Identifier.Scheme))
                {
                    informationProvider.RegisterError("Неверный элемент <xbrli:identifier> контекста " + context.Id + ": Атрибут scheme является обязательным и не может быть пустым", fileRelation);
                    result = false;
                }
                else if (!"http://www.cbr.ru".Equals(context.Entity.Identifier.Scheme))
                {
                    informationProvider.RegisterError("Неверный элемент <xbrli:identifier> контекста " + context.Id + ": Атрибут scheme элемента <xbrli:identifier> должен быть http://www.cbr.ru", fileRelation);
                    result = false;
                }
            }

            // Any segment member is an error by itself, whether or not a scenario is present.
            if (context.Entity != null && context.Entity.Segment != null && context.Entity.Segment.DimensionMembers.Members?.Count > 0)
            {
                informationProvider.RegisterError("Неверный контекст " + context.Id + ": Компоненты оси должны объявляться в дочернем для контекста элементе <xbrli:scenario>. Использование дочернего элемента контекста <xbrli:segment> не допускается. Необходимо, чтобы значение измерения в контексте в отчете XBRL содержалось именно в том значении атрибута xbrldt:contextElement дуги has-hypercube, которое определено таксономией, в противном случае гиперкуб не является валидным", fileRelation);
                result = false;
            }

            // A scenario element that is present but has no members is an error. A null scenario
            // is allowed.
            if (context.Scenario != null && context.Scenario.DimensionMembers.Members?.Count == 0)
            {
                informationProvider.RegisterError("Неверный контекст " + context.Id + ": Элемент scenario не должен быть пустым.", fileRelation);
                result = false;
            }

            // When both the scenario and the segment carry members, this error is added on top of
            // the segment error above.
            if (context.Scenario != null && context.Entity != null && context.Entity.Segment != null && (context.Scenario.DimensionMembers?.Members?.Count ?? 0) > 0 && (context.Entity.Segment.DimensionMembers.Members?.Count ?? 0) > 0)
            {
                informationProvider.RegisterError("Неверный контекст " + context.Id + ": указаны и segment и scenario.", fileRelation);
                result = false;
            }

            // Because GetMembersFromContext prefers the scenario, segment members are only tested
            // here when the scenario has none. Only explicit members are passed to the taxonomy's
            // default-member test.
            if (GetMembersFromContext(context).Where((DimensionMember m) => m is DimensionExplicitMember && informationProvider.Taxonomy.Dimensions.DefaultMembers.CheckMember(m.DimensionQname, (m as DimensionExplicitMember)?.Qname)).Any())
            {
                informationProvider.RegisterError("Неверный контекст " + context.Id + ": элемент измерения по умолчанию (default member) не должен быть указан. Дефолтные значения не должны появляться в отчете (xbrldie:DefaultValueUsedInInstanceError).", fileRelation);
                result = false;
            }

            // Looks up the dimension concept of each scenario member, then applies the
            // explicit-member or typed-member rules. Segment members are not looked up here.
            if (context.Scenario != null && (context?.Scenario?.DimensionMembers?.Members?.Count ?? 0) > 0)
            {
                foreach (Load.Instance.DimensionMember member in context?.Scenario?.DimensionMembers?.Members)
                {
                    IConcept concept = null;
                    // A lookup that throws is treated the same as a concept that was not found,
                    // and leads to the not-found error below.
                    try
                    {
                        concept = informationProvider.Taxonomy.GetConceptByQname(GetQnameWoPrefixFromMetric(member.Dimension));
                    }
                    catch (Exception)
                    {
                    }

                    // An explicit member needs a dimension in the dimensionItem substitution group
                    // with no typed domain reference, and a value that is namespaced and resolves
                    // to an item concept. All of these tests run, so one member can produce
                    // several errors.
                    if (member is Load.Instance.ExplicitMember explicitMember)
                    {
                        if (concept == null)
                        {
                            informationProvider.RegisterError($"Неверный контекст {context.Id}: измерениe {member.Dimension} не найдено в таксономии. Содержимое атрибута @dimension элемента xbrldi:explicitMember должно быть Qname элемента закрытого измерения, определенного в схеме таксономии, на основе которой подготовлен отчет XBRL. (xbrldie:ExplicitMemberNotExplicitDimensionError)", fileRelation);
                            result = false;
                        }
                        else
                        {
                            if (!"dimensionItem".Equals(concept?.SubstitutionGroup?.Name))
                            {
                                informationProvider.RegisterError($"Неверный контекст {context.Id}: некорректное значение атрибута dimension = {member.Dimension}. Содержимое атрибута @dimension элемента xbrldi:explicitMember должно быть Qname элемента закрытого измерения, определенного в схеме таксономии, на основе которой подготовлен отчет XBRL. (xbrldie:ExplicitMemberNotExplicitDimensionError)", fileRelation);
                                result = false;
                            }

                            if (!string.IsNullOrEmpty(concept.TypedDomainRef))
                            {
                                informationProvider.RegisterError($"Неверный контекст {context.Id}: некорректное значение атрибута dimension = {member.Dimension}. Указано значение открытой оси для элемента xbrldi:explicitMember. Содержимое атрибута @dimension элемента xbrldi:explicitMember должно быть Qname элемента закрытого измерения, определенного в схеме таксономии, на основе которой подготовлен отчет XBRL. (xbrldie:ExplicitMemberNotExplicitDimensionError)", fileRelation);
                                result = false;
                            }

                            // A value with no namespace is reported here, but the value is still
                            // looked up below.
                            if (string.IsNullOrEmpty(explicitMember.Value.Namespace))
                            {
                                informationProvider.RegisterError($"Неверный контекст {context.Id}: некорректное значение xbrldi:explicitMember = {explicitMember.Value}. Элемент измерения xbrldi:explicitMember должен быть XML элемент, чье содержимое должно быть Qname .", fileRelation);
                                result = false;
                            }

                            IConcept conceptByQname = null;
                            try
                            {
                                conceptByQname = informationProvider.Taxonomy.GetConceptByQname(GetQnameWoPrefixFromMetric(explicitMember.Value));
                            }
                            catch (Exception)
                            {
                            }

                            if (conceptByQname == null)
                            {
                                informationProvider.RegisterError($"Неверный контекст {context.Id}: элемент измерения xbrldi:explicitMember = {explicitMember.Value} не найден в таксономии. Содержимое элемента xbrldi:explicitMember должно быть Qname, определение которого должно быть найдено в схеме таксономии, на которую ссылается пространство имен Qname. (xbrldie:ExplicitMemberUndefinedQNameError).", fileRelation);
                                result = false;
                            }
                            else if (!"item".Equals(conceptByQname.SubstitutionGroup.Name))
                            {
                                informationProvider.RegisterError($"Неверный контекст {context.Id}: элемент измерения xbrldi:explicitMember = {explicitMember.Value} не ссылается на валидный элемент закрытого измерения, определенный в таксономии. Элемент закрытого измерения должен представлять собой Qname, содержащийся в элементе xbrldi:explicitMember. Данный элемент должен быть валидным элементом закрытого измерения.", fileRelation);
                                result = false;
                            }
                        }

                        // Skips the typed-member rules, which do not apply to an explicit member.
                        continue;
                    }

                    // Members that are neither explicit nor typed are ignored.
                    if (!(member is Load.Instance.TypedMember typed))
                    {
                        continue;
                    }

                    // For typed members, each of the first failures ends the member's checks with
                    // continue, because the later tests need the concept and its domain.
                    if (concept == null)
                    {
                        informationProvider.RegisterError($"Неверный контекст {context.Id}: измерениe {member.Dimension} не найдено в таксономии. Содержимое атрибута dimension элемента xbrldi:typedMember должно обращаться к QName объявления открытого измерения в таксономии, на основе которой подготовлен отчет XBRL (xbrldie:TypedMemberNotTypedDimensionError)", fileRelation);
                        result = false;
                        continue;
                    }

                    if (!"dimensionItem".Equals(concept.SubstitutionGroup.Name))
                    {
                        informationProvider.RegisterError($"Неверный контекст {context.Id}: некорректное значение атрибута dimension = {member.Dimension}. Содержимое атрибута dimension элемента xbrldi:typedMember должно обращаться к QName объявления открытого измерения в таксономии, на основе которой подготовлен отчет XBRL (xbrldie:TypedMemberNotTypedDimensionError)", fileRelation);
                        result = false;
                        continue;
                    }

                    if (string.IsNullOrEmpty(concept.TypedDomainRef))
                    {
                        informationProvider.RegisterError($"Неверный контекст {context.Id}: некорректное значение атрибута dimension = {member.Dimension}. Открытое измерение {member.Dimension} должно иметь значение xbrldt:typedDomainRef", fileRelation);
                        result = false;
                        continue;
                    }

                    // Resolves the typed domain reference to its first matching element. If that
                    // element is not a concept, concept2 is null, the Equals below is false, and
                    // the member is reported and skipped, so concept2 is non-null after this test.
                    IConcept concept2 = informationProvider.Taxonomy.GetElementByHref(concept.TypedDomainRef).FirstOrDefault() as IConcept;
                    // The prefix is stripped from the declared domain before it is compared with
                    // the concept's qualified name, so "p:Dom" matches a concept named "Dom" in
                    // the same namespace.
                    if (!GetQnameWoPrefixFromMetric(typed.Domain).Equals(concept2?.Qname))
                    {
                        informationProvider.RegisterError($"Неверный контекст {context.Id}: использование домена, который не прописан для открытой оси. " + $"Обнаружен: {typed.Domain}; ожидалось: {concept2?.Qname} " + "Содержимое открытого измерения должно быть элементом, на который указывает @xbrldt:typedDomainRef " + "открытого измерения, указанного в атрибуте @dimension элемента xbrldi:typedMember (xbrldie:IllegalTypedDimensionContentError)", fileRelation);
                        result = false;
                        continue;
                    }

                    // Exceeding the length limit does not skip the remaining value tests.
                    if (typed.Value?.Length > 4000)
                    {
                        informationProvider.RegisterError("Неверный контекст " + context.Id + ": Значение домена открытой оси (элемент, являющимся дочерним элементу xbrldi:typedMember) превышает допустимую длину в 4000 символов.", fileRelation);
                        result = false;
                    }

                    // When a concept has no restrictions, the result is null rather than false, so
                    // nothing is reported.
                    if (concept2.Restrictions?.Check(typed.Value) == false)
                    {
                        informationProvider.RegisterError($"Неверный контекст {context.Id}: Содержимое элемента открытой оси не соответствует ограничениям концепта: {concept2.Restrictions?.ErrorInfo}; Значение= {typed.Value}", fileRelation);
                        result = false;
                    }

                    // Integer values must fit Int32, so "3000000000" fails even though it is a
                    // whole number. Parsing uses the current culture.
                    if ("integer".Equals(concept2?.Type?.Name))
                    {
                        int intValue;
                        if (!int.TryParse(typed.Value, out intValue))
                        {
                            informationProvider.RegisterError($"Неверный контекст {context.Id}: Некорректное значение элемента открытой оси. Содержимое элемента открытой оси не соответствует типу: {concept2?.Type}; Значение= {typed.Value}", fileRelation);
                            result = false;
                        }
                    }
                    else if ("date".Equals(concept2?.Type?.Name) && !DateTime.TryParseExact(typed.Value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var _))
                    {
                        informationProvider.RegisterError($"Неверный контекст {context.Id}: Некорректное значение элемента открытой оси. Содержимое элемента открытой оси не соответствует типу: {concept2?.Type}; Значение= {typed.Value}", fileRelation);
                        result = false;
                    }
                }
            }

            // Collects members from both the scenario and the segment, so a dimension that appears
            // in each of them also counts as repeated.
            List<Load.Instance.DimensionMember> list = new List<Load.Instance.DimensionMember>();
            if ((context?.Scenario?.DimensionMembers.Members?.Count ?? 0) > 0)
            {
                list.AddRange(context?.Scenario?.DimensionMembers.Members);
            }

            if ((context?.Entity?.Segment?.DimensionMembers.Members?.Count ?? 0) > 0)
            {
                list.AddRange(context?.Entity?.Segment?.DimensionMembers.Members);
            }

            // Groups members by XmlQualifiedName, which compares name and namespace. The raw
            // dimension names are used here, not the prefix-stripped ones. One error is registered
            // however many dimensions repeat.
            if (list.Count > 0 && list.GroupBy((Load.Instance.DimensionMember m) => m.Dimension).Where((IGrouping<XmlQualifiedName, Load.Instance.DimensionMember> md) => md.Count() > 1).Select((IGrouping<XmlQualifiedName, Load.Instance.DimensionMember> md) => md.Key)
                .Any())
            {
                informationProvider.RegisterError("Дублирование оси в контексте " + context.Id + ". Контекст не должен содержать больше чем одно значение для каждого измерения (xbrldie:RepeatedDimensionInInstanceError)", fileRelation);
                result = false;
            }

            return result;
        }
    }
}
