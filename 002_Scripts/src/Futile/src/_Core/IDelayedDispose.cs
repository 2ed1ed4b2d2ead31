using System;

// Something whose resources are released later on the main thread (FDelayedDestroyQueue).
public interface IDelayedDispose
{
	void DelayedDispose ();
}
