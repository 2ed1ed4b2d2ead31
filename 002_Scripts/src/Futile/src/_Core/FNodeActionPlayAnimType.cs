using System;
using System.Collections.Generic;

using UnityEngine;

// Plays an anim type of the node's FGameObjectNode (the node itself or the first below it) and fires the anim's
// tags to the responder (an FItem) at their times; with waitForEnd the action lasts as long as the anim, unless it loops.
public class FNodeActionPlayAnimType : FNodeAction
{
	protected int mAnimTypeID;
	protected bool mWaitForEnd;
	protected IAnimTagResponder mResponder;
	protected bool mLoop;
	protected bool mCrossfade;
	protected float mLength;
	protected float mElapsed;
	protected List<FAnimTag> mTags;
	protected int mNextTag;

	public FNodeActionPlayAnimType (int animTypeID, bool waitForEnd = true, IAnimTagResponder responder = null, bool loop = false, bool crossfade = true)
	{
		mAnimTypeID = animTypeID;
		mWaitForEnd = waitForEnd;
		mResponder = responder;
		mLoop = loop;
		mCrossfade = crossfade;
	}

	protected internal override void Begin ()
	{
		base.Begin ();
		mElapsed = 0;
		mLength = 0;
		mNextTag = 0;
		mTags = null;
		FGameObjectNode goNode = mNode != null ? mNode.FindNodeOfType<FGameObjectNode> () : null;
		if (goNode == null) return;
		FAnimEntry entry = goNode.PlayAnimType (mAnimTypeID, mCrossfade, out mLength);
		if (entry != null && mResponder != null && entry.Tags != null) {
			mTags = new List<FAnimTag> (entry.Tags);
			mTags.Sort ((t1, t2) => t1.Time.CompareTo (t2.Time));
		}
	}

	protected internal override float Advance (float deltaTime)
	{
		mElapsed += deltaTime;
		while (mTags != null && mNextTag < mTags.Count && mTags[mNextTag].Time <= mElapsed) {
			mResponder.FireTag (mTags[mNextTag++]);
		}
		float end = (mWaitForEnd && !mLoop) ? mLength : 0;
		if (mTags != null && mNextTag < mTags.Count) end = Mathf.Max (end, mTags[mTags.Count - 1].Time);
		return mElapsed >= end ? mElapsed - end : -1;
	}
}
