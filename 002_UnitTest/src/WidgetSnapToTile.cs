/*
 * Each time the object is enabled, it moves to the position GameHelperVelrerio.screen_position
 * gives for the board tile at the serialized index. An invalid index or a missing tile leaves the
 * object where it is.
 */
using UnityEngine;

public class WidgetSnapToTile : MonoBehaviour
{
    #region Inspector properties
    [SerializeField] private IntVector2 m_board_position;
    #endregion

    Transform m_transform;

    public void snap_to_tile(IntVector2 position)
    {
        if (!BoardManager.Instance.is_valid_index(position))
        {
            return;
        }

        Transform t = BoardManager.Instance.get_tile_transform(position);
        if (t == null)
        {
            return;
        }

        m_transform.position = GameHelperVelrerio.screen_position(t);
    }

    private void OnEnable() { snap_to_tile(m_board_position); }

    protected virtual void Awake()
    {
        // Cached in Awake, which Unity runs before OnEnable, so the snap in OnEnable can use it.
        m_transform = transform;
    }
}
