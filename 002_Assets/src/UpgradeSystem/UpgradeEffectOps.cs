// how an upgrade effect combines its value with a property: Op="Add" and so on
public enum UpgradeEffectOps
{
	Set,
	Add,
	Subtract,
	Multiply,
	Divide,
}
