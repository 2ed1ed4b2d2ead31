using System.Xml;

// One named statistic kept by FStat: told when levels and sessions start, saved in and loaded from the player data.
public abstract class FStatItem {
    public string Name { get; set; }

    protected FStatItem() { }

    public abstract void LevelStart();
    public abstract void SessionStart();
    public abstract void SavePlayerData(XmlElement root);
    public abstract void LoadPlayerData(XmlElement root);
    public abstract void Log();
}
