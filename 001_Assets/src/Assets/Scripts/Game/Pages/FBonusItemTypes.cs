// What an end-of-level bonus (FBonusItemEntry) awards
public enum FBonusItemTypes
{
    BIT_Score,
    BIT_Gold,
    BIT_Turn,
}
