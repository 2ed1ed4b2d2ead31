using UnityEngine;

// Where a leaderboard score came from
public enum FScoreEntryTypes
{
    GameCenter,
}

// One friend's score as FLeaderboardManager loads it
public class FScoreEntry
{
    public string Name;
    public int Score;
    public FScoreEntryTypes Type;
    public Texture2D Image;

    public FScoreEntry(string name, int score, FScoreEntryTypes type, Texture2D image)
    {
        Name = name;
        Score = score;
        Type = type;
        Image = image;
    }
}
