/*
 * Lists period units from day to year, numbered 1 to 4 in increasing length, each with a French
 * Description label.
 */
using System.ComponentModel;


namespace TontinardDtos
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PeriodTyp
    {

        [Description("Jour(s)")]
        DAY = 1,

        [Description("Semaine (s)")]
        WEEK = 2,

        [Description("Mois")]
        MONTH = 3,

        [Description("An(s)")]
        YEAR = 4

    }

}
