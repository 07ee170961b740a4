/*
 * Type converter for enums that turns a value into the text of its Description attribute and falls
 * back to the member name when there is none; it is applied by naming this class in a
 * TypeConverter attribute on the enum.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace TontinardDtos
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // GetField finds a field only for a single defined member, so an undefined
                    // number or a combination of flags gives null, and the method then returns an
                    // empty string.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        return ((attributes.Length > 0) && (!String.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }
                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
