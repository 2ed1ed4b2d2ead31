/*
 * Pools GameObjects made from prefabs under Resources/Prefabs and keeps them by short name so they
 * can be reused instead of created and destroyed. Awake registers this component as
 * FApp.ObjectManager, keeps it across scene loads and fills the pools from the "ObjectPool" XML
 * asset. AddPrefab makes or reuses one FObjectList per name, records each new instance's list
 * index in PrefabIndices and pushes it into the free list through ReleaseObject. GetObject pops a
 * free instance and ReleaseObject pushes it back. AddPrefab uses FApp.ObjectManager without a null
 * check, so Awake must run before it is called.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Holds one prefab's pooled settings; Objects contains only the instances that are free right now,
/// and taken instances are removed until released.
/// </summary>
public class FObjectList
{
    public GameObject Prefab = null;
    public List<GameObject> Objects = new List<GameObject>();
    public bool KeepActive = false;
    /// <summary>
    /// Copied from the template's Rigidbody when the list is created; GetObject restores it for
    /// KeepActive lists, because ReleaseObject makes their bodies kinematic.
    /// </summary>
    public bool IsKinematic = false;
	public bool Reparent = true;
	
	public FObjectList(GameObject templateObject, bool keepActive, bool kinematic, bool reparent)
	{
		Prefab = templateObject;
		KeepActive = keepActive;
		IsKinematic = kinematic;
		Reparent = reparent;
		
	}
	
}

public class FObjectManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by the ints stored in both dictionaries below.
    /// </summary>
    protected List<FObjectList> ObjectLists = new List<FObjectList>();
    protected Dictionary<string, int> PrefabIndexNames = new Dictionary<string, int>();
    /// <summary>
    /// Maps every instance ever created, whether free or in use, to its list index; ReleaseObject
    /// relies on this to reject foreign objects.
    /// </summary>
    protected Dictionary<GameObject, int> PrefabIndices = new Dictionary<GameObject, int>();


    private void Awake()
    {
		FApp.ObjectManager = this;

		DontDestroyOnLoad(gameObject);

		XmlElement root = FUtil.LoadXmlAsset("ObjectPool");
		if (root == null)
		{
			// With no asset the manager stays registered but has no pools.
			return;
		}
		LoadXml(root);
	}

    public bool LoadXml(XmlElement root)
    {
        bool success = true;

        // success is never set to false; any element that fails a check is skipped without notice.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement element = node as XmlElement;

            string attName = element.GetAttribute("name");
            if (attName == null || attName.Length == 0)
            {
                continue;
            }

            int attCount = 0;
            if (!FParse.TryInt(element.GetAttribute("count"), out attCount, 0))
            {
                continue;
            }

            GameObject templateObject = Resources.Load("Prefabs/" + attName) as GameObject;
            if (templateObject == null)
            {
                continue;
            }

            // For example "Fx/Spark" loads Prefabs/Fx/Spark but registers as "Spark", so two paths
            // ending in the same name share one list. A slash at index 0 is not stripped.
            int slash = attName.LastIndexOf('/');
            if (slash > 0)
            {
                attName = attName.Substring(slash + 1);
            }


            bool attKeepActive = element.GetAttrib("KeepActive", false);
			bool attReparent = element.GetAttrib("Reparent", true);
			
            AddPrefab(attName, templateObject, attCount, attKeepActive, attReparent);

            int attAutoMagnetCount = element.GetAttrib("AutoMagnetCount", 0);
            if (attAutoMagnetCount > 0)
            {
                GameObject autoMagnetPrefab = CreateAutoMagnetVariation(templateObject);
                if (autoMagnetPrefab != null)
                {
                    AddPrefab(autoMagnetPrefab.name, autoMagnetPrefab, attAutoMagnetCount, attKeepActive, attReparent);
                }
            }
        }

        return success;
    }

    public static GameObject CreateAutoMagnetVariation(GameObject originalPrefab)
    {
		return null;
	}

    /// <summary>
    /// Returns the list index. When the name already exists, the new settings and template are
    /// ignored and only count more instances are added; a count of 0 just registers the list.
    /// </summary>
    public static int AddPrefab(string name, GameObject templateObject, int count, bool keepActive, bool reparent)
    {
        int index = -1;

        if (!FApp.ObjectManager.PrefabIndexNames.TryGetValue(name, out index))
        {
            index = FApp.ObjectManager.ObjectLists.Count;
            FApp.ObjectManager.PrefabIndexNames.Add(name, index);

            Rigidbody kin = templateObject.transform.rigidbody;
            bool kinematic = false;
            if (kin != null && kin.isKinematic)
            {
                kinematic = true;
            }

            FApp.ObjectManager.ObjectLists.Add(new FObjectList(templateObject, keepActive, kinematic, reparent));
        }

        for (int i = 0; i < count; i++)
        {
            GameObject o = Instantiate(templateObject) as GameObject;

            FApp.ObjectManager.PrefabIndices.Add(o, index);

            // Parenting happens first, so lists with Reparent false still keep their instances
            // under the manager.
            o.transform.parent = FApp.ObjectManager.transform;

            // Even new instances go through the full release path, so they are deactivated or
            // parked and their release handlers fire.
            ReleaseObject(o);
        }

        return index;
    }

    public static GameObject GetObject(string name, bool growPoolIfNeeded = false, Vector3? position = null)
    {
        int index = -1;
        if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndexNames.TryGetValue(name, out index))
        {
            return null;
        }

        FObjectList list = FApp.ObjectManager.ObjectLists[index];

        // Takes the last free instance, so removing it from the end of the list is cheap.
        int objectsIndex = list.Objects.Count - 1;
        if (objectsIndex < 0)
        {
            if (!growPoolIfNeeded)
            {
                return null;
            }

			// The list was empty, so the single new instance ends up at index 0.
			AddPrefab(name, FApp.ObjectManager.ObjectLists[index].Prefab, 1, list.KeepActive, list.Reparent);
            objectsIndex = 0;
        }

        GameObject value = FApp.ObjectManager.ObjectLists[index].Objects[objectsIndex];

        FApp.ObjectManager.ObjectLists[index].Objects.RemoveAt(objectsIndex);

        if (!list.KeepActive)
        {
			if (list.Reparent)
			{
            	value.transform.parent = null;
			}
			
            if (position.HasValue)
            {
                value.transform.position = position.Value;
            }
			
			
            // Activation comes after positioning, so the object appears at its new place.
            value.SetActive(true);
        }
        else
		{
			
			// KeepActive instances were never deactivated; they were parked and frozen, so the
			// Rigidbody gets back the template's kinematic state.
			if (list.Reparent)
			{
            	value.transform.parent = null;
			}

            if (position.HasValue)
            {
                value.transform.position = position.Value;
            }
			
			
            Rigidbody rb = value.transform.rigidbody;
            if (rb != null)
            {
                rb.isKinematic = list.IsKinematic;
            }
		}

        // Handlers run after positioning, over the whole hierarchy, each parent before its
        // children.
        RecursiveNotifyGet(value);

        return value;
    }

    /// <summary>
    /// Returns false for any object not created by AddPrefab, and leaves that object unchanged.
    /// </summary>
    public static bool ReleaseObject(GameObject o)
    {
        int index = -1;
        if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndices.TryGetValue(o, out index))
        {
            return false;
        }

        RecursiveNotifyRelease(o);

        FObjectList list = FApp.ObjectManager.ObjectLists[index];
        if (!list.KeepActive)
        {
            o.SetActive(false);

			if (list.Reparent)
			{
            	o.transform.parent = FApp.ObjectManager.transform;
			}
        }
        else
        {
            // Parks each free instance in its own cell: list index 3 with 5 free objects gives
            // (-994, -990, 0). Each list gets its own column 2 units apart, and each free slot its
            // own row.
            o.transform.position = new Vector3(-1000.0f + 2.0f * index, -1000.0f + 2.0f * list.Objects.Count, 0.0f);

            Rigidbody b = o.transform.rigidbody;
            // Only non-kinematic bodies are stopped and frozen; bodies that are already kinematic
            // are left as they are.
            if (b != null && !b.isKinematic)
            {
                b.velocity = Vector3.zero;
                b.angularVelocity = Vector3.zero;

                b.isKinematic = true;

                b.Sleep();
            }
			
			if (list.Reparent)
			{
            	o.transform.parent = FApp.ObjectManager.transform;
			}
	    }

        o.ResetMaterialsRecursive(list.Prefab);

        list.Objects.Add(o);

		return true;
    }

    public static void RecursiveNotifyGet(GameObject o)
    {
        FObjectManagerEventHandler h = o.GetComponent<FObjectManagerEventHandler>();
        if (h != null)
        {
            h.OnGetObject();
        }

        foreach (Transform child in o.transform)
        {
            RecursiveNotifyGet(child.gameObject);
        }
    }

    public static void RecursiveNotifyRelease(GameObject o)
    {
        FObjectManagerEventHandler h = o.GetComponent<FObjectManagerEventHandler>();
        if (h != null)
        {
            h.OnReleaseObject();
        }

        foreach (Transform child in o.transform)
        {
            RecursiveNotifyRelease(child.gameObject);
        }
    }

    /// <summary>
    /// Returns the existing handler, or adds one, so callers always get a component.
    /// </summary>
    public static FObjectManagerEventHandler GetEventHandler(GameObject target)
    {
        FObjectManagerEventHandler a = target.GetComponent<FObjectManagerEventHandler>();
        if (a != null)
        {
            return a;
        }
        a = target.AddComponent<FObjectManagerEventHandler>();
        return a;
    }

    public static GameObject Spawn(string name, Vector3 position, bool playParticles = true, string soundSet = null)
    {
        // Spawn never grows the pool; it returns null when no free instance exists.
        GameObject o = GetObject(name, false);
        if (o == null)
        {
            return null;
        }

        // Set after GetObject, so OnGetObject handlers still see the object's old position.
        o.transform.position = position;

        if (playParticles)
        {
            o.PlayParticleSystemsAndTrailsRecursive();
        }
        FApp.SoundManager.PlaySoundSetAtPoint(soundSet, position);

        return o;
    }
}
