// Stands in for NGUI (the interface kit): UICenterOnChild, which springs a scroll view so a child sits at its centre. Written from the callers.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	[SerializeField] float m_spring_strength = 8f;

	public void CenterOn(Transform target)
	{
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel == null || target == null)
		{
			return;
		}

		// Offset of the target from the centre of the visible region, in the panel's space.
		Transform panel_transform = panel.cachedTransform;
		Vector4 range = panel.drawCallClipRange;
		Vector3 offset = panel_transform.InverseTransformPoint(target.position) - new Vector3(range.x, range.y, 0f);
		UIScrollView scroll_view = panel.GetComponent<UIScrollView>();
		if (scroll_view != null && !scroll_view.canMoveHorizontally)
		{
			offset.x = 0f;
		}
		if (scroll_view != null && !scroll_view.canMoveVertically)
		{
			offset.y = 0f;
		}
		offset.z = 0f;

		SpringPanel.Begin(panel.cachedGameObject, panel_transform.localPosition - offset, m_spring_strength);
	}
}
