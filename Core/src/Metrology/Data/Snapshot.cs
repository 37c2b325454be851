using Data;

namespace Core.Metrology.Data;

/// <summary>
/// This is the implementation of the Snapshot interface for the system.
/// </summary>
public record Snapshot
{
	/// <summary>
	/// This is the standard Snapshot constructor.
	/// </summary>
	/// <param name="obtained"></param>
	/// <param name="scale"></param>
	/// <param name="mode"></param>
	/// <param name="status"></param>
	/// <param name="weight"></param>
	/// <exception cref="ArgumentNullException"></exception>
	public Snapshot(DateTime obtained, Scale scale, SnapshotMode mode, SnapshotStatus status, Weight weight)
	{
		Obtained = obtained;
		Mode = mode;
		Status = status;
		// A weight is mandatory, so even an invalid snapshot carries a weight object.
		Weight = weight ?? throw new ArgumentNullException(nameof(weight));

		// Only the scale's ids and name are kept, so the snapshot holds no reference to the Scale.
		IndicatorId = scale.IndicatorId;
		ScaleId = scale.Id;
		ScaleName = scale.Name;
	}

	/// <summary>
	/// This is the standard Snapshot constructor.
	/// </summary>
	/// <param name="obtained"></param>
	/// <param name="indicatorId"></param>
	/// <param name="scaleId"></param>
	/// <param name="scaleName"></param>
	/// <param name="mode"></param>
	/// <param name="status"></param>
	/// <param name="weight"></param>
	/// <exception cref="ArgumentNullException"></exception>
	protected Snapshot(DateTime obtained, int indicatorId, int scaleId, string scaleName, SnapshotMode mode, SnapshotStatus status, Weight weight)
	{
		// This constructor rebuilds a snapshot from stored ids when no Scale object is available,
		// as InvalidFromExisting does.
		Obtained = obtained;
		Mode = mode;
		Status = status;
		Weight = weight ?? throw new ArgumentNullException(nameof(weight));

		IndicatorId = indicatorId;
		ScaleId = scaleId;
		ScaleName = scaleName;
	}


	/// <summary>
	/// This creates an invalid weight.
	/// </summary>
	public static Snapshot Invalid(DateTime obtained, Scale scale)
	{
		// An invalid reading has weight 0, Unknown units and Gross mode. Callers must therefore
		// test Status, not the weight value.
		return new Snapshot(obtained, scale, SnapshotMode.Gross, SnapshotStatus.Invalid, new Weight
		{
			Value = 0,
			Units = WeightUnit.Unknown
		});
	}

	/// <summary>
	/// This creates an invalid weight.
	/// </summary>
	public static Snapshot InvalidFromExisting(Snapshot existing)
	{
		// The time, scale, mode and weight are kept and only the status changes. IsManual and
		// WaitingForTransactionReset fall back to false.
		return new Snapshot(existing.Obtained, existing.IndicatorId, existing.ScaleId, existing.ScaleName, existing.Mode, SnapshotStatus.Invalid, existing.Weight);
	}

	/// <summary>
	/// This is used to indicate if the snapshot is valid.
	/// </summary>
	/// <param name="snapshot"></param>
	/// <returns></returns>
	/// <remarks>
	/// There are multiple cases where a snapshot is valid:
	/// 
	/// 1. Stable = valid
	/// 2. COZ = valid, COZ is stated
	/// 3. Motion = valid, but flagged with MOTION
	/// 
	/// No other status is valid.
	/// </remarks>
	public static bool IsValid(Snapshot snapshot)
	{
		// Stable, motion and center-of-zero readings count as valid. Invalid, Overload and any
		// other status do not.
		return snapshot.Status == SnapshotStatus.CenterOfZero ||
				snapshot.Status == SnapshotStatus.Motion ||
				snapshot.Status == SnapshotStatus.Valid;
	}

	public override string ToString()
	{
		return $"{ScaleName}: {Weight} {Mode} {Status}";
	}

	public int IndicatorId { get; init; }

	public bool IsManual { get; init; }

	public SnapshotMode Mode { get; init; }

	public DateTime Obtained { get; init; }

	public int ScaleId { get; init; }

	public string ScaleName { get; init; }

	public SnapshotStatus Status { get; init; }

	public bool WaitingForTransactionReset { get; init; }

	public Weight Weight { get; init; }
}
