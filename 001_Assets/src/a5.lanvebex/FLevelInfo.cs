/*
 * Records one level's progress and copies it to and from attributes of an XML element; Load uses
 * the level name only when the stars have to be derived.
 */
using System.Xml;

public class FLevelInfo
{
	#region Constructor Finalizer

	public FLevelInfo()
	{
		return;
	}

	#endregion
	#region Public Members

	public bool Unlocked { get; set; }
	public int Score { get; set; }
	public int Stars { get; set; }
	public int Attempts { get; set; }
	public int Wins { get; set; }

	public void Save(XmlElement root)
	{
        root.AddAttribute( "Unlocked", this.Unlocked);
        root.AddAttribute( "Score", this.Score);
        root.AddAttribute( "Stars", this.Stars);
        root.AddAttribute( "Attempts", this.Attempts);
        root.AddAttribute( "Wins", this.Wins);
	}

	public void Load(XmlElement root, string name)
	{
        this.Unlocked = root.GetAttrib("Unlocked", this.Unlocked);
        this.Score = root.GetAttrib("Score", this.Score);
		// Score is read first because the fallback below derives stars from it; when GetAttrib
		// reports no Stars attribute, the campaign manager computes them from the level name and
		// score.
		int stars = 0;
		if (root.GetAttrib("Stars", out stars) == true)
		{
			this.Stars = stars;
		}
		else
		{
			this.Stars = FApp.CampaignManager.ComputeStarsForScoreOnOldBuild(name, this.Score);
		}
        this.Attempts = root.GetAttrib("Attempts", this.Attempts);
        this.Wins = root.GetAttrib("Wins", this.Wins);
	}

	#endregion
}
