namespace Common;

using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Class EnumAbbreviationAttribute.
/// </summary>
/// <seealso cref="System.Attribute" />
[AttributeUsage(AttributeTargets.Field)]
public sealed class EnumAbbreviationAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumAbbreviationAttribute" /> class.
    /// </summary>
    /// <param name="abbreviation">The abbreviation.</param>
    public EnumAbbreviationAttribute(string abbreviation)
    {
        this.Abbreviation = abbreviation;
    }

    /// <summary>
    /// Returns the first member whose abbreviation matches newValue, ignoring case under the
    /// invariant culture, or null when none matches. Every member must carry the attribute, because
    /// FromMember throws for one that lacks it.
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
    /// Gets the abbreviation from a member name.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>System.String.</returns>
    /// <remarks>Do not use this method when the member attribute property has an arbitrary value since it won't find it.  Use FromType instead.</remarks>
    public static string FromMember(object o)
    {
        // Looks up the field named by ToString, so a value with no named member, such as an
        // undefined number, gives an empty array and indexing [0] throws.
        var type = o.GetType().GetMember(o.ToString()!)[0];
        // Also throws IndexOutOfRangeException when the field has no abbreviation attribute.
        var attribute = (EnumAbbreviationAttribute)type.GetCustomAttributes(typeof(EnumAbbreviationAttribute), false)[0];

        return attribute.Abbreviation;
    }

    /// <summary>
    /// Gets the abbreviation from the type.
    /// </summary>
    /// <param name="o">The enum object.</param>
    /// <returns>System.String.</returns>
    /// <remarks>This is the preferred method to use to get the abbreviation for a enum as the value could have been generated and not pre-defined.</remarks>
    public static string FromType(object o)
    {
        // The attribute sits on the enum's fields, so the field of the value is read; a generated
        // value that no field holds has none.
        var attribute = (EnumAbbreviationAttribute?)o.GetType().GetField(o.ToString()!)?.GetCustomAttribute(typeof(EnumAbbreviationAttribute), false);

        return attribute?.Abbreviation ?? string.Empty;
    }

    public string Abbreviation { get; set; } = string.Empty;
}
