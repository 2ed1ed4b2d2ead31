/*
 * Defines a weighted experiment read from XML and picks one variation value per call, using a
 * score that the player data supplies for the experiment's name hash. LoadXml must succeed before
 * GetValue, since it sets the name hash, the variation list and their total weight.
 */
using System.Collections.Generic;
using System.Xml;

public class FExperimentVariation
{
    public string Value { get; set; }
    public int Weight { get; set; }

    public bool LoadXml(XmlElement root)
    {
        Value = root.GetAttrib("Value");
        Weight = root.GetAttrib("Weight", 0);
        return true;
    }
}

public class FExperiment
{
    protected string mName;
    protected byte[] mNameHash;
    protected int mTotalWeight;
    protected List<FExperimentVariation> mVariations = new List<FExperimentVariation>();

    public string Name
    {
    	get
    	{
    		return mName;
    	}
    	set
    	{
    		// Setting the name also recomputes its SHA1 hash, which GetValue passes to the player
    		// data.
    		mName = value;
    		if (mName != null)
    		{
	    		mNameHash = FUtil.SHA1Hash(mName); 
	    	}
	    	else
	    	{
	    		mNameHash = null;
	    	}
    	}
    }
    public bool LoadXml(XmlElement root)
    {
        mVariations.Clear();
        Name = root.GetAttrib("Name", null);
        if (string.IsNullOrEmpty(Name))
        {
            return false;
        }

		mTotalWeight = 0;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement childElement = node as XmlElement;
            if (childElement == null)
            {
                continue;
            }
            
            // only include variations we've decided to enable
            if (!FNewsManager.ShouldLoad(childElement))
            {
            	continue;
            }

			FExperimentVariation variation = new FExperimentVariation();
			bool success = variation.LoadXml(childElement);
			if (success)
			{
				mVariations.Add(variation);
				mTotalWeight += variation.Weight;
			}
        }
        
        // An experiment with no enabled variation fails to load.
        if (mVariations.Count == 0)
        {
        	return false;
        }
        
        return true;
    }
    
    public string GetValue()
    {
    	float randomPercent = FApp.PlayerData.GetRandomSubsetScore(mNameHash);
    	// The score is scaled by the total weight and matched against running sums. For example,
    	// weights 1 and 3 with a score of 0.5 give 2, which passes the first variation (2 < 1 is
    	// false) and picks the second (2 < 4).
    	int randomInt = (int)(randomPercent * (float)mTotalWeight);
    	int accumWeight = 0;
    	foreach (FExperimentVariation variation in mVariations)
    	{
    		accumWeight += variation.Weight;
    		if (randomInt < accumWeight)
    		{
    			return variation.Value;
    		}
    	}
    	// Covers a scaled value at or above the total weight by returning the last variation.
    	return mVariations[mVariations.Count - 1].Value;
    }
}
