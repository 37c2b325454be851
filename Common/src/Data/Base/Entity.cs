using System.ComponentModel.DataAnnotations;

namespace Common.Data.Base;

/// <summary>
/// Non-generic Entity.
/// </summary>
public abstract class Entity : ITransientEntity
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is transient entity.
    /// </summary>
    /// <value><c>true</c> if this instance is transient entity; otherwise, <c>false</c>.</value>
    public bool IsTransientEntity
    {
        // Transient means not yet persisted, decided only by Id being 0.
        get { return IsTransientImpl(this); }
    }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>The version.</value>
    [Timestamp]
    public byte[] Version { get; set; }

    /// <summary>
    /// Determines whether the specified Object is transient.
    /// </summary>
    /// <param name="obj">The <see cref="Entity" /> object.</param>
    /// <returns><c>true</c> if Entity is transient; otherwise, <c>false</c>.</returns>
    private bool IsTransientImpl(Entity obj)
    {
        // The argument is always this instance here, so only Id decides the result.
        return
            obj != null && Id == 0;
    }
}
