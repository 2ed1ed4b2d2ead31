// A prize box on the board and the loot table it opens into (FWorld.SpawnPrizeBox)
public class FPrizeBox
{
    public FItem Box;
    public string LootTable;
    public int SpawnedInRound;
}
