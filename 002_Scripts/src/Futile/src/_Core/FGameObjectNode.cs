/*
 * Wraps one GameObject, either instantiated from a Resources prefab or handed in, and drives it
 * from the node tree. On redraw the concatenated matrix is copied into the transform's position,
 * scale and rotation. Stage entry and exit toggle the object active, and delayed disposal destroys
 * it. Animation calls go through AnimDef, which picks an entry per type ID; that entry is played
 * on the object and its children at the stored speed.
 */
using System;

using UnityEngine;

// A node that carries a GameObject (a model or an effect) and keeps its transform on the node.
public class FGameObjectNode : FNode
{
	protected GameObject mGameObj;
	protected GameObject mBasePrefab;
	protected float mAnchorX;
	protected float mAnchorY;
	protected float mCanonicalSizeX = -1;
	protected float mCanonicalSizeY = -1;
	protected int mCurrentAnimTypeID = -1;
	protected float mAnimSpeed = 1;

	public FAnimDef AnimDef { get; set; }

	// Instantiates the prefab at Resources/<resourcesPrefabPath>.
	public FGameObjectNode (string resourcesPrefabPath) : base (resourcesPrefabPath)
	{
		mBasePrefab = Resources.Load (resourcesPrefabPath) as GameObject;
		// A missing prefab still yields an empty GameObject named after the path, so the node has
		// an object to position.
		mGameObj = mBasePrefab != null ? UnityEngine.Object.Instantiate (mBasePrefab) as GameObject : new GameObject (resourcesPrefabPath);
	}

	public FGameObjectNode (GameObject go, bool instantiate, GameObject basePrefab) : base (go != null ? go.name : null)
	{
		// Without instantiate, the node takes the given object itself, and DelayedDispose will
		// destroy it.
		mGameObj = (instantiate && go != null) ? UnityEngine.Object.Instantiate (go) as GameObject : go;
		mBasePrefab = basePrefab;
	}

	public GameObject GameObj {
		get { return mGameObj; }
	}

	public GameObject BasePrefab {
		get { return mBasePrefab; }
	}

	public float AnchorX {
		get { return mAnchorX; }
		set { mAnchorX = value; mMatrixIsDirty = true; }
	}

	public float AnchorY {
		get { return mAnchorY; }
		set { mAnchorY = value; mMatrixIsDirty = true; }
	}

	public float CanonicalSizeX {
		get { return mCanonicalSizeX; }
		set { mCanonicalSizeX = value; }
	}

	public float CanonicalSizeY {
		get { return mCanonicalSizeY; }
		set { mCanonicalSizeY = value; }
	}

	public int GetCurrentAnimTypeID ()
	{
		return mCurrentAnimTypeID;
	}

	// Plays the anim def's anim for that type; gives its length in seconds (0 when there is none).
	public FAnimEntry PlayAnimType (int animTypeID, bool crossfade, out float length)
	{
		// The type ID is recorded even when nothing plays.
		mCurrentAnimTypeID = animTypeID;
		length = 0;
		if (AnimDef == null || mGameObj == null) return null;
		FAnimEntry entry = AnimDef.SelectForType (animTypeID);
		if (entry != null) length = mGameObj.PlayAnimRecursive (entry.Name, mAnimSpeed, crossfade);
		return entry;
	}

	public override void SetAnimSpeed (float speed, bool recursive)
	{
		mAnimSpeed = speed;
		if (mGameObj != null) mGameObj.SetAnimSpeed (speed);
		base.SetAnimSpeed (speed, recursive);
	}

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		if (mGameObj != null) mGameObj.SetActive (true);
	}

	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();
		if (mGameObj != null) mGameObj.SetActive (false);
	}

	public override void RedrawInternal (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		// Changes to alpha alone leave the transform untouched.
		if (mGameObj == null || !(shouldForceDirty || wasMatrixDirty)) return;
		Vector3 position = Vector3.zero;
		// The anchor point in local space becomes the world position, with z set to the negated
		// sortZ.
		mConcatenatedMatrix.ApplyVector3FromLocalVector2 (ref position, new Vector2 (mAnchorX, mAnchorY), -mSortZ);
		Transform t = mGameObj.transform;
		t.position = position;
		// Depth scale follows the X scale.
		t.localScale = new Vector3 (mConcatenatedMatrix.GetScaleX (), mConcatenatedMatrix.GetScaleY (), mConcatenatedMatrix.GetScaleX ());
		// Negated to turn the matrix's clockwise angle into a z rotation for Unity.
		t.rotation = Quaternion.Euler (0, 0, -mConcatenatedMatrix.GetRotation ());
	}

	public override void DelayedDispose ()
	{
		base.DelayedDispose ();
		// Unity's Destroy takes effect at the end of the frame; the field is cleared at once.
		if (mGameObj != null) UnityEngine.Object.Destroy (mGameObj);
		mGameObj = null;
	}
}
