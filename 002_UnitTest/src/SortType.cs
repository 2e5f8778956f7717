/// <summary>
/// Orders for SortingHelper.sort.
/// </summary>
public enum SortType
{
	Weight = 0,
}
