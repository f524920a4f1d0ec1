// the anim an FAnimRunner plays: which clip, how fast, how far along
public class FAnimState
{
	public int AnimTypeID { get; set; }
	public int ActionID { get; set; }
	public FAnimEntry Entry { get; set; }
	public float Speed { get; set; }
	// seconds one play takes at Speed
	public float Duration { get; set; }
	// seconds played since the start or the last wrap
	public float Time { get; set; }
	public bool Loop { get; set; }
	// index of the next tag of Entry to fire
	public int NextTag { get; set; }
}
