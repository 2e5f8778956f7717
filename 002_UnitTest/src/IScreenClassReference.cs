using System;

/// <summary>
/// Names a screen class without its type argument, so lists of screens can get, show and compare it.
/// </summary>
public interface IScreenClassReference
{
	bool IsActive { get; }
	Type ScreenType { get; }

	ScreenBase get();
	bool is_reference(ScreenBase screen);
	void show();
}
