using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static method container similar to GameHelper, but these methods are for "velrerio" data.
/// </summary>
public static class GameHelperVelrerio
{
    const float RAY_CAST_DISTANCE = 100;
    const int DATE_REFRESH_HOUR = 11; // Hour (UTC) at which the date (for things like Check-In records) refreshes

    #region Components

    /// <summary>
    /// "Extension method" that can be invoked publically to easily achieve wanted functionality.
    /// </summary>
    public static T[] get_sorted_components_in_direct_children<T>(this GameObject obj, bool include_inactive = false) where T : Component
    {
        // Despite the method name, no sorting happens here; the order is whatever GameHelper
        // returns.
        return GameHelper.get_components_in_direct_children<T>(obj.transform, include_inactive);
    }

    /// <summary>
    /// The same for the object of a component, such as a grid or a transform.
    /// </summary>
    public static T[] get_sorted_components_in_direct_children<T>(this Component obj, bool include_inactive = false) where T : Component
    {
        return obj.gameObject.get_sorted_components_in_direct_children<T>(include_inactive);
    }

    #endregion

    #region Collection Related

    /// <summary>
    /// Shuffles the order of items in an ILIST . This works like you'd imagine, it's algorithm is the e-
    /// quivalent of shuffling cards. It uses the Fisher-Yates method of doing things. You can visit the
    /// Wikipedia page here: http://en.wikipedia.org/wiki/Fisher-Yates_shuffle to get a good idea of the
    /// algorithm works.
    /// </summary>
    public static void shuffle<T>(this IList<T> list)
    {
        int n = list.Count; // Gets the number of elements in the ILIST object.
        while (n > 1) { // Runs as long as there is anything left in the ILIST object.
            n--; // Reduces our array by one each iteration.
            // The upper bound is exclusive, so k falls in [0, n], which may be n itself. That
            // keeps the shuffle unbiased. Lists of 0 or 1 items are left unchanged.
            int k = UnityEngine.Random.Range(0, n + 1); // Gets a random number based on the number of figures left in the ILIST.
            T value = list[k]; // Gets the Kth value in ILIST.
            list[k] = list[n]; // Sets the Kth value equal to the Nth Figure.
            list[n] = value; // And sets the nth value equal to K!
        }
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Invoke an action once the game is no longer paused. The action is invoked once additional delay has been fulfilled
    /// NOTE: After game is unpaused, the additional delay time will start counting down (further helps prevent awkward
    /// timings due to pausing for animations or whatever)
    /// </summary>
    /// <param name="additional_delay">Additional delay once game leaves paused state</param>
    /// <param name="end_of_frame">Should we wait until the end of frame to perform the action</param>
    public static void wait_while_paused(this MonoBehaviour script, Action action, float additional_delay = 0f, bool end_of_frame = false)
    {
        // A destroyed MonoBehaviour compares equal to null in Unity, so the action is silently
        // dropped.
        if (script == null)
            return;
        script.StartCoroutine(wait_while_paused_coroutine(action, additional_delay, end_of_frame));
    }

    /// <summary>
    /// Coroutine method for above ^
    /// </summary>
    static IEnumerator wait_while_paused_coroutine(Action action, float additional_delay, bool end_of_frame)
    {
        float remaining_delay = additional_delay;
        // The delay only counts down while the world is unpaused, so a pause in the middle extends
        // the total wait.
        while (remaining_delay > 0f || Main.IsWorldPaused)
        {
            if (!Main.IsWorldPaused)
                remaining_delay -= Time.fixedDeltaTime;
            yield return null;
        }

        // Should we also wait until the end of the frame
        if (end_of_frame)
            yield return new WaitForEndOfFrame();

        // Invoke the action
        action();
    }
    #endregion

    #region Vector2 Related

    /// <summary>
    /// Converts a world position to a position in the 2D UI camera's world space
    /// NOTE: This method doesn't really use *any* camera view (or clipping) methods,
    ///       so it's a bit coarse and should probably only be used to position "simple"
    ///       2D objects on screen (damage trails, healing splats, etc)
    /// </summary>
    public static Vector2 screen_position(this Transform transform)
    {
        return transform.screen_position(Vector3.zero);
    }
    public static Vector2 screen_position(this Transform transform, Vector3 offset)
    {
        Vector3 position = transform.position + offset;

        // Defaults to the game camera. Objects on the UI layers are projected with their own UI
        // camera instead.
        Camera camera = Main.Camera ?? Camera.main;
        if (transform.gameObject.layer == LayerDefinitions.UI)
        {
            camera = UIManager.Camera2D;
        }
        else if (transform.gameObject.layer == LayerDefinitions.UI3D)
        {
            camera = UIManager.Camera3D;
        }

        Vector3 screen_point = camera.WorldToScreenPoint(position);
        // The screen point is converted back into the 2D UI camera's world space, so the result
        // can be used to place UI objects.
        return UIManager.Camera2D.ScreenToWorldPoint(screen_point);
    }
    #endregion

    #region PlayerResourceChangeData

    /// <summary>
    /// Add all change amounts together, by resource
    /// </summary>
    public static int total_change_amount(this IList<PlayerResourceChangeData> data, PlayerResourceType resource_type)
    {
        // A null list counts as a total of zero.
        if (data == null)
            return 0;
        var return_value = 0;
        var count = data.Count;
        for (var i = 0; i < count; i++)
        {
            if (data[i].PlayerResourceType == resource_type)
            {
                return_value += data[i].Amount;
            }
        }

        return return_value;
    }

    /// <summary>
    /// Merges entries of the same resource type into the first one, using the type's + operator.
    /// Null entries and merged-away entries are removed at the end, so the list may shrink. The
    /// cost is O(n²).
    /// </summary>
    public static void consolidate(this List<PlayerResourceChangeData> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i] == null)
                continue;

