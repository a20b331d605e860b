// Replacement for the HSUtils library, which is not available: the StringValue text of enum
// members, as the callers in QuaveNia read it.
using System;
using System.Reflection;

namespace HSUtils
{
    /// <summary>
    /// Gives an enum member a display text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringValueAttribute"/> class.
        /// </summary>
        /// <param name="value">The display text.</param>
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the display text.
        /// </summary>
        public string Value { get; }
    }

    /// <summary>
    /// Reads the StringValue text of enum members.
    /// </summary>
    public static class StringValueExtensions
    {
        /// <summary>
        /// Returns the StringValue text of the member that value names.
        /// </summary>
        /// <param name="value">The enum value.</param>
        /// <returns>the text, or an empty string when the value names no member or the member has no StringValue</returns>
        public static string ToStringValue(this Enum value)
        {
            string name = Enum.GetName(value.GetType(), value);

            if (name == null)
            {
                return string.Empty;
            }

            StringValueAttribute attribute = value.GetType().GetField(name).GetCustomAttribute<StringValueAttribute>();

            return attribute == null ? string.Empty : attribute.Value;
        }
    }
}
