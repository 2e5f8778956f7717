/// <summary>
/// region/country from the server
/// </summary>
public class ClanRegion : ISortable
{

    /// <summary>
    /// ClanManager passes each country's position in the server reply as sort_weight, so regions
    /// sort in the order received.
    /// </summary>
    public ClanRegion(string id, string display_name, int sort_weight)
    {
        ID = id;
        DisplayName = display_name;
        SortWeight = sort_weight;
    }

    public string ID { get; private set; }

    public string DisplayName { get; private set; }

    // ISortable
    public int SortWeight { get; private set; }

    public string ObjectName { get { return ID; } }
}
