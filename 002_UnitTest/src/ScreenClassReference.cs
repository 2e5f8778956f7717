using System;

/// <summary>
/// Names a screen class so that lists of screens can get, show and compare it.
/// </summary>
public class ScreenClassReference<T> : IScreenClassReference where T : ScreenBase
{
	public bool IsActive { get { return MonoBehaviourSingleton<ScreenManager>.Instance.is_active<T>(); } }

	public Type ScreenType { get { return typeof(T); } }

	public ScreenBase get()
	{
		return MonoBehaviourSingleton<ScreenManager>.Instance.get<T>();
	}

	public bool is_reference(ScreenBase screen)
	{
		return screen is T;
	}

	public void show()
	{
		get().show();
	}
}
