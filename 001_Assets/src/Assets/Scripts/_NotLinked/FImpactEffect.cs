using System;
using UnityEngine;
using System.Xml;

public class FImpactEffect
{
	protected string mName;
	public string Name
	{
		get { return mName; }
	}

	protected string mSoundSet;
	public string SoundSet
	{
		get { return mSoundSet; }
	}

	protected FAnimTagSpawn mSpawn;
	public FAnimTagSpawn Spawn
	{
		get { return mSpawn; }
	}

	public void SpawnOnTarget(FItem target)
	{
		if (target == null)
		{
			return;
		}

		target.ProcessSpawnTag(mSpawn);

		if (FUtil.Valid(mSoundSet))
		{
			target.PlaySoundSet(mSoundSet);
		}
	}

	public FNode SpawnNode(FNode node, float lifespan = -1.0f)
	{
		if (mSpawn == null)
		{
			// Nothing to spawn regardless of sound set.
			return null;
		}

		// We can only spawn one node currently...
		FGameObjectNode gameObjectNode = null;

		// Spawn GOTree or prefab
		if (mSpawn.GOTree != null)
		{
			// Build the GO Tree
			FGOTreeInstance goTreeInst = FGOTreeManager.Build(mSpawn.GOTree, null);

			// Create a Game Object node for the root GO of the newly build tree
			gameObjectNode = new FGameObjectNode(goTreeInst.Base, false, goTreeInst.BasePrefab);

			// Setup the anchor spot for the GO Tree.
			gameObjectNode.AnchorX = goTreeInst.AnchorOffset.x;
			gameObjectNode.AnchorY = goTreeInst.AnchorOffset.y;
			gameObjectNode.CanonicalSizeX = goTreeInst.CanonicalSize.x;
			gameObjectNode.CanonicalSizeY = goTreeInst.CanonicalSize.y;
		}
		else if (mSpawn.Prefab != null)
		{
			// Create a Game Object node from a prefab.
			gameObjectNode = new FGameObjectNode(mSpawn.Prefab, true, mSpawn.Prefab);
		}

		if (gameObjectNode != null)
		{
			// Position the spawned node.
			if (node != null)
			{
				gameObjectNode.sortZ = (node.sortZ + mSpawn.ZOffset);

				bool derivePosition = true;
				// If possible find exact spots on the nodes to spawn based on parent anims
				if (mSpawn.SpawnAt != null)
				{
					FGameObjectNode possibleParent = node.FindNodeOfType<FGameObjectNode>();					
					if (possibleParent != null && possibleParent.GameObj !=null)
					{
						GameObject possibleParentObject = null;
						
						if (possibleParent.BasePrefab != null)
						{
							possibleParentObject = possibleParent.GameObj.FindFirstRecursiveMatchingPrefab
								(mSpawn.SpawnAt, possibleParent.BasePrefab);
						}
						else
						{
							possibleParentObject = possibleParent.GameObj.FindFirstRecursive(mSpawn.SpawnAt);
						}
						if (possibleParentObject != null)
						{
							gameObjectNode.Position = new Vector2(possibleParentObject.transform.position.x,
								possibleParentObject.transform.position.y);
							derivePosition = false;
						}
					}
				}


				// Fallback case, default to the parent nodes spot
				if (derivePosition)
				{
					gameObjectNode.Position = node.Position;
				}
			}

			// Begin destroy lifespan.
			if (lifespan >= 0.0f)
			{
				gameObjectNode.BeginLifespan(lifespan);
			}
			else if (mSpawn.Lifespan >= 0.0f)
			{
				gameObjectNode.BeginLifespan(mSpawn.Lifespan);
			}
		}

		if (FUtil.Valid(mSoundSet))
		{
			FApp.SoundManager.PlaySoundSet(mSoundSet);
		}

		return gameObjectNode;
	}

	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		// Loop through our XML sub-elements.
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement childElement = node as XmlElement;

			if (node.Name == "Spawn")
			{
				mSpawn = new FAnimTagSpawn();
				mSpawn.LoadXml(childElement);
			}
			else if (node.Name == "Sound")
			{
				mSoundSet = childElement.GetAttrib("Name", String.Empty);
			}
		}

		return true;
	}
}
