// What a hero squad entry of the hero panel asks its owner: whether the hero is training the entry's
// item type (the index-th one in its queue), and how far along.
public interface IHeroSquadEntryResponder
{
	bool IsTraining(FItemType it, int index, out float progress);
}
