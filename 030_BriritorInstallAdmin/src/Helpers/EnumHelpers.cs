/*
 * Extension method that returns the text of an enum value's DescriptionAttribute, or the value's
 * name when the member has none; it finds the member by reflection, using the name from ToString.
 */
using System.Linq;
using System.Reflection;

namespace Briritor.Install.Admin.Helpers
{
    static class EnumHelpers
    {
        public static string GetDescription(this System.Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            System.ComponentModel.DescriptionAttribute[] attributes =
                field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false) as System.ComponentModel.DescriptionAttribute[];

            return attributes != null && attributes.Any()
                ? attributes.First().Description
                : value.ToString();
        }
    }
}
