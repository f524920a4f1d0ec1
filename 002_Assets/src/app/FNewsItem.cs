/// <summary>
/// Data for one news entry: id, title, description, URL and a popup flag.
/// </summary>
public class FNewsItem
{
    public int ID { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string URL { get; set; }
    public bool Popup { get; set; }
}
