using UnityEngine;

/// <summary>
/// Marks an int field as an index into the object's visual effects list (-1 is none). With
/// allow_shared, -2 picks the shared effect that VisualEffectsManager spawns.
/// </summary>
public class VisualEffectIndexAttribute : PropertyAttribute
{
	public bool AllowShared { get; private set; }

	public VisualEffectIndexAttribute(bool allow_shared = false)
	{
		AllowShared = allow_shared;
	}
}
