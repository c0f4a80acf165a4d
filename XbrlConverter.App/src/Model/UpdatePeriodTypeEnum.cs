/*
 * Update periods numbered 0 to 5, from one day to yearly; each Description attribute holds the
 * Russian text for that value, and OneDay, as value 0, is the default.
 */
using System.ComponentModel;

namespace XbrlConverter.Model;

public enum UpdatePeriodTypeEnum
{
    [Description("Один день")]
    OneDay = 0,

    [Description("Ежедневно")]
    EveryDay = 1,

    [Description("Еженедельно")]
    EveryWeek = 2,

    [Description("Ежемесячно")]
    EveryMonth = 3,

    [Description("Ежеквартально")]
    Quarterly = 4,

    [Description("Ежегодно")]
    Annually = 5
}
