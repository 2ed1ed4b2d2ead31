using System.Xml;

/*************************************************************
 * FLootNodeListEntryHeroHealth
 *
 * List entry carrying the hero health ratio (HealthRatio,
 * 0 - 1) a child node is meant for; sorted by
 * FLootNodeListEntryHeroHealthCompareDescending.
 */
[System.Serializable]
public class FLootNodeListEntryHeroHealth : FLootNodeListEntry {
    public float HealthRatio;

    public override bool LoadXml(XmlElement root) {
        HealthRatio = root.GetAttrib("HealthRatio", 1.0f);
        return(true);
    }
}
