// what kind of store item a purchase sent to the server is
public enum StoreItemCategory
{
	GearPack,
}
