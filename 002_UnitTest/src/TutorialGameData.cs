/*
 * Wraps an integer index as an ISortable that uses it for display name, object name and sort
 * weight.
 */
using System;
public class TutorialGameData : ISortable 
{
	public TutorialGameData(int index)
	{
		Index = index;
	}
	
	public int Index { get; private set; }
	public string DisplayName { get { return Index.ToString(); } }
	public string ObjectName { get { return Index.ToString(); } }
	public int SortWeight { get { return Index; } }
}
