/*
 * Stores named experiment values loaded from XML. The bundled Data/Experiments asset supplies the
 * defaults, and a later load with fromServer true replaces the whole set. Lookups fall back to a
 * caller-supplied default when a name is absent. The current value and the first-seen value of
 * each loaded experiment can be copied into an analytics parameter dictionary.
 */
using System.Xml;
using System.Collections.Generic;

public class FExperimentManager
{
	/// <summary>
	/// Keyed by each experiment's Name and shared by every static method. LoadXml empties it at the
	/// start of each call.
	/// </summary>
	protected static Dictionary<string, FExperiment> mExperiments = new Dictionary<string, FExperiment>();
	
	public static bool Init()
	{
		return LoadDefaultExperiments();
	}
	
	public static bool LoadDefaultExperiments()
	{
		XmlElement root = FUtil.LoadXmlAsset("Data/Experiments");
		return LoadXml(root, false);
	}
	
	public static string GetExperimentValue(string experimentName, string defaultValue)
	{
		FExperiment exp = FUtil.Get<string, FExperiment>(mExperiments, experimentName);
		if(exp != null)
			return exp.GetValue();
		return defaultValue;
	}
	
	public static bool LoadXml(XmlElement root, bool fromServer)
	{
		// Clearing first means a load replaces the set rather than merging into it. An experiment
		// that is missing from the new XML is gone after the load.
		mExperiments.Clear();
		
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element) continue;
			
			XmlElement element = node as XmlElement;
			if(element == null) continue;
			
			if(!FNewsManager.ShouldLoad(element))
				continue;
			
			FExperiment exp = new FExperiment();
			
			bool loaded = exp.LoadXml(element);
			if(loaded)
			{
				// If two elements share a Name, the later one overwrites the earlier one.
				mExperiments[exp.Name] = exp;
				
				// The first time we load an experiment, remember what value the player has
				if(fromServer)
				{
					string initValue = FApp.PlayerData.GetExperimentInit(exp.Name);
					if(initValue == null)
					{
						FApp.PlayerData.SetExperimentInit(exp.Name, exp.GetValue());
					}
				}
			}
		}
		
		return true;
	}
	
	public static void AddMixpanelStats(Dictionary<string, object> parameters)
	{
		foreach(var pair in mExperiments)
		{
			FExperiment exp = pair.Value;
			// For an experiment named x, this sets the key experiment_x, plus experiment_x_init
			// when a first-seen value is stored.
			parameters["experiment_" + exp.Name] = exp.GetValue();
			
			string initValue = FApp.PlayerData.GetExperimentInit(exp.Name);
			if(initValue != null)
			{
				parameters["experiment_" + exp.Name + "_init"] = initValue;
			}
		}
	}
}
