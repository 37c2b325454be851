/*
 * Declares a formatter that renders a Snapshot as a string for output.
 */
using Core.Metrology.Data;

namespace Core.Metrology.RemoteDisplay;

public interface IStreamFormatter
{
    string Format(Snapshot snapshot);
}
