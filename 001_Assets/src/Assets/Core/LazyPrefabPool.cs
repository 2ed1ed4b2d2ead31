using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/**
 * This is a pool of prefabs used as gameobject templates. Each pool is an
 * asset xml file that is a list of (name-string, resources-path) pairs that
 * describe a gameobject template.
 *
 * Any GetObject() call returns an instanced version of the prefab. Any ReleaseObject() call destroys
 * the instance.
 */
public class FLazyPrefabPool {

    // State
    protected Dictionary<string, GameObject>    mPrefabs;
    protected string                            mFilename;      // name of loaded file

    //--------------------------------------
    // CreateFromXmlFile
    //--------------------------------------
    /**
     * Helper function to load inline without worrying about creating a LazyPrefabPool instance.
     * This can be used anywhere to get a LazyPrefabPool instance easily
     */
    public static FLazyPrefabPool CreateFromXmlFile(string filename) {
        FLazyPrefabPool lpp = new FLazyPrefabPool();
        lpp.LoadXml(filename);
        return(lpp);
    }

    //--------------------------------------
    // LoadXml
    //--------------------------------------
    /**
     * This loads the pool from a file.
     */
    public bool LoadXml(string filename) {
        mFilename = filename;

        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
            return(false);

        return(LoadXml(root));
    }

    //--------------------------------------
    // LoadXml
    //--------------------------------------
    /**
     * This loads all pool prefabs
     */
    public bool LoadXml(XmlElement root) {

        // Allocate state
        mPrefabs = new Dictionary<string, GameObject>();

        bool success = true;

        // Iterate over all items
        foreach (XmlNode n in root.ChildNodes) {
            if (n.NodeType != XmlNodeType.Element)
                continue;

            XmlElement e = n as XmlElement;

            // Get name string
            string name = e.GetAttribute("Name");
            if (string.IsNullOrEmpty(name))
                continue;

            // Get reference for resources.load call
            string path = e.GetAttribute("Prefab");
            if (string.IsNullOrEmpty(path))
                continue;

            // Load the prefab from the reference
            GameObject prefab = Resources.Load(path) as GameObject;
            if (prefab == null)
                continue;

            // add to prefab table by reference string
            mPrefabs.Add(name, prefab);
        }

        return(success);
    }

    //--------------------------------------
    // GetPrefab
    //--------------------------------------
    /**
     * Returns a prefab reference by prefab name if it exists, or null otherwise
     */
    public GameObject GetPrefab(string prefabName) {
        GameObject go;
        if (mPrefabs.TryGetValue(prefabName, out go)) {
            return(go);
        }

        return(null);
    }
    
    //--------------------------------------
    // GetObject
    //--------------------------------------
    /**
     * This function returns an instanced copy of the given prefab if it exists.
     */
    public GameObject GetObject(string prefabName) {
        GameObject template = GetPrefab(prefabName);
        if (template == null)
            return(null);

        GameObject go = Object.Instantiate(template) as GameObject;
        return(go);
    }

    //--------------------------------------
    // ReleaseObject
    //--------------------------------------
    /**
     * Provided for the "release to pool" functionality at a later date. 
     *
     * For now, this just destroys the instance.
     */
    public void ReleaseObject(GameObject go) {
        Object.Destroy(go);
    }
}
