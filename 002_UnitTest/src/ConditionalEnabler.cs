using System.Reflection;
using UnityEngine;

/// <summary>
/// This class will allow us to disable a component in edit mode, while allowing it
/// to be enabled at runtime.
/// </summary>
public class ConditionalEnabler : MonoBehaviour {
	[SerializeField]
	Component[] m_disable_in_edit_mode;

	private void Awake()
	{
		if (m_disable_in_edit_mode == null) {
			return;
		}

		// Loop through all components and search for a property info that is equal to the enabled property.
		int length = m_disable_in_edit_mode.Length;
		for(int i = 0; i < length; ++i)
		{
			Component component = m_disable_in_edit_mode[i];
			
			// Search for a property with the name enabled
			PropertyInfo pi = component.GetType().GetProperty("enabled");
			
			// If we found it, set it to whether the application is playing
			if(pi != null)
			{
				// The enabled property is set from isPlaying, so the component is off in edit mode
				// and on in play mode.
				pi.SetValue(component, Application.isPlaying, null);
			}//if(pi != null)
		}//for(int i = 0; i < length; i++)
	}
}
