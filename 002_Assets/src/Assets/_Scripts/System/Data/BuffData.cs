public class FBuffData {

	protected string mName;
	/// <summary>
	/// The name of the Attribute that is being buffed - Attack or Armor.
	/// </summary>
	public string Name { get { return mName; } set { mName = value; } }

	protected string mIcon;
	///<summary> Name of the icon to be used </summary>
	public string Icon { get { return mIcon; } set { mIcon = value; } }

	protected float mBonus;
	/// <summary>
	/// The bonus value to the Attribute
	/// </summary>
	public float Bonus { get { return mBonus; } set { mBonus = value; } }

	protected float mTotal;
	/// <summary>
	/// The bonus value as a percentage of the power
	/// </summary>
	public float Total { get { return mTotal; } set { mTotal = value; } }

	/// <summary>
	/// Starts with empty strings and a zero bonus, so an unset buff has no name, no icon and no
	/// effect, and never null strings.
	/// </summary>
	public FBuffData() {
		mName = string.Empty;
		mIcon = string.Empty;
		mBonus = 0.0f;
		mTotal = 0.0f;
	}
}
