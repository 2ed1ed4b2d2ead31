// Stand-in for the Tapjoy plug-in (no offer network here): it never connects and holds no points. As the
// real one does, it answers through methods named by string on the behaviours of the handler GameObject.
using System.Reflection;
using UnityEngine;

public static class TapjoyPlugin
{
	static string sHandlerName;

	public static void SetCallbackHandler(string handlerName)
	{
		sHandlerName = handlerName;
	}

	public static void RequestTapjoyConnect(string appId, string secretKey)
	{
		Answer("TapjoyConnectFail", "No connection.");
	}

	public static void GetTapPoints()
	{
		Answer("TapPointsLoadedError", "Not connected.");
	}

	public static int QueryTapPoints() { return 0; }

	public static void SpendTapPoints(int points)
	{
		Answer("TapPointsSpendError", "Not connected.");
	}

	public static void ShowOffers() { }

	static void Answer(string method, string message)
	{
		GameObject handler = sHandlerName != null ? GameObject.Find(sHandlerName) : null;
		if (handler == null) return;
		foreach (MonoBehaviour mb in handler.GetComponents<MonoBehaviour>())
		{
			MethodInfo m = mb.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null);
			if (m != null) m.Invoke(mb, new object[] { message });
		}
	}
}
