/*
 * In the editor, destroys its own GameObject at Awake when the serialized test flag or the static
 * TEST_IN_EDITOR flag is set; outside the editor Awake does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.iOS;

public class DeviceBasedDestroy : MonoBehaviour {
	#region Properties
	
	[SerializeField]
	private List<DeviceGeneration> m_black_listed_iphones;

	[SerializeField]
	private bool m_test_in_editor;

	private static bool TEST_IN_EDITOR = false;

	#endregion Properties

	#region Built In Methods
	
	private void Awake() {
		
		// In the editor, destroy this object when testing is enabled
		if(Application.isEditor) {
			if(m_test_in_editor || TEST_IN_EDITOR) {
				Destroy(gameObject);
			}
		}
	}
	#endregion Built In Methods
}
