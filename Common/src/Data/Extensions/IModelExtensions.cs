using Common.Data.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Extensions;

/// <summary>
/// Class IModel.
/// </summary>
public static class IModelExtensions
{
    /// <summary>
    /// Determines whether the specified model is valid.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns><c>true</c> if the specified model is valid; otherwise, <c>false</c>.</returns>
    public static bool IsValid(this IModel model)
    {
        ValidationContext validationContext = new(model);
        List<ValidationResult> validationResults = new();
        // Validates every attribute on the model, not only Required. The individual messages are
        // discarded.
        return Validator.TryValidateObject(model, validationContext, validationResults, true);
    }

    /// <summary>
    /// Validates the specified model.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>The collection of validation errors.</returns>
    public static List<ValidationResult> Validate(this IModel model)
    {
        ValidationContext validationContext = new(model);
        List<ValidationResult> validationResults = new();
        // Returns an empty list when the model is valid. Nested objects are not validated
        // recursively.
        Validator.TryValidateObject(model, validationContext, validationResults, true);
        return validationResults;
    }
}
