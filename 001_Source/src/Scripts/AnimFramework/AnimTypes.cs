// anim types every anim def may use; FAnimDefManager gives them the first type IDs, in this order
public enum AnimTypes
{
	Idle,
}

public enum AnimTagTypes
{
	Unknown,
	Attack,
	Sound,
	Data,
	Spawn,
	CallMethod,
	ImpactEffect,
}
