/*
 * Unity component holding the framework's shared statics and running it frame by frame: Init picks
 * a resolution level and builds the screen and managers, stages live in a list whose order is the
 * draw order, and each Update resizes stages if the screen changed, advances node actions, raises
 * SignalUpdate, then redraws every stage. Awake sets Instance; Init empties any stages already
 * added.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

// The UI framework's engine object: owns the stages, the screen and the atlases, and redraws every frame.
public class Futile : MonoBehaviour
{
	public static Futile Instance;
	public static FScreen Screen;
	public static FAtlasManager AtlasManager;
	public static FSpriteAnimManager SpriteAnimManager;
	public static string ResourceSuffix = "";
	public static float ResourceScale = 1;

	protected static List<FStage> sStages = new List<FStage> ();

	public event Action SignalUpdate;

	protected FutileParams mParams;

	protected void Awake ()
	{
		Instance = this;
	}

	public void Init (FutileParams futileParams)
	{
		mParams = futileParams;
		// With no levels this is null, so the display scale is 1 and the resource scale and suffix
		// keep their current values.
		FResolutionLevel level = futileParams.ChooseLevel (UnityEngine.Screen.width, UnityEngine.Screen.height);
		float displayScale = 1;
		if (level != null) {
			displayScale = level.displayScale;
			ResourceScale = level.resourceScale;
			ResourceSuffix = level.resourceSuffix;
		}
		Screen = new FScreen (displayScale);
		AtlasManager = new FAtlasManager ();
		SpriteAnimManager = new FSpriteAnimManager ();
		sStages.Clear ();
	}

	public static FStage GetStage (string name)
	{
		for (int i = 0; i < sStages.Count; ++i) {
			if (sStages[i].Name == name) return sStages[i];
		}
		return null;
	}

	// The stage's place in the draw order (0 is drawn first); -1 if it is not added.
	public static int GetStageIndex (FStage stage)
	{
		return sStages.IndexOf (stage);
	}

	public static void AddStage (FStage stage)
	{
		AddStageAtIndex (stage, sStages.Count);
	}

	public static void AddStageAtIndex (FStage stage, int index)
	{
		// A stage already in the list is only moved and is not told twice that it was added.
		if (sStages.Contains (stage)) {
			sStages.Remove (stage);
			// The index is clamped after removal, so a too large index puts the stage last and a
			// negative one first.
			sStages.Insert (Mathf.Clamp (index, 0, sStages.Count), stage);
			return;
		}
		sStages.Insert (Mathf.Clamp (index, 0, sStages.Count), stage);
		stage.HandleAddedToStage ();
	}

	public static void RemoveStage (FStage stage)
	{
		// Only a stage that was in the list is told it left.
		if (!sStages.Remove (stage)) return;
		stage.HandleRemovedFromStage ();
	}

	protected void Update ()
	{
		// Stages take the new extents before actions run and redraws happen this frame.
		if (Screen != null && Screen.Update ()) {
			for (int i = 0; i < sStages.Count; ++i) sStages[i].HandleResize ();
		}

		FNodeAction.UpdateAll (Time.deltaTime);

		if (SignalUpdate != null) SignalUpdate ();

		// Iterating a copy lets a redraw add or remove stages without disturbing this loop.
		List<FStage> stages = new List<FStage> (sStages);
		for (int i = 0; i < stages.Count; ++i) stages[i].Redraw (false, false);
	}
}
