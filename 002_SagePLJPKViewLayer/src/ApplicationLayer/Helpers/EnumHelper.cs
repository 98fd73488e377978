using System;

namespace Sage.PL.JPK.ApplicationLayer.Helpers
{
    /// <summary>Display text of an enum value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }

    public static class EnumHelper
    {
        /// <summary>The value's StringValue text, or its name when it has none.</summary>
        public static string GetStringValue(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute));
            return attribute != null ? attribute.Value : value.ToString();
        }
    }
}
