/*
 * Holds one serialized ResourceID per UI prefab in a ScriptableObject loaded from Resources, and
 * turns those fields into lookup tables keyed by UI class. Instance loads the asset the first time
 * it is read. setup must run before PrefabMappings, PrefabNames or PrefabTypes are used, because
 * all three stay null until it does. setup pairs each serialized field with its UI type, then
 * builds a type-to-name table and its reverse from that mapping. validate exists only in editor
 * builds; it walks the mapping and compares each type's name with the last segment of its resource
 * path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// One shared asset instance is reached through Instance, while its tables belong to whichever
/// object setup was called on.
/// </summary>
public class UIPrefabReferencesAsset : ScriptableObject
{
	/// <summary>
	/// These are assigned in the inspector on the asset and read only in setup, where each Add
	/// pairs one with a UI class. Adding a prefab therefore needs both a field here and a matching
	/// Add line there, or the type never reaches the lookup tables.
	/// </summary>
	[SerializeField] private ResourceID
		m_flyoff_popup_currency_premium_00,
		m_flyoff_popup_currency_premium_01,
		m_flyoff_popup_currency_soft_00,
		m_flyoff_popup_currency_soft_01,
		m_flyoff_popup_currency_soft_02,
		m_flyoff_popup_vip,
		m_flyoff_screen_card_level_experience_00,
		m_flyoff_screen_currency_premium,
		m_flyoff_screen_currency_soft,
		m_flyoff_screen_mana,
		m_flyoff_screen_mana_bonus,
		m_flyoff_screen_text_critical,
		m_flyoff_screen_text_damage,
		m_flyoff_screen_text_down,
		m_flyoff_screen_text_heal,
		m_flyoff_screen_text_mulligan_timer,
		m_flyoff_screen_text_up,
		m_flyoff_screen_text_up_large,
		m_flyoff_screen_xp_00,
		m_flyoff_text_up_card_locked,
		m_flyoff_text_up_player_resource,
		m_hud_bottom,
		m_hud_top,
		m_popup_arena_info,
		m_popup_battle_emotes,
		m_popup_card_info,
		m_popup_chest_ranked,
		m_popup_chest_slots_full,
		m_popup_clan_emblems,
		m_popup_clan_info,
		m_popup_clan_region,
		m_popup_confirmation,
		m_popup_confirmation_premium,
		m_popup_currency_premium_rewards,
		m_popup_currency_premium_sale,
		m_popup_currency_premium_subscription_collect,
		m_popup_currency_premium_subscription_offer,
		m_popup_display_name,
		m_popup_facebook_connected,
		m_popup_facebook_connecting,
		m_popup_facebook_disconnected,
		m_popup_facebook_info,
		m_popup_facebook_invite,
		m_popup_facebook_limit_reached,
		m_popup_free_chest,
		m_popup_game_social,
		m_popup_generic_message,
		m_popup_google_play_sign_out,
		m_popup_inbox,
		m_popup_no_internet,
		m_popup_not_enough_currency,
		m_popup_notification_reward_currency_premium,
		m_popup_player_profile,
		m_popup_processing,
		m_popup_product_card,
		m_popup_product_chest,
		m_popup_product_coupon,
		m_popup_purchase_failed,
		m_popup_purchase_successful,
		m_popup_quit_game,
		m_popup_rate_us,
		m_popup_rejoin_game,
		m_popup_reward,
		m_popup_reward_vault,
		m_popup_send_feedback,
		m_popup_settings,
		m_popup_skip_tutorial,
		m_popup_starter_pack,
		m_popup_surrender,
		m_popup_video_incent,
		m_popup_video_not_ready,
		m_popup_video_vip,
		m_screen_activity_log,
		m_screen_arenas,
		m_screen_achievements,
		m_screen_battle,
		m_screen_battle_intro,
		m_screen_battle_outro,
		m_screen_card_collection,
		m_screen_card_upgrading,
		m_screen_chest_open,
		m_screen_clans,
		m_screen_clans_create,
		m_screen_clans_search,
		m_screen_facebook_inbox,
		m_screen_facebook_request,
		m_screen_home,
		m_screen_leaderboards,
		m_screen_loading,
		m_screen_match_making,
		m_screen_player_upgrading,
		m_screen_replays,
		m_screen_shop,
		m_screen_training_intro,
		m_screen_training_matches,
		m_screen_vip,
		m_toaster,
		m_tooltip_down_left,
		m_tooltip_down_right,
		m_tooltip_left_bottom,
		m_tooltip_left_top,
		m_tooltip_right_bottom,
		m_tooltip_right_top,
		m_tooltip_up_left,
		m_tooltip_up_right,
		m_tutorial_arenas,
		m_tutorial_battle_01,
		m_tutorial_battle_02,
		m_tutorial_battle_03,
		m_tutorial_battle_04,
		m_tutorial_battle_05,
		m_tutorial_battle_06,
		m_tutorial_battle_intro,
		m_tutorial_card_level,
		m_tutorial_display_name,
		m_tutorial_launch_battle,
		m_tutorial_offer_wall,
		m_tutorial_permissions,
		m_tutorial_unlock_chest,
		m_tutorial_unlocked_multiplayer,
		m_widget_tutorial_hud_bottom,
		m_widget_arena,
		m_widget_arena_chest_detail,
		m_widget_board_preview,
		m_widget_board_tile_crosshair_buff,
		m_widget_board_tile_crosshair_enemy,
		m_widget_board_tower_enemy_info,
		m_widget_board_tower_local_info,
		m_widget_board_unit_info,
		m_widget_card_name,
		m_widget_card_slot_coming_soon,
		m_widget_card_slot_inventory_controller_deck,
		m_widget_card_slot_inventory_controller_deck_tower,
		m_widget_card_slot_inventory_controller_inventory,
		m_widget_card_slot_inventory_controller_replacement_card,
		m_widget_card_slot_inventory_controller_replacement_deck,
		m_widget_card_slot_inventory_controller_replacement_deck_tower,
		m_widget_card_slot_inventory_controller_shop,
		m_widget_card_slot_locked,
		m_widget_card_slot_normal,
		m_widget_card_slot_tower,
		m_widget_debug,
		m_widget_popup_text_locked,
		m_widget_scrollable_clan,
		m_widget_scrollable_clan_region,
		m_widget_scrollable_tutorial_game,
		m_widget_shop_row_cards,
		m_widget_shop_row_chests,
		m_widget_shop_row_currency_premium,
		m_widget_shop_row_currency_soft,
		m_widget_tutorial_attack,
		m_widget_tutorial_cast,
		m_widget_tutorial_character,
		m_widget_tutorial_move,
		m_widget_tutorial_select,
		m_widget_tutorial_spawn,
		m_widget_tutorial_tower_glow_enemy,
		m_widget_tutorial_tower_glow_local,
		m_widget_tutorial_use;

	/// <summary>
	/// Cache for Instance; it stays null until the first successful load.
	/// </summary>
	private static UIPrefabReferencesAsset s_instance;

	/// <summary>
	/// The path is relative to a Resources folder and has no file extension, which is the form
	/// Resources.Load expects.
	/// </summary>
	public static readonly string ASSET_FILE_NAME = "UI/UIPrefabReferencesAsset";

	// UI types mapped to their prefab resource
	public Dictionary<Type, ResourceID> PrefabMappings { get; private set; }

	// UI types mapped to their type name
	public Dictionary<Type, string> PrefabNames { get; private set; }

	// Type names mapped back to their UI type
	public Dictionary<string, Type> PrefabTypes { get; private set; }

	/// <summary>
	/// Loads lazily and does not call setup, so the dictionaries on the returned asset may still be
	/// null.
	/// </summary>
	public static UIPrefabReferencesAsset Instance
	{
		get
		{
			// Unity's overloaded == also reports a destroyed asset as null, so a destroyed
			// instance is reloaded here. If a load fails, s_instance stays null and every later
			// access tries again.
			if (s_instance == null) {
				// The `as` cast yields null instead of throwing when the asset is missing or is of
				// another type, so Instance can return null.
				s_instance = Resources.Load (ASSET_FILE_NAME) as UIPrefabReferencesAsset;
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Because of Conditional, calls to validate, including evaluation of their arguments, are
	/// dropped from builds where UNITY_EDITOR is not defined.
	/// </summary>
	[Conditional ("UNITY_EDITOR")]
	public void validate ()
	{
		// This needs setup to have run first. Before that PrefabMappings is null, and the foreach
		// would throw a NullReferenceException.
		foreach (var item in PrefabMappings) {
			string prefabName = item.Key.ToString ();
			string found = ResourceRecords.Instance.get_path (item.Value);
			// Types whose ResourceID has no recorded path are skipped instead of compared.
			if (string.IsNullOrEmpty (found)) {
				continue;
			}
			// Keeps only the text after the last slash, e.g. "UI/Popups/PopupQuitGame" becomes
			// "PopupQuitGame". With no slash, LastIndexOf returns -1, so the start index is 0 and
			// the whole path is kept.
			string trimmedString = found.Substring (found.LastIndexOf ('/') + 1);
			// string.Equals(string) compares ordinally, so case and every character must match the
			// Type.ToString() text exactly.
			if (!prefabName.Equals (trimmedString)) {
			}
		}
	}

	/// <summary>
	/// Builds brand-new tables on every call and replaces the previous ones, so calling it again
	/// discards earlier results rather than merging.
	/// </summary>
	public void setup ()
	{
		// Dictionary.Add throws ArgumentException on a repeated key, so each UI class may appear
		// only once below. The same ResourceID value could still sit under several classes without
		// error.
		Dictionary<Type, ResourceID> dict = new Dictionary<Type, ResourceID> ();

		dict.Add (typeof (FlyoffPopupCurrencyPremium00), m_flyoff_popup_currency_premium_00);
		dict.Add (typeof (FlyoffPopupCurrencyPremium01), m_flyoff_popup_currency_premium_01);
		dict.Add (typeof (FlyoffPopupCurrencySoft00), m_flyoff_popup_currency_soft_00);
		dict.Add (typeof (FlyoffPopupCurrencySoft01), m_flyoff_popup_currency_soft_01);
		dict.Add (typeof (FlyoffPopupCurrencySoft02), m_flyoff_popup_currency_soft_02);
		dict.Add (typeof (FlyoffPopupVIP), m_flyoff_popup_vip);
		dict.Add (typeof (FlyoffScreenCardLevelExperience00), m_flyoff_screen_card_level_experience_00);
		dict.Add (typeof (FlyoffScreenCurrencyPremium), m_flyoff_screen_currency_premium);
		dict.Add (typeof (FlyoffScreenCurrencySoft), m_flyoff_screen_currency_soft);
		dict.Add (typeof (FlyoffScreenMana), m_flyoff_screen_mana);
		dict.Add (typeof (FlyoffScreenManaBonus), m_flyoff_screen_mana_bonus);
		dict.Add (typeof (FlyoffScreenTextCritical), m_flyoff_screen_text_critical);
		dict.Add (typeof (FlyoffScreenTextDamage), m_flyoff_screen_text_damage);
		dict.Add (typeof (FlyoffScreenTextDown), m_flyoff_screen_text_down);
		dict.Add (typeof (FlyoffScreenTextHeal), m_flyoff_screen_text_heal);
		dict.Add (typeof (FlyoffScreenTextMulliganTimer), m_flyoff_screen_text_mulligan_timer);
		dict.Add (typeof (FlyoffScreenTextUp), m_flyoff_screen_text_up);
		dict.Add (typeof (FlyoffScreenTextUpLarge), m_flyoff_screen_text_up_large);
		dict.Add (typeof (FlyoffScreenXP00), m_flyoff_screen_xp_00);
		dict.Add (typeof (FlyoffTextUpCardLocked), m_flyoff_text_up_card_locked);
		dict.Add (typeof (FlyoffTextUpPlayerResource), m_flyoff_text_up_player_resource);
		dict.Add (typeof (HUDBottom), m_hud_bottom);
		dict.Add (typeof (HUDTop), m_hud_top);
		dict.Add (typeof (PopupArenaInfo), m_popup_arena_info);
		dict.Add (typeof (PopupBattleEmotes), m_popup_battle_emotes);
		dict.Add (typeof (PopupCardInfo), m_popup_card_info);
		dict.Add (typeof (PopupChestRanked), m_popup_chest_ranked);
		dict.Add (typeof (PopupChestSlotsFull), m_popup_chest_slots_full);
		dict.Add (typeof (PopupClanEmblems), m_popup_clan_emblems);
		dict.Add (typeof (PopupClanInfo), m_popup_clan_info);
		dict.Add (typeof (PopupClanRegion), m_popup_clan_region);
		dict.Add (typeof (PopupConfirmation), m_popup_confirmation);
		dict.Add (typeof (PopupConfirmationPremium), m_popup_confirmation_premium);
		dict.Add (typeof (PopupCurrencyPremiumRewards), m_popup_currency_premium_rewards);
		dict.Add (typeof (PopupCurrencyPremiumSale), m_popup_currency_premium_sale);
		dict.Add (typeof (PopupCurrencyPremiumSubscriptionCollect), m_popup_currency_premium_subscription_collect);
		dict.Add (typeof (PopupCurrencyPremiumSubscriptionOffer), m_popup_currency_premium_subscription_offer);
		dict.Add (typeof (PopupDisplayName), m_popup_display_name);
		dict.Add (typeof (PopupFacebookConnected), m_popup_facebook_connected);
		dict.Add (typeof (PopupFacebookConnecting), m_popup_facebook_connecting);
		dict.Add (typeof (PopupFacebookDisconnected), m_popup_facebook_disconnected);
		dict.Add (typeof (PopupFacebookInfo), m_popup_facebook_info);
		dict.Add (typeof (PopupFacebookInvite), m_popup_facebook_invite);
		dict.Add (typeof (PopupFacebookLimitReached), m_popup_facebook_limit_reached);
		dict.Add (typeof (PopupFreeChest), m_popup_free_chest);
		dict.Add (typeof (PopupGameSocial), m_popup_game_social);
		dict.Add (typeof (PopupGenericMessage), m_popup_generic_message);
		dict.Add (typeof (PopupGooglePlaySignOut), m_popup_google_play_sign_out);
		dict.Add (typeof (PopupInbox), m_popup_inbox);
		dict.Add (typeof (PopupNoInternet), m_popup_no_internet);
		dict.Add (typeof (PopupNotEnoughCurrency), m_popup_not_enough_currency);
		dict.Add (typeof (PopupNotificationRewardCurrencyPremium), m_popup_notification_reward_currency_premium);
		dict.Add (typeof (PopupPlayerProfile), m_popup_player_profile);
		dict.Add (typeof (PopupProcessing), m_popup_processing);
		dict.Add (typeof (PopupProductCard), m_popup_product_card);
		dict.Add (typeof (PopupProductChest), m_popup_product_chest);
		dict.Add (typeof (PopupProductCoupon), m_popup_product_coupon);
		dict.Add (typeof (PopupPurchaseFailed), m_popup_purchase_failed);
		dict.Add (typeof (PopupPurchaseSuccessful), m_popup_purchase_successful);
		dict.Add (typeof (PopupQuitGame), m_popup_quit_game);
		dict.Add (typeof (PopupRateUs), m_popup_rate_us);
		dict.Add (typeof (PopupRejoinGame), m_popup_rejoin_game);
		dict.Add (typeof (PopupReward), m_popup_reward);
		dict.Add (typeof (PopupRewardVault), m_popup_reward_vault);
		dict.Add (typeof (PopupSendFeedback), m_popup_send_feedback);
		dict.Add (typeof (PopupSettings), m_popup_settings);
		dict.Add (typeof (PopupSkipTutorial), m_popup_skip_tutorial);
		dict.Add (typeof (PopupStarterPack), m_popup_starter_pack);
		dict.Add (typeof (PopupSurrender), m_popup_surrender);
		dict.Add (typeof (PopupVideoIncent), m_popup_video_incent);
		dict.Add (typeof (PopupVideoNotReady), m_popup_video_not_ready);
		dict.Add (typeof (PopupVideoVIP), m_popup_video_vip);
		dict.Add (typeof (ScreenActivityLog), m_screen_activity_log);
		dict.Add (typeof (ScreenArenas), m_screen_arenas);
		dict.Add (typeof (ScreenAchievements), m_screen_achievements);
		dict.Add (typeof (ScreenBattle), m_screen_battle);
		dict.Add (typeof (ScreenBattleIntro), m_screen_battle_intro);
		dict.Add (typeof (ScreenBattleOutro), m_screen_battle_outro);
		dict.Add (typeof (ScreenCardCollection), m_screen_card_collection);
		dict.Add (typeof (ScreenCardUpgrading), m_screen_card_upgrading);
		dict.Add (typeof (ScreenChestOpen), m_screen_chest_open);
		dict.Add (typeof (ScreenClans), m_screen_clans);
		dict.Add (typeof (ScreenClansCreate), m_screen_clans_create);
		dict.Add (typeof (ScreenClansSearch), m_screen_clans_search);
		dict.Add (typeof (ScreenFacebookInbox), m_screen_facebook_inbox);
		dict.Add (typeof (ScreenFacebookRequest), m_screen_facebook_request);
		dict.Add (typeof (ScreenHome), m_screen_home);
		dict.Add (typeof (ScreenLeaderboards), m_screen_leaderboards);
		dict.Add (typeof (ScreenLoading), m_screen_loading);
		dict.Add (typeof (ScreenMatchMaking), m_screen_match_making);
		dict.Add (typeof (ScreenPlayerUpgrading), m_screen_player_upgrading);
		dict.Add (typeof (ScreenReplays), m_screen_replays);
		dict.Add (typeof (ScreenShop), m_screen_shop);
		dict.Add (typeof (ScreenTrainingIntro), m_screen_training_intro);
		dict.Add (typeof (ScreenTrainingMatches), m_screen_training_matches);
		dict.Add (typeof (ScreenVIP), m_screen_vip);
		dict.Add (typeof (Toaster), m_toaster);
		dict.Add (typeof (TooltipDownLeft), m_tooltip_down_left);
		dict.Add (typeof (TooltipDownRight), m_tooltip_down_right);
		dict.Add (typeof (TooltipLeftBottom), m_tooltip_left_bottom);
		dict.Add (typeof (TooltipLeftTop), m_tooltip_left_top);
		dict.Add (typeof (TooltipRightBottom), m_tooltip_right_bottom);
		dict.Add (typeof (TooltipRightTop), m_tooltip_right_top);
		dict.Add (typeof (TooltipUpLeft), m_tooltip_up_left);
		dict.Add (typeof (TooltipUpRight), m_tooltip_up_right);
		dict.Add (typeof (TutorialArenas), m_tutorial_arenas);
		dict.Add (typeof (TutorialBattle01), m_tutorial_battle_01);
		dict.Add (typeof (TutorialBattle02), m_tutorial_battle_02);
		dict.Add (typeof (TutorialBattle03), m_tutorial_battle_03);
		dict.Add (typeof (TutorialBattle04), m_tutorial_battle_04);
		dict.Add (typeof (TutorialBattle05), m_tutorial_battle_05);
		dict.Add (typeof (TutorialBattle06), m_tutorial_battle_06);
		dict.Add (typeof (TutorialBattleIntro), m_tutorial_battle_intro);
		dict.Add (typeof (TutorialCardLevelUp), m_tutorial_card_level);
		dict.Add (typeof (TutorialDisplayName), m_tutorial_display_name);
		dict.Add (typeof (TutorialLaunchBattle), m_tutorial_launch_battle);
		dict.Add (typeof (TutorialOfferWall), m_tutorial_offer_wall);
		dict.Add (typeof (TutorialPermissions), m_tutorial_permissions);
		dict.Add (typeof (TutorialUnlockChest), m_tutorial_unlock_chest);
		dict.Add (typeof (TutorialUnlockedMultiplayer), m_tutorial_unlocked_multiplayer);
		dict.Add (typeof (WidgetTutorialHudBottom), m_widget_tutorial_hud_bottom);
		dict.Add (typeof (WidgetArena), m_widget_arena);
		dict.Add (typeof (WidgetArenaChestDetail), m_widget_arena_chest_detail);
		dict.Add (typeof (WidgetBoardPreview), m_widget_board_preview);
		dict.Add (typeof (WidgetBoardTileCrosshairBuff), m_widget_board_tile_crosshair_buff);
		dict.Add (typeof (WidgetBoardTileCrosshairEnemy), m_widget_board_tile_crosshair_enemy);
		dict.Add (typeof (WidgetBoardTowerEnemyInfo), m_widget_board_tower_enemy_info);
		dict.Add (typeof (WidgetBoardTowerLocalInfo), m_widget_board_tower_local_info);
		dict.Add (typeof (WidgetBoardUnitInfo), m_widget_board_unit_info);
		dict.Add (typeof (WidgetCardName), m_widget_card_name);
		dict.Add (typeof (WidgetCardSlotComingSoon), m_widget_card_slot_coming_soon);
		dict.Add (typeof (WidgetCardSlotInventoryControllerDeck), m_widget_card_slot_inventory_controller_deck);
		dict.Add (typeof (WidgetCardSlotInventoryControllerDeckTower), m_widget_card_slot_inventory_controller_deck_tower);
		dict.Add (typeof (WidgetCardSlotInventoryControllerInventory), m_widget_card_slot_inventory_controller_inventory);
		dict.Add (typeof (WidgetCardSlotInventoryControllerReplacementCard), m_widget_card_slot_inventory_controller_replacement_card);
		dict.Add (typeof (WidgetCardSlotInventoryControllerReplacementDeck), m_widget_card_slot_inventory_controller_replacement_deck);
		dict.Add (typeof (WidgetCardSlotInventoryControllerReplacementDeckTower), m_widget_card_slot_inventory_controller_replacement_deck_tower);
		dict.Add (typeof (WidgetCardSlotInventoryControllerShop), m_widget_card_slot_inventory_controller_shop);
		dict.Add (typeof (WidgetCardSlotLocked), m_widget_card_slot_locked);
		dict.Add (typeof (WidgetCardSlotNormal), m_widget_card_slot_normal);
		dict.Add (typeof (WidgetCardSlotTower), m_widget_card_slot_tower);
		dict.Add (typeof (WidgetDebug), m_widget_debug);
		dict.Add (typeof (WidgetPopupTextLocked), m_widget_popup_text_locked);
		dict.Add (typeof (WidgetScrollableClan), m_widget_scrollable_clan);
		dict.Add (typeof (WidgetScrollableClanRegion), m_widget_scrollable_clan_region);
		dict.Add (typeof (WidgetScrollableTutorialGame), m_widget_scrollable_tutorial_game);
		dict.Add (typeof (WidgetShopRowCards), m_widget_shop_row_cards);
		dict.Add (typeof (WidgetShopRowChests), m_widget_shop_row_chests);
		dict.Add (typeof (WidgetShopRowCurrencyPremium), m_widget_shop_row_currency_premium);
		dict.Add (typeof (WidgetShopRowCurrencySoft), m_widget_shop_row_currency_soft);
		dict.Add (typeof (WidgetTutorialAttack), m_widget_tutorial_attack);
		dict.Add (typeof (WidgetTutorialCast), m_widget_tutorial_cast);
		dict.Add (typeof (WidgetTutorialCharacter), m_widget_tutorial_character);
		dict.Add (typeof (WidgetTutorialMove), m_widget_tutorial_move);
		dict.Add (typeof (WidgetTutorialSelect), m_widget_tutorial_select);
		dict.Add (typeof (WidgetTutorialSpawn), m_widget_tutorial_spawn);
		dict.Add (typeof (WidgetTutorialTowerGlowEnemy), m_widget_tutorial_tower_glow_enemy);
		dict.Add (typeof (WidgetTutorialTowerGlowLocal), m_widget_tutorial_tower_glow_local);
		dict.Add (typeof (WidgetTutorialUse), m_widget_tutorial_use);

		// Assigned only after every Add has succeeded, so an exception above leaves the earlier
		// tables untouched.
		PrefabMappings = dict;

		// Presized to the mapping's count, since it gets exactly one entry per mapped type.
		PrefabNames = new Dictionary<Type, string> (PrefabMappings.Count);
		foreach (var item in PrefabMappings) {
			// The stored name is Type.ToString(), the same text validate compares against the tail
			// of the resource path.
			PrefabNames [item.Key] = item.Key.ToString ();
		}
		// The result fills a string-to-Type dictionary, letting callers go from a stored name back
		// to the UI class.
		PrefabTypes = DictHelper.transpose (PrefabNames);
	}
}
