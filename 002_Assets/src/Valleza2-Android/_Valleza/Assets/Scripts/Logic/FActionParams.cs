/// <summary>
/// Per-action parameters; Init resets to a null power name and multiplier 1, and InitAttack resets
/// before setting both.
/// </summary>
public class FActionParams
{
    public string AttackPowerName { get; set; }
    public float WorkMultiplier { get; set; }

    public FActionParams()
    {
        Init();
    }

    public void Init()
    {
        AttackPowerName = null;
        WorkMultiplier = 1.0f;
    }

    public void InitAttack(string attackPowerName, float damageMultiplier)
    {
        Init();
        AttackPowerName = attackPowerName;
        WorkMultiplier = damageMultiplier;
    }
}
