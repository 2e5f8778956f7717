// Stands in for NGUI (the interface kit): TweenRotation, which turns the object between two sets of Euler angles. Written from the callers.
using UnityEngine;

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	/// <summary>Turns the object from its present rotation to rot over the duration, using its TweenRotation or a new one.</summary>
	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation tween = go.GetComponent<TweenRotation>();
		if (tween == null)
		{
			tween = go.AddComponent<TweenRotation>();
		}
		tween.from = go.transform.localRotation.eulerAngles;
		tween.to = rot.eulerAngles;
		tween.duration = duration;
		tween.tweenFactor = 0f;
		tween.PlayForward();
		return tween;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}
