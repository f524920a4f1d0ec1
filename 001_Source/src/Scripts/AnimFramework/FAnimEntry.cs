using System.Collections.Generic;
using System.Xml;

// one clip an anim type may play: <Entry Name="clip" Weight="1" Length="1.5" Loop="true"><Tag .../></Entry>
public class FAnimEntry
{
	public static class Types
	{
		public const AnimTypes Idle = AnimTypes.Idle;
	}

	protected List<FAnimTag> mTags = new List<FAnimTag>();

	public string Name { get; set; }
	public int Weight { get; set; }
	// seconds at speed 1, used when the clip itself tells no length
	public float Length { get; set; }
	public bool Loop { get; set; }
	// ordered by time
	public List<FAnimTag> Tags { get { return mTags; } }

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
		if (!Name.Valid())
		{
			return false;
		}
		Weight = root.GetAttrib("Weight", 1);
		Length = root.GetAttrib("Length", 0.0f);
		Loop = root.GetAttrib("Loop", false);

		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null || element.Name != "Tag")
			{
				continue;
			}
			FAnimTag tag = FAnimTag.CreateFromXml(element);
			if (tag == null)
			{
				UnityEngine.Debug.LogWarning("FAnimEntry: bad tag in " + Name + ": " + element.OuterXml);
				continue;
			}
			mTags.Add(tag);
		}
		mTags.Sort((a, b) => a.Time.CompareTo(b.Time));
		return true;
	}
}
