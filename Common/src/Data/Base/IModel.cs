namespace Common.Data.Base;

/// <summary>
/// Marks a model whose validation attributes IModelExtensions checks.
/// </summary>
public interface IModel {
}
