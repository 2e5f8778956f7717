/*
 * Shows the display-name tutorial once, outside battle, while a main screen is showing and no
 * other tutorial is active, and only after the final tutorial battle is complete. The static
 * listeners registered in register retry these checks on each screen show and tutorial dismiss.
 * When the checks pass, they unsubscribe and open the name popup, and the tutorial completes when
 * that popup is dismissed.
 */
using UnityEngine;

public class TutorialDisplayName : TutorialBase
{		
	public static void register()
	{
		if(MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>())
		{
			return;
		}

		TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
		ScreenBase.on_screen_show_event += on_screen_show_listener;		
	}
	
	protected override void add_listeners()
	{
		base.add_listeners();

		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
	}
	
	protected override void remove_listeners()
	{
		base.remove_listeners();

		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
	}
	
	static void on_screen_show_listener(ScreenBase screen)
	{
		unsubscribe_and_show();
	}
	
	static void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		unsubscribe_and_show();
	}
	
	static void unsubscribe_and_show() 
	{
		if(Main.BattleManager.IsInBattle)
		{
			return;
		}
		
		if(!MonoBehaviourSingleton<ScreenManager>.Instance.IsAnyMainScreenShowing)
		{
			return;
		}
		
		if(MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return;
		}
		
		// A failed guard keeps both subscriptions, so the checks run again on the next event.
		if(!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(MonoBehaviourSingleton<TutorialManager>.Instance.FinalTutorialBattle))
		{
			return;
		}
		
		TutorialBase.on_tutorial_dismiss_event -= on_tutorial_dismiss_listener;
		ScreenBase.on_screen_show_event -= on_screen_show_listener;
		
		MonoBehaviourSingleton<TutorialManager>.Instance.show_tutorial<TutorialDisplayName>();
		// The popup opens right after the tutorial shows; its dismissal reaches
		// on_popup_dismiss_listener, which completes the tutorial.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupDisplayName>().show(true);
	}
	
	void on_popup_dismiss_listener(PopupBase popup)
	{
		if(popup is PopupDisplayName)
		{
			complete();
		}
	}
}
