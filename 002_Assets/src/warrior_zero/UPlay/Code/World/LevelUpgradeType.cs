// what a territory upgrade builds: the element names of a level's <UpgradeList>
public enum LevelUpgradeType
{
	None,
	Smith,
	GoldMine,
}