            for (int j = i + 1; j < data.Count; j++)
            {
                if (data[j] == null)
                    continue;

                if (data[j].PlayerResourceType == data[i].PlayerResourceType)
                {
                    data[i] += data[j];
                    data[j] = null;
                }
            }
        }
        data.RemoveAll(x => x == null);
    }
    #endregion

    /// <summary>
    /// Since the refresh time has been chosen somewhat arbitrarily, this is a good place
    /// to put date condensing utilities
    /// </summary>
    public static DateTime convert_to_check_in_date(DateTime date)
    {
        // Leaves default(DateTime) unchanged. Other dates are floored to the 11:00 refresh
        // boundary, so times before 11:00 count toward the previous day's check-in.
        return date == default(DateTime) ? date : MathHelper.floor_to_time(date, DATE_REFRESH_HOUR, 0, 0);
    }

    #region GiftWithPurchase

    public static int get_amount(this IList<GiftWithPurchase> gifts, PlayerResourceType player_resource_type)
    {
        if (gifts == null)
            return 0;
        var return_value = 0;
        for (int i = 0; i < gifts.Count; i++)
        {
            // Null gifts and gifts that are not IsValid contribute nothing.
            if (gifts[i] != null && gifts[i].IsValid)
            {
                return_value += gifts[i].get_amount(player_resource_type);
            }
        }

        return return_value;
    }
    #endregion

    #region Positions, Paths

    /// <summary>
    /// When clear is false, new positions are appended to the existing list.
    /// </summary>
    public static void update_position_list(this List<IntVector2> positions, IList position_data, bool clear = true)
    {
        if (positions == null)
            return;

        // Clear positions
        if (clear)
            positions.Clear();

        if (position_data == null || position_data.Count == 0)
            return;

        // Iterate through the Positions

        for (int i = 0; i < position_data.Count; i++)
        {
            IntVector2 position = IntVector2.create(position_data[i]);
            // Parsing stops at the first invalid entry, keeping the positions added before it.
            if (!position.IsValid)
                return;
			
			positions.Add(position);
		}
    }

    public static void update_path_list(this List<List<IntVector2>> paths, IList paths_data, bool clear = true)
    {
        if (paths == null)
            return;

        // Clear paths
        if (clear)
            paths.Clear();

        if (paths_data == null || paths_data.Count == 0)
            return;

        // Iterate through the paths
        for (int i = 0; i < paths_data.Count; i++) // These are the lists of by path.
        {
            // Entries that are not dictionaries, or are empty, are skipped rather than ending the
            // parse.
            IDictionary<string, object> path_data = paths_data[i] as IDictionary<string, object>;
            if (path_data == null || path_data.Count == 0)
                continue;
            // Path points are ordered by key using ordinal string sorting, so "10" comes before
            // "2" unless the keys are zero-padded.
            SortedDictionary<string, object> path_dictionary = new SortedDictionary<string, object>(path_data);
            List<IntVector2> path = new List<IntVector2>(path_dictionary.Count);
            foreach (var point in path_dictionary) // These are the points or Nodes of the path.
            {
                IntVector2 position = IntVector2.create(point.Value);
                // An invalid point ends the whole method, so this path and all later paths are not
                // added.
                if (!position.IsValid)
                    return;
                path.Add(position);
            }
            paths.Add(path);
        }
    }

    public static void update_position_list(this List<MoveAttackPosition> positions, IList position_data, bool clear = true)
    {
        if (positions == null)
            return;

        // Clear positions
        if (clear)
            positions.Clear();

        if (position_data == null || position_data.Count == 0)
            return;

        // Iterate through the Positions
        for (int i = 0; i < position_data.Count; i++)
        {
            MoveAttackPosition position = MoveAttackPosition.create(position_data[i] as IDictionary);
            // A null from MoveAttackPosition.create ends parsing, keeping the entries added before
            // it.
            if (position == null)
                return;
            positions.Add(position);
        }
    }
    #endregion

    /// <summary>
    /// Indicates whether a string is null, empty, or consists only of white-space characters
    /// (similar to "String.IsWhiteSpace()" in .NET >= 4.0)
    /// </summary>
    public static bool is_null_or_white_space(string s)
    {
        // Treats empty and all-whitespace strings the same as null.
        if (s == null) return true;
        for (int i = 0; i < s.Length; i++)
        {
            if (!char.IsWhiteSpace(s[i]))
                return false;
        }
        return true;
    }
}
