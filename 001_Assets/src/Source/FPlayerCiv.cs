/// <summary>
/// The player's lasting bonuses across levels, raised by upgrades (FUpgradeEffectPlayerCivProperty sets
/// these properties by name) and by PlayerCiv IAP packs.
/// </summary>
public class FPlayerCiv
{
  public FPlayerCiv()
  {
    Init();
  }

  public float BaseMatchResourceMultiplier { get; set; }
  public float FourMatchResourceMultiplier { get; set; }
  public float FiveMatchResourceMultiplier { get; set; }
  public float GoldMultiplier { get; set; }
  public int MaximumPower { get; set; }
  public int NumberOfExtraTurns { get; set; }
  public int StartGameWithAPower { get; set; }

  public void Init()
  {
    BaseMatchResourceMultiplier = 1.0f;
    FourMatchResourceMultiplier = 1.0f;
    FiveMatchResourceMultiplier = 1.0f;
    GoldMultiplier = 1.0f;
    MaximumPower = 3;
    NumberOfExtraTurns = 0;
    StartGameWithAPower = 0;
  }
}
