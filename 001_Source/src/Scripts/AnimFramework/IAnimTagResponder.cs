// told by FAnimRunner when a tag of the playing anim is reached, when a looping anim wraps and when an anim ends
public interface IAnimTagResponder
{
	void FireTag(FAnimTag tag);
	void FireLoopTag(int actionID);
	void FireEndTag(int actionID);
}
