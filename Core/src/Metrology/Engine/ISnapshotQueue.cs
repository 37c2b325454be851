/*
 * Declares a snapshot store addressed by indicator and scale ids that supports adding, listing,
 * clearing, current lookup and inhibiting a scale until reset.
 */
using System.Collections.Generic;
using Core.Metrology.Data;

namespace Core.Metrology.Engine;

public interface ISnapshotQueue
{
    void Add(Snapshot snapshot);
    IEnumerable<Snapshot> All();
    void Clear();
    Snapshot GetCurrentSnapshot(int indicatorId, int scaleId);
    void InhibitScaleUntilReset(int indicatorId, int scaleId);
}
