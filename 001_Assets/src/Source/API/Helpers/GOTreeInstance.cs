/*
 * Holds a GameObject, its prefab, anchor offset, animation definition and canonical size;
 * GOTreeInit is an empty attribute.
 */
using System;
using UnityEngine;

public class GOTreeInit : Attribute
{
}

public class FGOTreeInstance
{
    public GameObject Base { get; set; }

    public GameObject BasePrefab { get; set; }

    public Vector2 AnchorOffset { get; set; }

    public FAnimDef AnimDef { get; set; }

    /// <summary>
    /// Starts at (-1, 1) until set.
    /// </summary>
    public Vector2 mCanonicalSize = new Vector2(-1, 1);

    public Vector2 CanonicalSize
    {
        get { return mCanonicalSize; }
        set { mCanonicalSize = value; }
    }
};
