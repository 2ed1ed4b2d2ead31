// A perk a level map makes the player take: <PerkForce Name PopupTitle PopupDetails> (FWorld.InitializeXml)
public class FPerkForceEntry
{
	public string	Name { get; set; }
	public string	PopupTitle { get; set; }
	public string	PopupDetails { get; set; }
}
