using System.ComponentModel;

namespace TontinardDtos
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TransferTyp
    {
        [Description("Versement")]
        I = 1,

        [Description("Retrait")]
        O = 2,
    }

}
