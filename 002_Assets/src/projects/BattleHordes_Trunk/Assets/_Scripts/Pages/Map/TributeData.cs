// The tributes a territory holds for the player (FMapTerritory and FPageMetaMap keep lists of them; nothing reads one yet).
public class TributeData
{
}
