/*
 * Connects to the Tapjoy plugin and spends the player's whole tap point balance in one request.
 * Init creates a persistent object that receives plugin callbacks by name. Resuming the app calls
 * RefreshPoints; its balance callback TapPointsLoaded triggers SpendTapPoints, and the spend
 * callbacks clear the pending amount. WaitingForGetTapPoints and mLastAmountSpent each keep only
 * one request in flight.
 */
using UnityEngine;

public class FTapjoy : MonoBehaviour
{
	/// <summary>
	/// Amount of the spend request in flight; a nonzero value blocks further spends until a spend
	/// callback resets it.
	/// </summary>
	protected static int mLastAmountSpent = 0;

	public static bool IsReady { get; set; }
	public static bool WaitingForGetTapPoints { get; set; }

	//--------------------------------------------------
	//--------------------------------------------------
	public static void Init()
	{
		// Outside play mode nothing is created or connected.
		if(Application.isPlaying)
		{
			GameObject go = new GameObject("zTapjoy");
			// Kept across scene loads so callbacks keep finding the handler.
			DontDestroyOnLoad(go);
			go.AddComponent<FTapjoy>();

			IsReady = false;

			// The plugin gets the object's name so it can address its callbacks to the FTapjoy
			// component.
			TapjoyPlugin.SetCallbackHandler(go.name);

			if (Application.platform == RuntimePlatform.Android)
			{
				TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_ANDROID_APP_ID", "YOUR_TAPJOY_ANDROID_SECRET_KEY");
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_IOS_APP_ID", "YOUR_TAPJOY_IOS_SECRET_KEY");
			}
		}
	}

    public void OnApplicationPause(bool pause)
    {
        // Refreshes only on resume, not on pause.
        if (!pause)
        {
            RefreshPoints();
        }
    }

	//--------------------------------------------------
	//--------------------------------------------------
	public static void RefreshPoints()
	{
		// Ignored while a balance request is outstanding; TapPointsLoaded or TapPointsLoadedError
		// clears the flag.
		if(WaitingForGetTapPoints) return;

		WaitingForGetTapPoints = true;
		TapjoyPlugin.GetTapPoints();
	}

	//--------------------------------------------------
	//--------------------------------------------------
	public static void ShowOffers()
	{
		FApp.TrackScreenView("TapjoyOffers");
		TapjoyPlugin.ShowOffers();
	}

	#region callback methods from Objective-C

	public void TapjoyConnectSuccess(string message)
	{
		IsReady = false;
	}

	public void TapjoyConnectFail(string message)
	{
		IsReady = false;
	}

	public void TapPointsLoaded(string message)
	{
		IsReady = true;
		WaitingForGetTapPoints = false;
		SpendTapPoints();
	}

	//--------------------------------------------------
	//--------------------------------------------------
	protected void SpendTapPoints()
	{
		if(!IsReady) return;

		// One at a time please...
		if(mLastAmountSpent > 0) return;

		// Example: a balance of 30 sends SpendTapPoints(30) and records 30; a balance of zero or
		// less sends nothing.
		int amount = TapjoyPlugin.QueryTapPoints();
		if(amount <= 0) return;
		TapjoyPlugin.SpendTapPoints(amount);
		mLastAmountSpent = amount;
	}

	public void TapPointsLoadedError(string message)
	{
		// Clearing the flag lets the next RefreshPoints retry.
		WaitingForGetTapPoints = false;
	}

	public void TapPointsSpent(string message)
	{
		int amount = 0;

		amount = mLastAmountSpent; // Trust that taping points amount was the same as the amount query...
		if(amount > 0)
		{
		}

		// Reset after either outcome so the next balance load can spend again.
		mLastAmountSpent = 0;
	}

	public void TapPointsSpendError(string message)
	{
		mLastAmountSpent = 0;
	}

	public void TapPointsAwarded(string message)
	{
	}

	public void TapPointsAwardError(string message)
	{
	}

	public void CurrencyEarned(string message)
	{
	}

	public void FullScreenAdLoaded(string message)
	{
	}

	public void FullScreenAdError(string message)
	{
	}

	public void DailyRewardAdLoaded(string message)
	{
	}

	public void DailyRewardAdError(string message)
	{
	}

	public void DisplayAdLoaded(string message)
	{
	}

	public void DisplayAdError(string message)
	{
	}

	public void VideoAdStart(string message)
	{
	}

	public void VideoAdError(string message)
	{
	}

	public void VideoAdComplete(string message)
	{
	}

	#endregion
}
