using System.Linq;
using UnityEngine;

/// <summary>
/// Widget for showing and using arena setting.
/// </summary>
public class WidgetArenaSetting : MonoBehaviour
{
	[SerializeField]
	private UILabel m_label_arena_name;
	[SerializeField]
	private UILabel m_label_arena_level;

	/// <summary>
	/// Gets the selected arena value for this widget.
	/// </summary>
	/// <value>The value.</value>
	public Arena Value
	{ get; private set; }

	/// <summary>
	/// Sets the value for this widget.
	/// </summary>
	/// <param name="arena">Arena value.</param>
	public void set_value(Arena arena)
	{
		Value = arena;
		refresh();
	}

	/// <summary>
	/// Handles onclick invocation of clan region popup from ingame set up screen.
	/// </summary>
	public void on_clan_region_browse_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupClanRegion>().show();
	}

	/// <summary>
	/// Only fills in a value when none was set, so an arena chosen earlier survives the widget
	/// being disabled and enabled again; with no match for the profile's arena ID, set_value
	/// receives null.
	/// </summary>
	private void OnEnable()
	{
		if (Value == null)
		{
			int arena_id = Main.PlayerProfileManager.LocalProfile.ArenaID;
			Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas
					  .FirstOrDefault(x => x.ID == arena_id);
			set_value(arena);
		}
	}

	/// <summary>
	/// On arena next button click.
	/// <note>
	/// Moves to the next arena in the arena manager list, wrapping aroung to the first element.
	/// </note>
	/// </summary>
	public void on_arena_next_click()
	{
		var arenas = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas;

		// Matches by ID, not by reference, so a Value that is a different instance of the same
		// arena still finds its place in the list.
		var arena_current = arenas.FirstOrDefault(x => x.ID == Value.ID);

		// If the current arena is not in the list, IndexOf gives -1 and this becomes 0, so the
		// first arena is picked.
		var i_next = arenas.IndexOf(arena_current) + 1;

		// Wraps to the first arena past the end; for a list of 3 at index 2, i_next is 3 and index
		// 0 is used.
		arena_current = arenas[arenas.is_index_valid(i_next) ? i_next : 0];
		set_value(arena_current);
		refresh();
	}

	/// <summary>
	/// On arena previous button click.
	/// <note>
	/// Moves to the previous arena in the arena manager list, wrapping aroung to the last element.
	/// </note>
	/// </summary>
	public void on_arena_previous_click()
	{
		var arenas = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas;

		var arena_current = arenas.FirstOrDefault(x => x.ID == Value.ID);

		// If the current arena is not in the list, IndexOf gives -1 and this becomes -2, so the
		// wrap below picks the last arena.
		var i_previous = arenas.IndexOf(arena_current) - 1;

		// Wraps to the last arena before the start; from index 0, i_previous is -1 and index Count
		// - 1 is used.
		arena_current = arenas[arenas.is_index_valid(i_previous) ? i_previous : arenas.Count - 1];
		set_value(arena_current);
		refresh();
	}

	/// <summary>
	/// Refresh this instance.
	/// </summary>
	public void refresh()
	{
		// Value must be non-null here, so this throws if OnEnable found no arena matching the
		// profile.
		m_label_arena_name.text = Value.Name;
		m_label_arena_level.text = Value.DisplayArenaLevel;
	}
}
