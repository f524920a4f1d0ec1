/// <summary>
/// Tracks one use of a consumable type: Initialize binds the proto and id and resets to Ready, and
/// Start moves it to Active only after CanStart passes and one unit is spent from the player's
/// stock.
/// </summary>
public class FConsumable
{
    public FConsumable() { }

    public FConsumableProto Proto { get; set; }
    public int ID { get; set; }

    public enum States
    {
        Ready,
        Active,
        Complete
    }
    public States State { get; set; }
    public bool Ready { get { return State == States.Ready; } }
    public bool Active { get { return State == States.Active; } }
    public bool Complete { get { return State == States.Complete; } }

    public virtual void Initialize(FConsumableProto proto, int id)
    {
        Proto = proto;
        ID = id;
        State = States.Ready;
    }

    public virtual bool CanStart()
    {
        if (Proto == null)
            return false;

        if (Ready == false)
            return false;

		if (FApp.PlayerData.GetConsumableAmount(Proto.Name) <= 0)
			return false;

		return true;
	}

	public virtual bool Start()
    {
        if (Proto == null)
            return false;

		if (CanStart() == false)
			return false;

		// CanStart already saw a positive stock, but if the spend still reports false the state
		// stays Ready, so a later Start can try again.
		if (FApp.PlayerData.SpendConsumable(Proto.Name, 1) == false)
			return false;

		State = States.Active;
        return true;
    }

    public virtual void Update(float deltaTime)
    {

    }
}
