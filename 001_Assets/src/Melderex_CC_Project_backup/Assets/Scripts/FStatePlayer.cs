/// <summary>
/// A player's saved snapshot. Apply hands it to the world's player with the same PlayerID, and does
/// nothing when there is no such player.
/// </summary>
public class FStatePlayer : FState
{
	public int PlayerID { get; set; }
	public int Score { get; set; }
	public FResourceBucket Resources { get; set; }

	//------------------------------------------------------
	//------------------------------------------------------
	public override void Apply()
	{
		FPlayer player = FApp.World.GetPlayer(PlayerID);
		if (player != null) player.ApplyState(this);
	}
}
