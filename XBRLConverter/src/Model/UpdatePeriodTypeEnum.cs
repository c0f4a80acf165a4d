/*
 * Update periodicities, numbered implicitly from 0 (OneDay) to 5 (Annually), each carrying a
 * Russian display label in a System.ComponentModel DescriptionAttribute.
 */
using System.ComponentModel;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Периодичность обновления
    /// </summary>
    public enum UpdatePeriodTypeEnum
    {
        [Description("Один день")]
        OneDay,

        [Description("Ежедневно")]
        EveryDay,

        [Description("Еженедельно")]
        EveryWeek,

        [Description("Ежемесячно")]
        EveryMonth,

        [Description("Ежеквартально")]
        Quarterly,

        [Description("Ежегодно")]
        Annually
    }
}
