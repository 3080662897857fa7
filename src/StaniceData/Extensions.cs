/*
 * Adds a Description() extension for enum values that returns the DescriptionAttribute text of the
 * matching enum field.
 */
using System;
using System.ComponentModel;

namespace SolviTec.StaniceData
{
    public static class Extensions
    {
        public static string Description(this Enum @enum)
        {
            string result = string.Empty;

            foreach (var field in @enum.GetType().GetFields())
            {
                // Field names are compared to ToString() ignoring case, and a value with no
                // decorated field gives an empty string.
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute desc && field.Name.Equals(@enum.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    result = desc.Description;
                    break;
                }
            }
            return result;
        }
    }
}
