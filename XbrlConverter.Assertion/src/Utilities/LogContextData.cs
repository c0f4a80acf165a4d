/*
 * Copies the id, period and dimensions of an Instance.Context into plain fields and renders them
 * as text. LoadData sets the id and dates, then clears ContextAxis and refills it from the segment
 * and scenario elements through LoadDimensionsFromSource. ToString combines the period text with
 * GetDimensionsDescription, while GetTimeAsSimpleString gives only the dates. Dates are printed as
 * dd.MM.yyyy, and axis lines are separated by CRLF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using XbrlConverter.Assertion.Instance;

namespace XbrlConverter.Assertion.Utilities
{

    /// <summary>
    /// Данные о контексте
    /// </summary>
    [Serializable]
    public class LogContextData
    {
        /// <summary>
        /// ID контекста
        /// </summary>
        public string ContextRefName { get; set; }
        /// <summary>
        /// Дата начала периода или мгновенная дата
        /// </summary>
        public DateTime? FirstDate { get; set; }
        /// <summary>
        /// Конечная дта периода
        /// </summary>
        public DateTime? SecondDate { get; set; }
        /// <summary>
        /// Дополнительные данные из элемента explicitMember
        /// </summary>
        public List<LogContextDimensionData> ContextAxis { get; } //дополнительные данные из элемента explicitMember

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public LogContextData()
        {
            ContextAxis = new List<LogContextDimensionData>();
        }

        /// <summary>
        /// Загрузка данных из объекта Context
        /// </summary>
        /// <param name="context">контекст, из которого следует загружить данные</param>
        public void LoadData(Instance.Context context)
        {
            // A null context leaves every field as it was, including axes from an earlier load.
            if (context == null)
            {
                return;
            }
            ContextRefName = context.Id;
            // For an instant the single date goes into FirstDate and SecondDate is reset to null.
            // ToString and GetTimeAsSimpleString check SecondDate for null to print one date
            // instead of a range.
            if (context.IsInstantPeriod)
            {
                FirstDate = context.InstantDate;
                SecondDate = null;
            }
            else //Дата начала и дата окончания
            {
                FirstDate = context.PeriodStartDate;
                SecondDate = context.PeriodEndDate;
            }

            //Данные об осях
            ContextAxis.Clear();
            // Segment dimensions are loaded before scenario dimensions, so they come first in the
            // axis list and in the description.
            if (context.SegmentElement != null)
            {
                LoadDimensionsFromSource(context.SegmentElement);
            }
            if (context.ScenarioElement != null)
            {
                LoadDimensionsFromSource(context.ScenarioElement);
            }
        }

        /// <summary>
        /// Загрузка данных о используемых измерениях из элемента segment или scenario
        /// </summary>
        private void LoadDimensionsFromSource(XElement source)
        {
            foreach (XElement node in source.Elements())
            {
                if (node.Name.LocalName.Equals("explicitMember"))
                {
                    // The dimension attribute and the member text are both split on ':' as prefix
                    // and local name. For example, "ns:Axis" gives ["ns", "Axis"]. The prefix is
                    // resolved against the namespaces in scope on the segment or scenario element.
                    string[] dimension = node.GetAttributeValue("dimension").Split(':');
                    string[] values = node.Value.Split(':');
                    var itemData = new LogContextDimensionData
                    {
                        AxisType = "explicitMember"
                    };
                    itemData.AxisConcept.ConceptNamespace = source.GetNamespaceOfPrefix(dimension[0]).NamespaceName;
                    itemData.AxisConcept.ConceptName = dimension[1];
                    itemData.AxisCoordinate.ConceptNamespace = source.GetNamespaceOfPrefix(values[0]).NamespaceName;
                    itemData.AxisCoordinate.ConceptName = values[1];
                    ContextAxis.Add(itemData);
                }
                else if (node.Name.LocalName.Equals("typedMember"))
                {
                    //Тут может быть любое сколь угодно сложное содержание, я ожидаю, что это что-то вроде <s2gd:Emitents.SegmentDim.Emitent.Name contextRef="i_acc_s2.1006-2D_360826">Наименование</s2gd:Emitents.SegmentDim.Emitent.Name>
                    //Заброшу "как есть"
                    var itemData = new LogContextDimensionData();
                    // A typed member has a QName only for its dimension. Its coordinate is
                    // arbitrary content, so only its text is kept, in AxisCoordinate.Label.
                    string[] dimension = node.GetAttributeValue("dimension").Split(':');
                    itemData.AxisType = "typedMember";
                    itemData.AxisConcept.ConceptNamespace = source.GetNamespaceOfPrefix(dimension[0]).NamespaceName;
                    itemData.AxisConcept.ConceptName = dimension[1];
                    // Each child overwrites Label, so only the text of the last child element
                    // remains. For children "A" then "B", Label is "B".
                    foreach (XElement child in node.Elements())
                    {
                        itemData.AxisCoordinate.Label = child.Value;
                    }
                    ContextAxis.Add(itemData);
                }
            }
        }


        /// <summary>
        /// Строковое представление контекста
        /// </summary>
        public override string ToString()
        {
            string result = "";
            // The date part stays empty when FirstDate is null, even if SecondDate has a value.
            // For an instant the result is "На " plus the date. For a period it is "За период "
            // plus start-end.
            if (FirstDate != null)
            {
                if (SecondDate != null)
                {
                    result = "За период " + ((DateTime)FirstDate).ToString("dd.MM.yyyy") + "-" + ((DateTime)SecondDate).ToString("dd.MM.yyyy");
                }
                else
                {
                    result = "На " + ((DateTime)FirstDate).ToString("dd.MM.yyyy");
                }
            }
            // Axis lines follow a CRLF. If there are no dates, the result therefore starts with
            // that CRLF.
            if (0 < ContextAxis.Count)
            {
                return result = result + "\r\n" + GetDimensionsDescription();
            }
            return result;
        }


        /// <summary>
        /// Строковое представление времени контекста (без данных о классификаторах)
        /// </summary>
        public string GetTimeAsSimpleString()
        {
            string result = "";
            if (FirstDate != null)
            {
                // Here SecondDate is printed even without FirstDate, which gives a result that
                // begins with "-".
                result = ((DateTime)FirstDate).ToString("dd.MM.yyyy");
            }
            if (SecondDate != null)
            {
                result = result + "-" + ((DateTime)SecondDate).ToString("dd.MM.yyyy");
            }
            return result;
        }

        /// <summary>
        /// Строковое представление измерений
        /// </summary>
        public string GetDimensionsDescription()
        {
            // With no axes the result is an empty string.
            if (0 < ContextAxis.Count)
            {
                StringBuilder rows = new StringBuilder();
                // The loop stops one short of the end so that the last axis can be appended
                // without a trailing CRLF. Two axes give "Axis1: Member1\r\nAxis2: Member2".
                for (int i = 0; i < ContextAxis.Count - 1; i++)
                {
                    var item = ContextAxis[i];
                    // The axis name is chosen in order: Label, then ConceptName, then ConceptId.
                    rows.Append(((!String.IsNullOrEmpty(item.AxisConcept.Label))
                        ? item.AxisConcept.Label
                        : (!String.IsNullOrEmpty(item.AxisConcept.ConceptName)
                            ? item.AxisConcept.ConceptName
                            : item.AxisConcept.ConceptId)) + ": ");
                    // The coordinate uses its Label, which holds the text for typed members, and
                    // falls back to ConceptName.
                    rows.Append(((!String.IsNullOrEmpty(item.AxisCoordinate.Label))
                                ? item.AxisCoordinate.Label
                                : item.AxisCoordinate.ConceptName) + "\r\n");
                }

                //Последнюю строку без \r\n
                var lastItem = ContextAxis[ContextAxis.Count - 1];
                rows.Append(((!String.IsNullOrEmpty(lastItem.AxisConcept.Label))
                            ? lastItem.AxisConcept.Label
                            : (!String.IsNullOrEmpty(lastItem.AxisConcept.ConceptName)
                                ? lastItem.AxisConcept.ConceptName
                                : lastItem.AxisConcept.ConceptId)) + ": ");
                rows.Append((!String.IsNullOrEmpty(lastItem.AxisCoordinate.Label))
                            ? lastItem.AxisCoordinate.Label
                            : lastItem.AxisCoordinate.ConceptName);

                return rows.ToString();
            }
            return "";
        }
    }
}
