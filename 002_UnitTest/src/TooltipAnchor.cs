/*
 * Marks a spot a tooltip attaches to, exposing its inspector-set placement and tooltip type and
 * the screen position of its transform.
 */
using UnityEngine;

public class TooltipAnchor : MonoBehaviour
{
    #region Inspector
    [SerializeField] private TooltipPlacement m_placement;
    [SerializeField] private TooltipType m_tooltip_type;
    #endregion

    #region Cache
    private Transform m_transform;
    #endregion

    #region Properties
    public TooltipPlacement Placement
    {
        get { return m_placement; }
    }

    public Vector3 ScreenPosition
    {
        get { return GameHelperVelrerio.screen_position(m_transform); }
    }

    public TooltipType TooltipType
    {
        get { return m_tooltip_type; }
    }
    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        // ScreenPosition reads this cached transform, so it is valid only after Awake.
        m_transform = transform;
    }
    #endregion
}
