using UnityEngine;
using System.Xml;

// Spawns a visual: a GO tree by name or a prefab, at a named hook of the spawner's model (or its position),
//  ZOffset above it in sort order, removed after Lifespan seconds (never when negative).
//  <Spawn Time=".." GOTree="Name" | Prefab="Resources path" SpawnAt="Hook" ZOffset="0" Lifespan="-1"/>
public class FAnimTagSpawn : FAnimTag
{
    protected string mGOTree;
    protected GameObject mPrefab;
    protected string mSpawnAt;
    protected float mZOffset;
    protected float mLifespan = -1.0f;

    public FAnimTagSpawn() : base(AnimTagTypes.Spawn) {}

    public string GOTree { get { return mGOTree; } }
    public GameObject Prefab { get { return mPrefab; } }
    public string SpawnAt { get { return mSpawnAt; } }
    public float ZOffset { get { return mZOffset; } }
    public float Lifespan { get { return mLifespan; } }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        mGOTree = root.GetAttrib("GOTree");
        string prefabName = root.GetAttrib("Prefab");
        if (prefabName != null)
        {
            mPrefab = FUtil.LoadPrefab(prefabName);
        }
        mSpawnAt = root.GetAttrib("SpawnAt");
        mZOffset = root.GetAttrib("ZOffset", mZOffset);
        mLifespan = root.GetAttrib("Lifespan", mLifespan);
        return mGOTree != null || mPrefab != null;
    }
}
