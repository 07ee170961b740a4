/*
 * Categories of a round's cashflow entry, numbered 1 to 5: contribution, interest on a purchase,
 * purchase of the tontine, beneficiary, and failure, each labelled in French.
 */
using System.ComponentModel;

namespace TontinardDtos
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TontineCashflowType
    {
        [Description("Cotisation")]
        COTISATION = 1,

        [Description("Interêt sur l'âchat")]
        INTERET_VENTE = 2,

        [Description("Achat de la tontine")]
        VENTE_TONTINE = 3,

        [Description("Beneficaire de la tontine")]
        BENEFICAIRE = 4,

        [Description("A échoué la tontine")]
        ECHEC_TONTINE = 5

    }
}
