// The engine's part of the start: the settings, the server stand-in, and the game's two scenes as the
// editor would hold them (Loading = build index 0, then the main scene).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VelrerioHost
{
	public static class Scenes
	{
		public const string LOADING = "Loading";
		public const string MAIN = "Main";
		/// <summary>Setting: the folder for Application.persistentDataPath and the server stand-in's data.</summary>
		public const string ENV_DATA = "VELRERIO_DATA";
		/// <summary>The client's server setting (see 002_UnitTest/src/Dispatch.cs).</summary>
		public const string ENV_SERVER = "VELRERIO_SERVER";

		/// <summary>The game's data assets (002_UnitTest/Resources, copied beside the program).</summary>
		public static readonly string DataRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>
		/// With UIManager, BoardManager, PlayerResourceManager, ProductManager and TutorialManager (placed with their values below):
		/// Main and each MonoBehaviourSingleton the code finds with FindObjectOfType (ArtSandbox belongs to the sandbox scene).
		/// </summary>
		static readonly Type[] MAIN_SCENE_OBJECTS =
		{
			typeof(Main), typeof(CoroutineManager), typeof(ResourceManager), typeof(UIPrefabReferences), typeof(ScreenManager),
			typeof(PopupManager), typeof(TooltipManager), typeof(FlyoffManager), typeof(NoticeManager), typeof(SoundManager),
			typeof(VisualEffectsManager), typeof(WorldObjectManager), typeof(BattleCameraController), typeof(CameraShaker),
			typeof(CardHelper), typeof(CardManagerPrefabReferences), typeof(CardVisualsManager), typeof(EmoteManager),
			typeof(InputHandler), typeof(GameplayAutomation), typeof(ChestManager), typeof(ClanManager),
			typeof(ArenaManager), typeof(VIPManager), typeof(RewardManager), typeof(AdManager), typeof(SocialManager),
			typeof(LeaderboardManager), typeof(GameMetrics), typeof(GameNotificationManager), typeof(NotificationsManager),
		};

		/// <summary>
		/// Points the game at its data and at the server stand-in (started here on a loopback port), registers
		/// the scenes and loads scene 0 on the next frame. data_folder null keeps the default persistentDataPath;
		/// port 0 takes a free port.
		/// </summary>
		public static void start(string data_folder, int port = 0)
		{
			if (!string.IsNullOrEmpty(data_folder))
			{
				Application.persistentDataPath = Path.GetFullPath(data_folder);
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			Resources.DataRoot = DataRoot;
			GameServer.GameServerHost.Start(port, Path.Combine(Application.persistentDataPath, "GameServer"));
			Environment.SetEnvironmentVariable(ENV_SERVER, GameServer.GameServerHost.Address);
			// The feedback mail goes to the mail stand-in, overridden as ab_variable_overrides.json does (which may name others).
			MailServer.MailServerHost.Start();
			ABVariables.FEEDBACK_SENDER_HOST.set_override_value(MailServer.MailServerHost.Host);
			ABVariables.FEEDBACK_SENDER_PORT.set_override_value(MailServer.MailServerHost.Port);

			SceneManager.RegisterScene(LOADING, build_loading);
			SceneManager.RegisterScene(MAIN, build_main);
			SceneManager.LoadScene(0);
		}

		static void build_loading()
		{
			LoadingSceneLogic logic = place<LoadingSceneLogic>();
			set(logic, "m_scene_name", MAIN);
			set(logic, "m_advertiser_id_timeout", 5);
			set(logic, "m_leanplum_start_timeout", 5);
			set(logic, "m_leanplum_download_timeout", 10);
		}

		static void build_main()
		{
			// The world camera above the board's middle, looking down on it; NGUI's camera as NGUI makes it, in the
			// interface's units (orthographic, the UI Root's 720 units high, its near plane ten sizes behind the widgets).
			GameObject camera = new GameObject("Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3(-3f, 7f, -2f);
			camera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
			GameObject ui_root = new GameObject("UI Root", typeof(UIRoot));
			Camera ui_camera = new GameObject("Camera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>();
			ui_camera.transform.SetParent(ui_root.transform, false);
			ui_camera.orthographic = true;
			ui_camera.orthographicSize = 360f;
			ui_camera.nearClipPlane = -3600f;
			foreach (Type type in MAIN_SCENE_OBJECTS)
			{
				place(type);
			}

			// The faded backgrounds' tweens.
			UIManager ui = place<UIManager>();
			foreach (string kind in new[] { "2D", "3D", "tutorial" })
			{
				foreach (string phase in new[] { "show", "dismiss" })
				{
					string field = "m_tween_fade_background_" + kind + "_" + phase;
					GameObject background = new GameObject(field);
					background.transform.SetParent(ui.transform, false);
					set(ui, field, background.AddComponent<TweenAlpha>());
				}
			}

			// The board's tiles, column by column.
			BoardManager board = place<BoardManager>();
			BoardTile[] tiles = new BoardTile[BoardManager.TOTAL_COLUMNS * BoardManager.TOTAL_ROWS];
			for (int i = 0; i < tiles.Length; i++)
			{
				tiles[i] = place<BoardTile>();
				tiles[i].transform.SetParent(board.transform, false);
			}
			set(board, "m_board_tile_list", tiles);
			// The origin tile lies flat, facing up: its plane is the board's (BoardManager.setup).
			((Transform)get(board, "m_origin_tile")).localRotation = Quaternion.Euler(90f, 0f, 0f);

			// One resource per type, under the ids the server uses.
			PlayerResourceManager resources = place<PlayerResourceManager>();
			set(resources, "m_resources", new List<PlayerResource>
			{
				resource(PlayerResourceType.CurrencyPremium, "gems"), resource(PlayerResourceType.CurrencySoft, "soft"),
				resource(PlayerResourceType.Trophy, "trophies"), resource(PlayerResourceType.XP, "xp"),
				resource(PlayerResourceType.VIP, "vip"), resource(PlayerResourceType.VIPTime, "vip_time"),
			});

			// The battle hand's slots, which WidgetHand.Awake reads from its prefab: four card slots in the grid, each
			// with its draw Animation, and the tutorial, tower and mana anchors, each with its hide and show effects. The
			// mulligan hands its cards and mana coin over to them (WidgetMulligan.on_mulligan_to_hand_complete).
			ScreenBattle battle = Resources.Load<ScreenBattle>("UI/Screens/ScreenBattle");
			WidgetHand hand = (WidgetHand)get(battle, "m_player_hand");
			Transform grid = ((UIGrid)get(hand, "m_grid")).transform;
			for (int i = grid.childCount; i < 4; i++)
			{
				GameObject slot = new GameObject("Card" + i, typeof(Animation));
				slot.transform.SetParent(grid, false);
				slot.GetComponent<Animation>().clip = new AnimationClip { name = "draw" };
			}
			foreach (Transform anchor in grid.Cast<Transform>().Concat(new[] { "m_anchor_tutorial", "m_tower_card_anchor", "m_mana_coin_anchor" }.Select(x => (Transform)get(hand, x))).Where(x => x.childCount == 0))
			{
				foreach (string effect in new[] { "EffectHide", "EffectShow" })
				{
					new GameObject(effect, typeof(ParticleSystem)).transform.SetParent(anchor, false);
				}
			}
			WidgetMulligan mulligan = (WidgetMulligan)get(battle, "m_mulligan");
			set(mulligan, "m_transition_to_hand_tween_targets", grid.Cast<Transform>().ToArray());
			set(mulligan, "m_transition_to_hand_mana_coin_targets", get(hand, "m_mana_coin_anchor"));

			// The shop's products (its children), in the lists the editor caches from them (ProductManager.editor_cache).
			ProductManager products = place<ProductManager>();
			set(products, "m_products_card", products.GetComponentsInChildren<ProductCard>());
			set(products, "m_products_chest", products.GetComponentsInChildren<ProductChest>());
			set(products, "m_products_standard_player_resource", products.GetComponentsInChildren<ProductStandardPlayerResource>());
			set(products, "m_products_iap_currency_premium", products.GetComponentsInChildren<ProductIAPCurrencyPremium>());
			set(products, "m_products_iap_subscription", products.GetComponentsInChildren<ProductIAPSubscription>());

			// The tutorial arrow's press tween.
			TutorialManager tutorials = place<TutorialManager>();
			TutorialArrow arrow = (TutorialArrow)get(tutorials, "m_arrow_prefab");
			set(arrow, "m_tween_press", arrow.gameObject.AddComponent<TweenScale>());
		}

		static PlayerResource resource(PlayerResourceType type, string server_id)
		{
			PlayerResource resource = (PlayerResource)Activator.CreateInstance(typeof(PlayerResource), true);
			set(resource, "m_player_resource_type", type);
			set(resource, "m_server_id", server_id);
			return resource;
		}

		static T place<T>() where T : Component { return (T)place(typeof(T)); }

		/// <summary>A scene object carrying the class, built as the engine stand-in builds a placeholder prefab from Scenes/&lt;Class&gt; (blank children in its serialized references, children from its folder).</summary>
		static Component place(Type type)
		{
			GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/" + type.Name));
			go.name = type.Name;
			return go.GetComponent(type);
		}

		static object get(object target, string field)
		{
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		static void set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}
	}
}
