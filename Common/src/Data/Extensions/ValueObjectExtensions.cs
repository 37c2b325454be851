using Common.Data.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Extensions;

/// <summary>
/// Class ValueObject.
/// </summary>
public static class ValueObjectExtensions
{
    /// <summary>
    /// Determines whether the specified value object is valid.
    /// </summary>
    /// <param name="valueObject">The value object.</param>
    /// <returns><c>true</c> if the specified value object is valid; otherwise, <c>false</c>.</returns>
    public static bool IsValid(this ValueObject valueObject)
    {
        ValidationContext validationContext = new(valueObject);
        List<ValidationResult> validationResults = new();
        // Checks all attributes on the value object. Only the overall verdict is kept.
        return Validator.TryValidateObject(valueObject, validationContext, validationResults, true);
    }

    /// <summary>
    /// Validates the specified value object.
    /// </summary>
    /// <param name="valueObject">The value object.</param>
    /// <returns>A list of ValidationResults.</returns>
    public static List<ValidationResult> Validate(this ValueObject valueObject)
    {
        ValidationContext validationContext = new(valueObject);
        List<ValidationResult> validationResults = new();
        // Returns an empty list when valid. Members holding nested objects are not validated
        // recursively.
        Validator.TryValidateObject(valueObject, validationContext, validationResults, true);
        return validationResults;
    }
}
