// An object that FDelayedDestroyQueue disposes of later (at a safe point in the frame) instead of at once.
public interface IDelayedDispose
{
	void DelayedDispose();
}
