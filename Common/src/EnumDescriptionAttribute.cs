namespace Common;

using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Applied to enum fields to attach readable text, looked up in both directions by FromMember and
/// FindEnumValue.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class EnumDescriptionAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumDescriptionAttribute" /> class.
    /// </summary>
    /// <param name="description">The description.</param>
    public EnumDescriptionAttribute(string description)
    {
        this.Description = description;
    }

    /// <summary>
    /// Case-insensitive invariant match on the description. Returns null when nothing matches, and
    /// throws if any member lacks the attribute.
    /// </summary>
    public static object? FindEnumValue(string newValue, Type enumType)
    {
        object? tempValue = null;
        foreach (string name in Enum.GetNames(enumType))
        {
            object? o = Enum.Parse(enumType, name, true);
            if (string.Compare((FromMember(o)), newValue, true, CultureInfo.InvariantCulture) == 0)
            {
                tempValue = o;
                break;
            }
        }
        return tempValue;
    }

    /// <summary>
    /// Gets the description from a member name.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>System.String.</returns>
    /// <remarks>Do not use this method when the member attribute property has an arbitrary value since it won't find it.  Use FromType instead.</remarks>
    public static string FromMember(object o)
    {
        // Values without a named member, or fields without the attribute, make the [0] index
        // throw.
        var type = o.GetType().GetMember(o.ToString()!)[0];
        var attribute = (EnumDescriptionAttribute)type.GetCustomAttributes(typeof(EnumDescriptionAttribute), false)[0];

        return attribute.Description;
    }

    /// <summary>
    /// Gets the description from the type.
    /// </summary>
    /// <param name="o">The enum object.</param>
    /// <returns>System.String.</returns>
    /// <remarks>This is the preferred method to use to get the description for a enum as the value could have been generated and not pre-defined.</remarks>
    public static string FromType(object o)
    {
        // The attribute sits on the enum's fields, so the field of the value is read; a generated
        // value that no field holds has none.
        var attribute = (EnumDescriptionAttribute?)o.GetType().GetField(o.ToString()!)?.GetCustomAttribute(typeof(EnumDescriptionAttribute), false);

        return attribute?.Description ?? string.Empty;
    }

    public string Description { get; set; } = string.Empty;
}
