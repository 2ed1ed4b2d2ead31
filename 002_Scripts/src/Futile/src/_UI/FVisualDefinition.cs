using System.Xml;
using UnityEngine;

// What to show for a thing (an upgrade, a consumable, a resource, a tip...): a sprite, a GOTree model or a prefab.
// XML: <Visual Sprite="Icon.png"/>, <Visual GOTree="Meteor"/> or <Visual Prefab="Prefabs/FX/FXSleep"/>.
public class FVisualDefinition
{
	protected string mSprite = string.Empty;
	protected string mGOTree = string.Empty;
	protected string mPrefab = string.Empty;

	public static FVisualDefinition CreateFromXmlNode (XmlElement element)
	{
		FVisualDefinition definition = new FVisualDefinition ();
		definition.LoadXml (element);
		return definition;
	}

	public void LoadXml (XmlElement element)
	{
		SetData (element.GetAttribute ("Sprite"), element.GetAttribute ("GOTree"), element.GetAttribute ("Prefab"));
	}

	public void SetData (string sprite, string goTree, string prefab)
	{
		mSprite = sprite ?? string.Empty;
		mGOTree = goTree ?? string.Empty;
		mPrefab = prefab ?? string.Empty;
	}

	public FVisualDefinition DeepCopy ()
	{
		FVisualDefinition copy = new FVisualDefinition ();
		copy.SetData (mSprite, mGOTree, mPrefab);
		return copy;
	}

	// A new node showing this visual: an FSprite, or an FGameObjectNode for a model; null when there is nothing to show.
	public FNode AllocateNode ()
	{
		if (mSprite.Length > 0) {
			return new FSprite (mSprite);
		}

		if (mGOTree.Length > 0) {
			FGOTreeInstance instance = FGOTreeManager.Build (mGOTree, null);
			if (instance == null) {
				return null;
			}

			FGameObjectNode node = new FGameObjectNode (instance.Base, false, instance.BasePrefab);
			node.AnimDef = instance.AnimDef;
			node.AnchorX = instance.AnchorOffset.x;
			node.AnchorY = instance.AnchorOffset.y;
			node.CanonicalSizeX = instance.CanonicalSize.x;
			node.CanonicalSizeY = instance.CanonicalSize.y;
			return node;
		}

		if (mPrefab.Length > 0) {
			return new FGameObjectNode (mPrefab);
		}

		return null;
	}

	// Takes a node made by AllocateNode off the stage and frees it.
	public static void ReleaseNode (FNode node)
	{
		if (node == null) {
			return;
		}

		node.RemoveFromContainer ();
		node.Dispose ();
	}
}
