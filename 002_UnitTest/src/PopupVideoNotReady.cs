/*
 * Tells the player a video is not ready. It opens through show_if_pending only when Pending is
 * set, no other popup is active and no tutorial is running, and it then clears Pending.
 */
using UnityEngine;

/*=========================================================================================================================================*\
|* %POPUP%: Video is not ready to be presented
\*=========================================================================================================================================*/

public class PopupVideoNotReady : PopupTimed
{
    public static bool Pending{ get; set; }

    public static bool show_if_pending()
	{									
		// Pending is cleared only after a successful show, so a blocked attempt leaves it set for
		// a later call to retry.
		if(!Pending || MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false) || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
			return false;
           
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoNotReady>().show();
		Pending = false;

		return true;
	}
}
