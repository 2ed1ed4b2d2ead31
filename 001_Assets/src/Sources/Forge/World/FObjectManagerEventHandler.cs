/*
 * Unity component that relays OnGetObject and OnReleaseObject calls to matching events, doing
 * nothing when no handler is attached.
 */
using UnityEngine;

public class FObjectManagerEventHandler : MonoBehaviour
{
	public delegate void EventHandler();

    public event EventHandler GetObject = null;
    public event EventHandler ReleaseObject = null;

	public void OnGetObject()
	{
		if (GetObject != null)
		{
        	GetObject();
		}
	}

	public void OnReleaseObject()
	{
		if (ReleaseObject != null)
		{
        	ReleaseObject();
		}
	}
}
