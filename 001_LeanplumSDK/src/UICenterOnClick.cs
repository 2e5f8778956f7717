/*
 * Centers the clicked object in its scroll view: an enabled UICenterOnChild parent handles it if
 * present, otherwise a clipped parent panel springs to an offset computed here.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Center Scroll View on Click")]
public class UICenterOnClick : MonoBehaviour
{
    [SerializeField]
    private bool m_use_z_position;

    private void OnClick()
    {
        UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(base.gameObject);
        UIPanel panel = NGUITools.FindInParents<UIPanel>(base.gameObject);
        if (center != null)
        {
            // A centerer that exists but is disabled makes the click do nothing; the panel
            // fallback is not tried.
            if (center.enabled)
            {
                center.CenterOn(base.transform);
            }
        }
        else if ((panel != null) && (panel.clipping != UIDrawCall.Clipping.None))
        {
            UIScrollView component = panel.GetComponent<UIScrollView>();
            // Negating the object's position in panel space gives the panel offset that moves it
            // to the origin, e.g. (0,120,0) becomes (0,-120,0).
            Vector3 vector = -panel.cachedTransform.InverseTransformPoint(base.transform.position);
            if (!component.canMoveHorizontally)
            {
                vector.x = panel.cachedTransform.localPosition.x;
            }
            if (!component.canMoveVertically)
            {
                vector.y = panel.cachedTransform.localPosition.y;
            }
            if (!this.m_use_z_position)
            {
                vector.z = panel.cachedTransform.localPosition.z;
            }
            if (component.canMoveVertically)
            {
                // Only the vertical target is clamped to the scroll view's YMin..YMax range; x is
                // left unclamped.
                vector.y = Mathf.Clamp(vector.y, component.YMin, component.YMax);
            }
            // The panel springs to the target with strength 6.
            SpringPanel.Begin(panel.cachedGameObject, vector, 6f);
        }
    }
}
