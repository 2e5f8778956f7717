/// <summary>
/// Data that scrollable lists show and SortingHelper sorts.
/// </summary>
public interface ISortable
{
	string DisplayName { get; }
	string ObjectName { get; }
	int SortWeight { get; }
}
