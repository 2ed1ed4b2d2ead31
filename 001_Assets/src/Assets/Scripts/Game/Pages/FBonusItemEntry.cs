/*
 * Plain data holder pairing a bonus type and reason with an amount and text.
 */
using UnityEngine;

public class FBonusItemEntry
{
    public FBonusItemTypes BonusType;
    public FWorld.BonusItemReasons BonusReason;
    public int Amount;
    public string Info;
}
