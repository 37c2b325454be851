using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace Core.Metrology.Engine.Messages;

/// <summary>
/// Notification from the UI that the indicator device configuration has been modified.
/// </summary>
[ExcludeFromCodeCoverage]
public class DeviceConfigurationUpdate : IRequest<bool>
{
}
