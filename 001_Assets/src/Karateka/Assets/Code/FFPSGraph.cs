/*
 * Draws a rolling graph of the last 100 frame times as a coloured line on the debug page. Enable
 * creates a persistent singleton object on first use and then switches it on or off. PageDebugInit
 * attaches the line node while that object is active and detaches it otherwise. Update refills
 * every point and colour from the circular buffer each frame.
 */
using UnityEngine;

public class FFPSGraph : MonoBehaviour
{
	protected CircularBuffer<float> mFrameTimes = new CircularBuffer<float>(cFrameHistory, true);
	protected float mLastTime = 0;

	const int cFrameHistory = 100;
	const float cMaxFrameTime = 0.2f;
	const float cTargetFrameTime = 0.018f;
	const float cWarningFrameTime = 0.034f;
	const float cLineWidth = 2.0f;
	const float cWidth = 400;
	const float cHeight = 400;

	private FLineNode mGraph;
	public FLineNode Graph{ get { return mGraph; } }

	protected static FFPSGraph msFPSGraph;
	public static FFPSGraph Instance{ get { return msFPSGraph; } }

	public static void Enable(bool enable)
	{
		if (enable && msFPSGraph == null)
		{
			GameObject go = new GameObject("zzzzzzFPSGraph");
			GameObject.DontDestroyOnLoad(go);
			go.layer = FPhysicsLayers.UIIndex;
			msFPSGraph = go.AddComponent<FFPSGraph>();
		}
		if (msFPSGraph != null)
		{
			msFPSGraph.gameObject.SetActive(enable);

			if (FApp.HUD != null)
			{
				PageDebugInit(FApp.HUD.PageDebug);
			}
		}
	}

	public static void PageDebugInit(FPageDebug page)
	{
		// The graph node is created in Start, so this does nothing until the component's Start has
		// run. The node is anchored at the screen's bottom-left corner.
		if (page != null && Instance != null && Instance.Graph != null)
		{
			Instance.Graph.x = -Futile.Screen.HalfWidth;
			Instance.Graph.y = -Futile.Screen.HalfHeight;
			if (msFPSGraph.gameObject.activeSelf)
			{
				page.AddChild(Instance.Graph);
			}
			else
			{
				page.RemoveChild(Instance.Graph);
			}
		}
	}

	void Start()
	{
		mGraph = new FLineNode(cLineWidth);
		mLastTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		// Real time since startup is not affected by Time.timeScale, so slowed or paused gameplay
		// still records true frame durations.
		float time = Time.realtimeSinceStartup - mLastTime;
		mLastTime = Time.realtimeSinceStartup;

		float frameTime = time;
		mFrameTimes.Put(frameTime);

		float maxFrameTime = 0;

		mGraph.Points.Clear();
		mGraph.Colors.Clear();

		int index = 0;
		foreach (float value in mFrameTimes)
		{
			if (value > maxFrameTime)
			{
				maxFrameTime = value;
			}

			float frameValue = value;
			frameValue = Mathf.Min(cMaxFrameTime, frameValue);

			// Samples sit 4 units apart, so 100 samples span 396 units. Height is 2000 units per
			// second: for example, 0.034 s maps to 68, and anything at or above 0.2 s is clamped
			// to 400.
			mGraph.Points.Add(new Vector2(((float)index) * 4, frameValue * (cHeight / cMaxFrameTime)));

			// Red have lower than 30 fps
			if (value > cWarningFrameTime)
			{
				mGraph.Colors.Add(Color.red);
			}
			else if (value > cTargetFrameTime)
			{
				// Frames over 0.018 s (about 55 fps) but not over 0.034 s land here. Colour-blind
				// mode uses blue and white instead of yellow and green.
				if (FConfig.ColorBlindFPSGraph)
				{
					mGraph.Colors.Add(Color.blue);
				}
				else
				{
					mGraph.Colors.Add(Color.yellow);
				}
			}
			else
			{
				if (FConfig.ColorBlindFPSGraph)
				{
					mGraph.Colors.Add(Color.white);
				}
				else
				{
					mGraph.Colors.Add(Color.green);
				}
			}
			index++;
		}

		mGraph.Invalidate();
	}
}
