/*
 * Marks an object as a loot target, giving a random, optionally grid-snapped spawn offset and a
 * filter on which prefabs may be placed there. Awake works out from the inspector fields whether
 * an offset or any restriction applies. GetOffset and IsAllowed rely on those flags, so until
 * Awake runs they return no offset and accept every prefab.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLootTargetInfo : MonoBehaviour
{
    protected bool mHasOffset = false;
    protected bool mHasRestrictions = false;

    private const float cMinQuantum = 0.001f;

    public Vector3 OffsetMin = Vector3.zero;
    public Vector3 OffsetMax = Vector3.zero;
    public Vector3 OffsetQuantize = Vector3.zero;

    public FTypeArray AllowedTypes;
    public List<string> AllowedNames;

    public FLootTargetInfo()
    {
    }

    public bool HasRestrictions { get { return mHasRestrictions; } }

    void Awake()
    {
        // The offset is enabled only when some component of OffsetMin or OffsetMax exceeds 0.001.
        if(OffsetMin.x > cMinQuantum || OffsetMin.y > cMinQuantum || OffsetMin.z > cMinQuantum
            || OffsetMax.x > cMinQuantum || OffsetMax.y > cMinQuantum || OffsetMax.z > cMinQuantum)
        {
            mHasOffset = true;
        }

        if(null != AllowedTypes || (null != AllowedNames && AllowedNames.Count > 0))
            mHasRestrictions = true;
    }

    public Vector3 GetOffset()
    {
        if(false == mHasOffset)
            return Vector3.zero;

        Vector3 offset = new Vector3(FApp.World.Random.RangeFloat(OffsetMin.x, OffsetMax.x),
                                     FApp.World.Random.RangeFloat(OffsetMin.y, OffsetMax.y),
                                     FApp.World.Random.RangeFloat(OffsetMin.z, OffsetMax.z));

        // Each axis snaps to the nearest multiple of its quantum: an x of 1.3 with quantum 0.5
        // becomes round(2.6) × 0.5, which is 1.5.
        if(OffsetQuantize.x > cMinQuantum)
            offset.x = Mathf.Round(offset.x / OffsetQuantize.x) * OffsetQuantize.x;

        if(OffsetQuantize.y > cMinQuantum)
            offset.y = Mathf.Round(offset.y / OffsetQuantize.y) * OffsetQuantize.y;

        if(OffsetQuantize.z > cMinQuantum)
            offset.z = Mathf.Round(offset.z / OffsetQuantize.z) * OffsetQuantize.z;

        return offset;
    }

    public bool IsAllowed(GameObject prefab)
    {
        if(false == HasRestrictions)
            return true;

        if(null == prefab)
            return false;

        // A prefab passes if it matches any allowed type or if its name is in AllowedNames.
        if(FTypeManager.MatchesAnyType(prefab, AllowedTypes))
            return true;

        if(AllowedNames.Contains(prefab.name))
            return true;

        return false;
    }
}
