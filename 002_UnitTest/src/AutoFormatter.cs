using System.Diagnostics;
using UnityEngine;

/// <summary>
/// This class handles automatic formatting rules that should be applied
/// for all elements within the ui. For example, all elements at runtime
/// should have a Z position equalling Zero.
/// </summary>
[ExecuteInEditMode]
public class AutoFormatter : MonoBehaviour
{
	#region Properties

	[SerializeField]
	private Font				m_font;

	private Transform			m_transform;

	#endregion Properties

	#region Public Methods
	
	[Conditional("UNITY_EDITOR")]
	public void editor_inject_font() {
		
		if(Application.isPlaying || null == m_font)
		{
			return;
		}
		
		// Inactive children are included, so hidden labels get the font as well.
		UILabel[] labels = this.GetComponentsInChildren<UILabel>(true);
		for(int i = 0; i < labels.Length; ++i)
		{
			UILabel label = labels[i];
			label.trueTypeFont = this.m_font;
		}
	}

	[Conditional("UNITY_EDITOR")]
	public void editor_format_all() {
		
		m_transform = transform;
	}
	
	#endregion Public Methods

	#region Private Methods
	
	[Conditional("UNITY_EDITOR")]
	private void update_children(Transform t) {
		
		// Only direct children are visited; grandchildren are not touched by this method.
		foreach(Transform child in t)
		{
			// Check for a settings component
			AutoFormatterSettings settings = child.GetComponent<AutoFormatterSettings>();
			
			// Also round any box collider values
			BoxCollider collider = child.gameObject.GetComponent<BoxCollider>();
			
			if(null != collider)
			{
				collider.center = new Vector3(Mathf.RoundToInt(collider.center.x),
											  Mathf.RoundToInt(collider.center.y),
											  Mathf.RoundToInt(collider.center.z));
				
				collider.size = new Vector3(	Mathf.RoundToInt(collider.size.x),
												Mathf.RoundToInt(collider.size.y),
												Mathf.RoundToInt(collider.size.z));
			}
			
			// Update the z value
			float z = (null != settings && !settings.ZeroOutZ) ? (int)child.localPosition.z : 0.0f;

			// The int casts truncate rather than round, unlike the collider values above, which
			// use RoundToInt.
			child.localPosition = new Vector3(	(int)child.localPosition.x,
												(int)child.localPosition.y,
												z);

			// Should we apply the scale to one logic?
			if(null == settings || settings.ScaleToOne)
			{
				child.localScale = Vector3.one;
			}
			
			else if(settings.ScaleRounding)
			{
				child.localScale = new Vector3( Mathf.RoundToInt(child.localScale.x),
												Mathf.RoundToInt(child.localScale.y),
												Mathf.RoundToInt(child.localScale.z));
			}
		}
	}

	private void Awake() {
		m_transform = transform;
	}
	
	#endregion Private Methods
}
