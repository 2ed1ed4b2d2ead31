/*
 * Builds a multi-line, localized score breakdown from counters the caller sets. GetReason adds a
 * line for each positive counter, then an OtherPoints line for any gap up to expectedScore, and a
 * total line when more than one line was produced.
 */
using System.Collections.Generic;


/// <summary>
/// Keeps track of the various sources of score accumulation.
/// Very similar to FEncounterReward, but without any randomness
/// </summary>
public class FScoreAccounting
{
    public FScoreAccounting()
    {
    }

    public int TurnsRemaining { get; set; }
    public int UnitsTrained { get; set; }
    public int BuildingsConstructed { get; set; }
    public int ItemsGathered { get; set; }
    public int EnemiesDefeated { get; set; }
    public int DesertCleared { get; set; }
    public int IceCleared { get; set; }

    /// <summary>
    /// Example: TurnsRemaining 10, EnemiesDefeated 5 and expectedScore 20 give lines for 10 and 5,
    /// an OtherPoints line for 5, and a total of 20. If the counters exceed expectedScore, no
    /// OtherPoints line is added and the total is the counters' sum.
    /// </summary>
    public string GetReason(int expectedScore)
    {
        int total = 0;
        var lines = new List<string>();
        if (TurnsRemaining > 0)
        {
            lines.Add(FLoc.Format("TurnsRemainingPoints", TurnsRemaining));
            total += TurnsRemaining;
        }
        if (UnitsTrained > 0)
        {
            lines.Add(FLoc.Format("UnitsTrainedPoints", UnitsTrained));
            total += UnitsTrained;
        }
        if (ItemsGathered > 0)
        {
            lines.Add(FLoc.Format("ItemsGatheredPoints", ItemsGathered));
            total += ItemsGathered;
        }
        if (BuildingsConstructed > 0)
        {
            lines.Add(FLoc.Format("BuildingsConstructedPoints", BuildingsConstructed));
            total += BuildingsConstructed;
        }
        if (EnemiesDefeated > 0)
        {
            lines.Add(FLoc.Format("EnemiesDefeatedPoints", EnemiesDefeated));
            total += EnemiesDefeated;
        }
        if (DesertCleared > 0)
        {
            lines.Add(FLoc.Format("DesertClearedPoints", DesertCleared));
            total += DesertCleared;
        }
        var remainder = expectedScore - total;
        if (remainder > 0)
        {
            lines.Add(FLoc.Format("OtherPoints", remainder));
            total += remainder;
        }
        // With a single line, the total would only repeat it, so it is left out.
        if (lines.Count > 1)
        {
            // The leading newline puts a blank line between the breakdown and the total.
            lines.Add("\n" + FLoc.Format("GameOverTotalPoints", total));
        }
        return string.Join("\n", lines.ToArray());
    }
}
