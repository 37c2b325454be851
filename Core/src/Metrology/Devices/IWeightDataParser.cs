/*
 * Declares a parser that turns a raw device string into a Snapshot for a Scale.
 */
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices;

public interface IWeightDataParser
{
    Snapshot Parse(string fromDevice, Scale scale);
}
