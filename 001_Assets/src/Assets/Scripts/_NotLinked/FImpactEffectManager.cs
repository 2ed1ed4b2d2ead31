/*
 * Keeps a static registry of impact effects keyed by name: Init loads the Data/ImpactEffects XML
 * asset, LoadXml builds one FImpactEffect per child element, and GetImpactEffect returns null for
 * a null or unknown name or before Init has run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FImpactEffectManager
{
	protected static Dictionary<string, FImpactEffect> mImpactEffects = new Dictionary<string, FImpactEffect>();
	
	public static bool Init()
	{
		XmlElement root = FUtil.LoadXmlAsset("Data/ImpactEffects");
		if (root == null)
		{
			return false;
		}

		return LoadXml(root);
	}

	public static bool LoadXml(XmlElement root)
	{
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			FImpactEffect impactEffect = new FImpactEffect();
	
			bool pass = impactEffect.LoadXml(node as XmlElement);
			if (pass)
			{
				// Dictionary.Add throws on a repeated key, so every effect element needs a
				// distinct Name attribute; FImpactEffect.LoadXml always returns true.
				mImpactEffects.Add(impactEffect.Name, impactEffect);
			}
		}

		return true;
	}

	public static FImpactEffect GetImpactEffect(string name)
	{
		if (name == null)
		{
			return null;
		}

		FImpactEffect impactEffect;
		if (!mImpactEffects.TryGetValue(name, out impactEffect))
		{
			return null;
		}

		return impactEffect;
	}
}
