using Common.Data.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Extensions
{
    /// <summary>
    /// Entity class.
    /// </summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns><c>true</c> if the specified entity is valid; otherwise, <c>false</c>.</returns>
        public static bool IsValid(this Entity entity)
        {
            ValidationContext validationContext = new(entity);
            List<ValidationResult> validationResults = new();
            // Passing true checks every validation attribute, not only Required. The result list
            // is discarded and only the verdict is returned.
            return Validator.TryValidateObject(entity, validationContext, validationResults, true);
        }

        /// <summary>
        /// Validates the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>A list of ValidationResults.</returns>
        public static List<ValidationResult> Validate(this Entity entity)
        {
            ValidationContext validationContext = new(entity);
            List<ValidationResult> validationResults = new();
            // An empty list means valid. Properties holding nested objects or collections are not
            // validated recursively.
            Validator.TryValidateObject(entity, validationContext, validationResults, true);
            return validationResults;
        }
    }
}
