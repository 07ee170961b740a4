/*
 * Enumerates three distribution rules. Each carries a French Description: by member assets in the
 * funds concerned when a loan was made, by member assets in all funds, or in equal parts.
 */
using System.ComponentModel;

namespace TontinardDtos
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum CalanderYearReportConfig
    {
        [Description("Proportionnel aux actifs des membres dans les fonds concernés au moment du prêt")]
        PROPORTIONAL_TO_MEMBER_ASSETS_RELETED_FONDS_ON_TIME = 1,

        [Description("Proportionnel aux actifs des membres dans tous les fonds")]
        PROPORTIONAL_TO_MEMBER_ASSETS_IN_ALL_FOND_ON_TIME = 2,

        [Description("À parts égales à tous les membres")]
        SAME_AMOUNT_TO_ALL_MEMBER = 3,
    }
}
