using Microsoft.AspNetCore.Identity;

namespace Data;

/// <summary>
/// An account of the application.
/// </summary>
public class ApplicationUser : IdentityUser
{
}
