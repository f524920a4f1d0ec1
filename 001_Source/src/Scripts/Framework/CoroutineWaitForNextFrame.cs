// ---------------------------------------------------
// yielded by a coroutine to wait one frame: like any object that is not a YieldInstruction, it resumes the coroutine next frame
public sealed class CoroutineWaitForNextFrame
{
	public static readonly CoroutineWaitForNextFrame Global = new CoroutineWaitForNextFrame();

	private CoroutineWaitForNextFrame()
	{
	}
}
