/*
 * Names three data actions: create, modify and delete. They are numbered from 1, so the default
 * value 0 matches no member.
 */
using System.ComponentModel;

namespace TontinardDtos
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum CrudAction
    {

        [Description("Insertion")]
        CREATE = 1,
        [Description("Modification")]
        MODIFY = 2,
        [Description("Suppression ")]
        DELETE = 3,
    }
}
