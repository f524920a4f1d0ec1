/*
 * Holds priority values for one abstract item type, optionally tied to a named player.
 * ParseTypePriorityNode builds an entry from an XML element. It rejects the element when the name
 * is missing or the type does not resolve. PlayerID stays -1 until StartGame resolves the player
 * name through the world.
 */
using System.Xml;

public class FTypePriority
{
    public string TypeName;
    public int TypeID;
    public string PlayerName;
    public int PlayerID;
    public float Priority;
    public float AttackMovePriority;

    public FTypePriority() { TypeName = string.Empty; TypeID = -1; PlayerName = string.Empty; PlayerID = -1; Priority = 1f; AttackMovePriority = 1f; }

    public static FTypePriority ParseTypePriorityNode(XmlElement root)
    {
        if (root == null) { return null; }
        FTypePriority typePriority = new FTypePriority();
        typePriority.TypeName = root.GetAttrib("Name");
        if (!FUtil.Valid(typePriority.TypeName)) { return null; }
        typePriority.TypeID = FApp.ItemTypeManager.GetAbstractTypeID(typePriority.TypeName);
        if (typePriority.TypeID < 0) { return null; }
        typePriority.PlayerName = root.GetAttrib("Player");
        // Both priorities default to 1 when their attribute is absent.
        typePriority.Priority = root.GetAttrib("Value", 1f);
        typePriority.AttackMovePriority = root.GetAttrib("AttackMoveValue", 1f);
        return typePriority;
    }
    public FTypePriority DeepCopy(FAIArmy army)
    {
        return new FTypePriority() { TypeName = TypeName, TypeID = TypeID, PlayerName = PlayerName, PlayerID = PlayerID, Priority = Priority, AttackMovePriority = AttackMovePriority };
    }
    public void StartGame()
    {
        // resolve player ID
        if (FApp.World != null && FUtil.Valid(PlayerName))
        {
            FPlayer player = FApp.World.GetPlayer(PlayerName);
            // An unknown or empty player name leaves PlayerID unchanged, which is -1 unless a copy
            // carried a resolved ID.
            if (player != null) { PlayerID = player.ID; }
        }
    }
}
