// Something that frees itself later on the main thread (FDelayedDestroyQueue.RequestDelayedDispose).
public interface IDelayedDispose
{
	void DelayedDispose ();
}
