/// <summary>
/// A saved snapshot of the world: its state, the round, match and unlock counters, the random
/// generator's state and the per-abstract-type counts. Apply passes the whole snapshot to
/// FApp.World.ApplyState, so FApp.World must be set.
/// </summary>
public class FStateWorld : FState
{
	public FWorld.States State { get; set; }
	public int NumberRounds { get; set; }
	public int NumberTrains { get; set; }
	public int NumberItemsMatched { get; set; }
	public int NumberMatches { get; set; }
	public int NumberItemsUnlocked { get; set; }
	public int NumberManualPowers { get; set; }
	public uint[] RandomState { get; set; }
	public int[] AbstractItemCounts { get; set; }
	public int[] AbstractTrainCounts { get; set; }
	public int[] AbstractSpawnCounts { get; set; }
	public int[] AbstractKillCounts { get; set; }
	public int[] AbstractActiveCounts { get; set; }

	//------------------------------------------------------
	//------------------------------------------------------
	public override void Apply()
	{
		FApp.World.ApplyState(this);
	}
}
