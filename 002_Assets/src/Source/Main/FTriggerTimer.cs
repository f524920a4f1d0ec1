using UnityEngine;

// a named countdown the triggers of one manager share: <Timer Name="Wave1" Duration="120" Running="true"/>
public class FTriggerTimer
{
	public string Name { get; set; }
	public float Duration { get; set; }
	public float Elapsed { get; set; }
	public bool Running { get; set; }
	public bool Expired { get { return Elapsed >= Duration; } }

	public void Update(float deltaTime)
	{
		if (Running && !Expired)
		{
			Elapsed = Mathf.Min(Duration, Elapsed + deltaTime);
		}
	}

	public float GetProgress()
	{
		return Duration > FUtil.Epsilon ? Mathf.Clamp01(Elapsed / Duration) : 1.0f;
	}

	public string GetTimeString()
	{
		return FUtil.FormatTime(Duration - Elapsed);
	}
}
