/*
 * Holds per-object flags that are set only through serialization and exposed read-only.
 * AutoFormatter's child pass reads ZeroOutZ, ScaleToOne and ScaleRounding to decide whether that
 * child's Z is kept and whether its scale is reset or rounded.
 */
using UnityEngine;

public class AutoFormatterSettings : MonoBehaviour {
	#region Properties

	[SerializeField]
	private bool m_zero_out_z;
	
	[SerializeField]
	private bool m_scale_to_one;

	[SerializeField]
	private bool m_scale_rounding;

	[SerializeField]
	private bool m_ignore_children;

	#endregion Properties

	#region Accessors

	public bool ZeroOutZ {
		get {
			return m_zero_out_z;
		}
	}
	
	public bool ScaleToOne {
		get {
			return m_scale_to_one;
		}
	}
	
	public bool ScaleRounding {
		get {
			return m_scale_rounding;
		}
	}

	public bool IgnoreChildren {
		get {
			return m_ignore_children;
		}
	}
	#endregion Accessors
}
