/*
 * Runs an in-game debug widget: a popup list showing nested menus of labelled actions, plus an
 * info label that shows live readouts. Each menu is a FunctionMenu filled by a populate method;
 * open_sub_menu pushes it onto m_menu_stack, set_current_menu copies one page of its labels into
 * m_popup_list, and on_menu_item_selected looks up the picked label and invokes its action.
 * refresh_menu rebuilds the shown menu by calling its populate method again, and open_sub_menu
 * matches menu Names so a rebuild is not pushed a second time. Update builds the info text, pages
 * on scroll-wheel input and auto-refreshes menus that set an interval. init must run before
 * anything else, since it registers listeners and restores the saved screen side.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;
using System.IO;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0618
#pragma warning disable 0649

/// <summary>
/// MonoBehaviour behind the debug panel. Its menu state is m_current_menu, m_menu_stack and
/// m_function_index, and the populate methods, paging buttons and Update loop all read and change
/// that shared state.
/// </summary>
public class WidgetDebug : MonoBehaviour
{
    #region Types

    /// <summary>
    /// One built menu page. It holds an ordered map from display label to action, and it keeps the
    /// delegate that rebuilt it so the page can be regenerated with fresh values.
    /// </summary>
    class FunctionMenu
    {
        /// <summary>
        /// auto_refresh_interval is in seconds and 0 turns auto-refresh off; Update compares it
        /// against Time.time. can_click_repeat makes open_sub_menu attach press-and-hold repeaters
        /// to the list labels.
        /// </summary>
        public FunctionMenu(Action populate, float auto_refresh_interval = 0f, bool can_click_repeat = false)
        {
            Populate = populate;
            FunctionDictionary = new Dictionary<string, Action>();
            AutoRefreshInterval = auto_refresh_interval;
            CanClickRepeat = can_click_repeat;
            // open_sub_menu compares this Name with the top of the stack to tell a rebuild of the
            // shown menu apart from opening a new one, so every menu built by the same populate
            // delegate shares one identity.
            Name = populate.Method.Name;
        }

        /// <summary>
        /// Keys are the exact strings shown in the popup, colour tags included, because
        /// on_menu_item_selected finds the action by the popup's selected value. Paging and display
        /// use the key enumeration order.
        /// </summary>
        public Dictionary<string, Action> FunctionDictionary { get; private set; }
        public Action Populate { get; private set; }
        public float AutoRefreshInterval { get; private set; }
        public string Name { get; private set; }
        public bool CanClickRepeat { get; private set; }

        /// <summary>
        /// Adds a label with no behaviour, for read-only lines such as stats or headers. Picking it
        /// still plays the accept sound, because no_op is a non-null action.
        /// </summary>
        public void insert_into_menu(string item_name)
        {
            insert_into_menu(item_name, no_op);
        }

        /// <summary>
        /// Adds a label and action. A null action is ignored. A label already present is silently
        /// dropped, so the first insert wins, unless the label is SEPARATOR.
        /// </summary>
        public void insert_into_menu(string item_name, Action action_to_execute)
        {
            if (action_to_execute == null)
            {
                return;
            }

            // Separators are made unique by adding dashes: the first stays "-----", the second
            // becomes "------", and so on. This lets one menu hold several divider lines even
            // though keys must be distinct.
            if(item_name == SEPARATOR)
            {
                while(FunctionDictionary.ContainsKey(item_name))
                {
                    item_name += "-";
                }
            }
            
            // A repeated label is skipped rather than replacing the existing entry. Dynamic labels
            // therefore carry ids or indices when entries could otherwise share text.
            if (FunctionDictionary.ContainsKey(item_name))
            {
                return;
            }

            FunctionDictionary.Add(item_name, action_to_execute);
        }

        /// <summary>
        /// Placeholder action for label-only rows, so they still pass the null check in
        /// insert_into_menu.
        /// </summary>
        void no_op()
        {
        }
    }

    #endregion

    #region Variables

    /// <summary>
    /// Label of the navigation entry that set_current_menu adds to every menu except the main one.
    /// Paging math in on_up_click, on_down_click and refresh_buttons checks for this key.
    /// </summary>
    private const string BACK_SELECTION = "...Go Back";
    private const string SAVE_KEY_ANCHOR = "DebugAnchor";
    private const string START_SALE = "Start {0} sale";
    /// <summary>
    /// NGUI colour-tag prefixes placed in front of labels. COLOR_ACTIVE marks toggles that are on,
    /// and the enemy and local tags mark unit ownership. The tag becomes part of the dictionary
    /// key.
    /// </summary>
    private const string COLOR_ACTIVE = "[92CD00]";
    private const string COLOR_ENEMY = "[FF0000]";
    private const string COLOR_LOCAL = "[0000FF]";
    private const string COLOR_UNAVAILABLE = "[515151]";
    /// <summary>
    /// Divider label; insert_into_menu pads repeats with extra dashes to keep them unique.
    /// </summary>
    private const string SEPARATOR = "-----";
    /// <summary>
    /// Maximum number of entries shown in the popup at once. The back entry takes one of these
    /// slots in sub-menus.
    /// </summary>
    private const int MAX_NUM_ITEMS = 15;

    [SerializeField] GCPopupList m_popup_list;
    [SerializeField] UIPanel m_panel;
    [SerializeField] UISprite m_button_down;
    [SerializeField] UISprite m_button_up;
    [SerializeField] GameObject m_button_skip;
    [SerializeField] UIAnchor m_anchor_primary;
    [SerializeField] UIAnchor m_anchor_secondary;
    [SerializeField] UILabel m_label_info;
    /// <summary>
    /// Inspector-set timing given to each OnClickRepeater when a menu has CanClickRepeat.
    /// </summary>
    [SerializeField] float m_repeater_click_rate;
    [SerializeField] float m_repeater_delay;

    /// <summary>
    /// Lazily built cache of A/B variable data, grouped by the name part before the first dot. It
    /// is filled on the first visit to the variables menu and reused after that.
    /// </summary>
    private Dictionary<string, List<ABTestManager.ABVariableData>> m_ab_variables;
    /// <summary>
    /// The menu whose labels are in the popup. It stays null until the first create_main_menu, and
    /// on_debug_click and on_menu_item_selected use that null to detect the first use.
    /// </summary>
    private FunctionMenu m_current_menu;
    /// <summary>
    /// Navigation history; its bottom entry is the main menu. Rebuilds of the top menu are not
    /// pushed again (see open_sub_menu), and go_back_a_menu pops it.
    /// </summary>
    private Stack<FunctionMenu> m_menu_stack = new Stack<FunctionMenu>();
    private FPSCounter m_fps_counter;
    private UISprite m_background_info;
    /// <summary>
    /// Time.time of the last refresh_menu call, compared in Update with AutoRefreshInterval.
    /// </summary>
    private float m_last_refresh_time;
    /// <summary>
    /// Index into the current menu's key list where the visible page starts. It is reset to 0 when
    /// a new menu is pushed or on going back, and kept across rebuilds of the same menu.
    /// </summary>
    private int m_function_index;
    /// <summary>
    /// Ordered readout providers for the info label. Update joins their results with newlines each
    /// frame, and the label is hidden while the list is empty.
    /// </summary>
    private List<System.Func<string>> m_info_functions = new List<Func<string>>();
    /// <summary>
    /// Latest ping sample from the socket event, read by get_battle_ping_info. It stays null until
    /// the first ping arrives.
    /// </summary>
    private PingInfo m_last_socket_ping_info;
    /// <summary>
    /// Tutorial battle waiting for its rewards event before being skipped. While set, on_skip_click
    /// ignores further presses.
    /// </summary>
    private TutorialBattleBase m_skip_tutorial_battle;
    /// <summary>
    /// Deck slots edited by the Set Deck menus. The array is filled only after the card manager
    /// reports a successful load, and it stays null before that.
    /// </summary>
    private CardReferenceBase[] m_deck_to_set;
    /// <summary>
    /// User toggle for the tutorial skip button. The button also requires an active tutorial to be
    /// shown.
    /// </summary>
    private bool m_show_skip_buttons = true;

    #endregion

    #region Properties

    /// <summary>
    /// The widget counts as showing when its panel GameObject is active itself, whatever the state
    /// of its parents.
    /// </summary>
    public bool IsShowing
    {
        get { return m_panel.gameObject.activeSelf; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Entry point for setup. In sandbox builds the whole component is deactivated and nothing is
    /// wired. Otherwise the info label is hidden, the saved screen side is restored, and listeners
    /// for popups, socket pings, tutorials and screen resize are registered.
    /// </summary>
    public void init()
    {
        if (Bootstrapper.IsSandbox)
        {
            NGUITools.SetActive(this, false);
        }
        else
        {
            m_popup_list.value = "Debug";
            // The info label's background sprite; reposition_info uses its width and x offset.
            m_background_info = m_label_info.GetComponentInChildren<UISprite>();
            NGUITools.SetActive(m_label_info, false);

            // Look for saved tag on screen placement.
            UIAnchor.Side anchor_saved = SaveSystem.get_enum<UIAnchor.Side>(SAVE_KEY_ANCHOR, m_anchor_primary.side);

            // Only the BottomRight side needs work here. That case mirrors the popup's x position
            // and flips the secondary anchor, the same change change_anchor makes when switching
            // to that side. Any other saved value leaves the scene layout as it is.
            if (anchor_saved == UIAnchor.Side.BottomRight)
            {
                m_anchor_primary.side = UIAnchor.Side.BottomRight;
                m_anchor_secondary.side = UIAnchor.Side.TopLeft;
                m_popup_list.transform.localPosition = new Vector3(-m_popup_list.transform.localPosition.x, m_popup_list.transform.localPosition.y, 0f);
            }

            // Positions must be set before refresh_buttons, which places the paging buttons
            // relative to the popup and the anchor side.
            reposition_info();
            refresh_buttons();

            // These subscriptions are on static events, so they stay attached for as long as the
            // events exist.
            PopupBase.on_popup_show_event += on_popup_show_listener;
            SocketIOAdapterBase.on_socket_ping_event += on_socket_ping_listener;
            TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
            TutorialBase.on_tutorial_dismiss_event += on_tutorial_dismiss_listener;
            UICamera.onScreenResize += on_screen_resize_listener;

            // Register to set the deck as soon as decks are loaded
            if (Main.CardManager.IsSetup)
            {
                // The card manager is already loaded, so the listener is called directly to build
                // the deck now.
                on_card_manager_loaded_listener(Main.CardManager, true);
            }
            else
            {
                Main.CardManager.on_loaded_event += on_card_manager_loaded_listener;
            }
        }
    }

    /// <summary>
    /// Builds the default deck once card data exists. A failed load returns before unsubscribing,
    /// so a later successful load event still reaches this method.
    /// </summary>
    private void on_card_manager_loaded_listener(IServerDataManager manager, bool success)
    {
        if (!success)
        {
            return;
        }

        Main.CardManager.on_loaded_event -= on_card_manager_loaded_listener;

        // Eleven slots, each a card reference built from a base id and a level; the Set Deck menus
        // later replace entries in place.
        m_deck_to_set = new CardReferenceBase[]
        {
            Main.CardManager.get_card_reference("T1001", 9),
            Main.CardManager.get_card_reference("S1009", 9),
            Main.CardManager.get_card_reference("S1020", 9),
            Main.CardManager.get_card_reference("U1047", 9),
            Main.CardManager.get_card_reference("U1006", 9),
            Main.CardManager.get_card_reference("U1007", 9),
            Main.CardManager.get_card_reference("U1009", 9),
            Main.CardManager.get_card_reference("U1011", 9),
            Main.CardManager.get_card_reference("U1018", 9),
            Main.CardManager.get_card_reference("S1017", 9),
            Main.CardManager.get_card_reference("U1025", 5),
        };
    }

    /// <summary>
    /// Hides the panel and the skip button together. Showing goes through show_if_available, which
    /// keeps the panel hidden while a tutorial is active.
    /// </summary>
    public void toggle_visibility()
    {
        if (IsShowing)
        {
            NGUITools.SetActive(m_panel, false);
            NGUITools.SetActive(m_button_skip, false);
        }
        else
        {
            show_if_available();
        }
    }

    /// <summary>
    /// The debug button has three effects: it closes an open list, builds the main menu on first
    /// use, or reopens the last menu by rebuilding it with current values.
    /// </summary>
    public void on_debug_click()
    {
        if (Bootstrapper.IsSandbox)
        {
            return;
        }
        // refresh_buttons runs after Close so the paging arrows are hidden with the list.
        if (m_popup_list.isOpen)
        {
            m_popup_list.Close();
            refresh_buttons();
        }
        else if (m_current_menu == null)
        {
            create_main_menu();
        }
        else
        {
            // Rebuilding ends in open_sub_menu, which reopens the popup at the same page, because
            // a rebuild is not pushed and keeps m_function_index.
            refresh_menu();
        }
    }

    /// <summary>
    /// Called when the popup's value changes. The selected value is the label text, which is looked
    /// up in the current menu's dictionary.
    /// </summary>
    public void on_menu_item_selected()
    {
        if (m_current_menu == null)
        {
            return;
        }

        Action selection = null;
        // Many actions open another menu, which replaces m_current_menu and the popup items before
        // this method returns.
        if (m_current_menu.FunctionDictionary.TryGetValue(m_popup_list.value, out selection) && selection != null)
        {
            MonoBehaviourSingleton<SoundManager>.Instance.play_sound(SoundType.ButtonAccept01);
            selection();
        }
        
        // Cleared whether or not a label matched.
        m_popup_list.value = null;
    }

    public void on_skip_all_click()
    {
        refresh_buttons();
    }

    /// <summary>
    /// Skips the top tutorial. A battle tutorial cannot be skipped at once: its skip is deferred
    /// until the battle's rewards event fires. Other tutorials are skipped and dismissed right
    /// away.
    /// </summary>
    public void on_skip_click()
    {
        if (m_skip_tutorial_battle != null)
        {
            return;
        }

        TutorialBase tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.debug_get_top_tutorial();
        if (tutorial != null)
        {
            // The cast yields null for a non-battle tutorial, which sends control to the
            // immediate-skip branch.
            m_skip_tutorial_battle = tutorial as TutorialBattleBase;
            if (m_skip_tutorial_battle != null)
            {
                BattleManager.on_battle_rewards_available_event += on_skip_tutorial_battle_rewards_listener;
            }
            else
            {
                MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial(tutorial);
                tutorial.dismiss();
            }
        }

        refresh_buttons();
    }

    /// <summary>
    /// Pages back and rebuilds. The paging arrow's active state doubles as the guard, so scroll
    /// input at the first page does nothing.
    /// </summary>
    public void on_up_click()
    {
        if (!m_button_up.gameObject.activeSelf)
        {
            return;
        }
        // A page holds one fewer real item when the menu has a back entry. With it, the index
        // moves back 14 (15 - 1); without it, 15.
        int adjust = m_current_menu.FunctionDictionary.ContainsKey(BACK_SELECTION) ? 1 : 0;
        m_function_index = Math.Max(0, m_function_index - MAX_NUM_ITEMS + adjust);
        refresh_menu();
    }

    /// <summary>
    /// Pages forward and rebuilds. The guard is the down arrow's active state, which
    /// refresh_buttons sets from the remaining key count.
    /// </summary>
    public void on_down_click()
    {
        if (!m_button_down.gameObject.activeSelf)
        {
            return;
        }

        int adjust = m_current_menu.FunctionDictionary.ContainsKey(BACK_SELECTION) ? -1 : 0;
        // The new start is clamped so the last page is full. With 40 keys including back, from
        // index 0 this gives min(max(0, 40 - 15) = 25, 0 + 15 - 1 = 14) = 14; the next press gives
        // min(25, 28) = 25.
        m_function_index = Math.Min(Mathf.Max(0, m_current_menu.FunctionDictionary.Keys.Count - MAX_NUM_ITEMS), m_function_index + MAX_NUM_ITEMS + adjust);
        refresh_menu();
    }

    
    /// <summary>
    /// Registers a readout for the info label. The first registration makes the label visible.
    /// Registering a function already in the list does nothing.
    /// </summary>
    private void add_info_tracking(System.Func<string> info_func)
    {
        // An empty list cannot contain the function, so the duplicate check is only needed in the
        // else branch.
        if (m_info_functions.Count == 0)
        {
            NGUITools.SetActive(m_label_info, true);
        }
        else if (m_info_functions.Contains(info_func))
        {
            return;
        }

        m_info_functions.Add(info_func);
    }

    /// <summary>
    /// Toggles the widget between the two corner layouts: primary BottomLeft with secondary
    /// TopRight, or primary BottomRight with secondary TopLeft.
    /// </summary>
    private void change_anchor()
    {
        if (m_anchor_primary.side == UIAnchor.Side.BottomLeft)
        {
            m_anchor_primary.side = UIAnchor.Side.BottomRight;
            m_anchor_secondary.side = UIAnchor.Side.TopLeft;
        }
        else
        {
            m_anchor_primary.side = UIAnchor.Side.BottomLeft;
            m_anchor_secondary.side = UIAnchor.Side.TopRight;
        }

        // The list is closed before its x position is mirrored, and the new primary side is saved
        // so init restores it next launch.
        m_popup_list.Close();
        m_popup_list.transform.localPosition = new Vector3(-m_popup_list.transform.localPosition.x, m_popup_list.transform.localPosition.y, 0f);
        reposition_info();
        SaveSystem.set_enum<UIAnchor.Side>(SAVE_KEY_ANCHOR, m_anchor_primary.side);
    }

    /// <summary>
    /// Positive deltas add and all other values, zero included, go through remove with the absolute
    /// value; for example -100 removes 100. Both are tagged with the debug-menu source.
    /// </summary>
    private void change_resource_amount(PlayerResourceType resource_type, int delta)
    { 
        if (delta > 0)
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(resource_type, delta, PlayerResourceSource.DebugMenu);
        }
        else
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.remove_amount(resource_type, Mathf.Abs(delta), PlayerResourceSource.DebugMenu);
        }

        // Shows any popups the resource change queued.
        MonoBehaviourSingleton<PopupManager>.Instance.show_pending_popups();
    }

    /// <summary>
    /// Drops every readout at once and hides the label. The FPS counter component, if present, is
    /// left attached.
    /// </summary>
    private void clear_info()
    {
        m_info_functions.Clear();
        NGUITools.SetActive(m_label_info, false);
    }

    /// <summary>
    /// Deferred by 0.1 seconds through GameHelper.wait_to_call on this component. It hides both
    /// paging arrows together with the list.
    /// </summary>
    private void close_popup_list()
    {
        GameHelper.wait_to_call(this, delegate {
            NGUITools.SetActive(m_button_up, false);
            NGUITools.SetActive(m_button_down, false);
            m_popup_list.Close();
        }, 0.1f);
    }

    /// <summary>
    /// Root menu. set_current_menu recognises create_main_menu by delegate equality and gives this
    /// menu no back entry, so the root has no way to go back.
    /// </summary>
    private void create_main_menu()
    {
        // Whether the battle entry appears or the battle-manager entry does is decided when the
        // menu is built, from IsInBattle at that moment.
        FunctionMenu menu = new FunctionMenu(create_main_menu);

        // Grab the menu based on app state
        menu.insert_into_menu("Achievements...", on_achievements_menu);
        menu.insert_into_menu("Automation...", on_automation_menu);
        if (Main.BattleManager.IsInBattle)
        {
            menu.insert_into_menu("Battle...", on_battle_menu);
        }
        else
        {
            menu.insert_into_menu("Battle Manager...", on_battle_manager_menu);
        }

        menu.insert_into_menu("Cards...", on_cards_menu);
        menu.insert_into_menu("Chests...", on_chests_menu);
        menu.insert_into_menu("Clans...", on_clans_menu);
        menu.insert_into_menu("Flyoffs...", on_flyoffs_menu);
        menu.insert_into_menu("Leanplum...", on_leanplum_menu);
        menu.insert_into_menu("Resources...", on_resource_menu);
        menu.insert_into_menu("Shop....", on_shop_menu);
        menu.insert_into_menu("Statistics...", on_statistics_menu);
        menu.insert_into_menu("System...", on_system_menu);
        menu.insert_into_menu("UI...", on_ui_menu);

        open_sub_menu(menu);
    }

    /// <summary>
    /// Only the Default strategy advances, to Random. Any other current strategy is left unchanged,
    /// so the menu label stays as it was.
    /// </summary>
    private void cycle_automation_strategy()
    {
        var current = MonoBehaviourSingleton<GameplayAutomation>.Instance.Strategy;
        switch (current)
        {
            case AutomationStrategy.Default:
                MonoBehaviourSingleton<GameplayAutomation>.Instance.Strategy = AutomationStrategy.Random;
                break;
        }
    }

    /// <summary>
    /// The following get_*_info methods are readout providers for m_info_functions. Each returns
    /// one or more text lines and is called every frame while registered.
    /// </summary>
    private string get_average_fps_info()
    {
        return "Avg: " + m_fps_counter.AverageFPS.ToString("f2");
    }

    /// <summary>
    /// Shows Main.Date in local time plus Main.CurrentTime with three decimals.
    /// </summary>
    private string get_date_time_info()
    {
        System.DateTime local = Main.Date.ToLocalTime();
        return string.Format("Current Date:\n{0} {1}\nCurrent Time:\n{2}", 
            local.ToShortDateString(), 
            local.ToLongTimeString(),
            Main.CurrentTime.ToString("N3"));
    }

    private string get_fps_info()
    {
        return "Fps: " + m_fps_counter.FPS.ToString("f2");
    }

    private string get_interstitial_placement_info()
    {
        return "Last Placement: " + MonoBehaviourSingleton<AdManager>.Instance.LastPlacementName;
    }

    private string get_interstitial_status_info()
    {
        return "Last Status: " + MonoBehaviourSingleton<AdManager>.Instance.LastStatus;
    }

    /// <summary>
    /// float.MaxValue means the counter has no lowest sample yet, so a placeholder is shown until
    /// one is measured.
    /// </summary>
    private string get_lowest_fps_info()
    {
        if (m_fps_counter.LowestFPS == float.MaxValue)
        {
            return "Low: Waiting";
        }
        return "Low: " + m_fps_counter.LowestFPS.ToString("f2");
    }
    
    /// <summary>
    /// Shows dashes until the first socket ping event has stored a sample.
    /// </summary>
    private string get_battle_ping_info()
    {
        if (m_last_socket_ping_info == null)
        {
            return "Battle Ping: -\nAvg: -\nMax: -";
        }

        // The latencies are multiplied by 1000 for display in ms with no decimals; for example a
        // Latency of 0.0456 shows as "46ms".
        return string.Format("Battle Ping: {0:N0}ms\nAvg: {1:N0}ms\nMax: {2:N0}ms", 
            m_last_socket_ping_info.Latency * 1000, 
            m_last_socket_ping_info.LatencyAvg * 1000,
            m_last_socket_ping_info.LatencyMax * 1000);
    }

    /// <summary>
    /// Resets paging, then pops the current menu and reopens the one below without pushing it
    /// again. When only the root is on the stack, the list is closed instead and the root stays.
    /// </summary>
    private void go_back_a_menu()
    {   
        m_function_index = 0;
        if (m_menu_stack.Count > 1)
        {
            m_menu_stack.Pop();
            open_sub_menu(m_menu_stack.Peek(), false);
        }
        else
        {
            m_popup_list.Close();
        }
    }

    /// <summary>
    /// While achievements are still loading, the menu refreshes every second until it can list
    /// groups; after that its interval is 0 and it stops refreshing.
    /// </summary>
    private void on_achievements_menu()
    {
        bool is_loaded = Main.AchievementManager.IsSetup;
        FunctionMenu menu = new FunctionMenu(on_achievements_menu, is_loaded ? 0f : 1f);

        if (!is_loaded)
        {
            menu.insert_into_menu("Acheievements Loading");
        }
        else
        {
            for(int i = 0; i < Main.AchievementManager.AchievementGroups.Count; ++i)
            {
                AchievementGroup group = Main.AchievementManager.AchievementGroups[i];
                // group is declared inside the loop body, so each delegate keeps its own group
                // rather than the last one.
                menu.insert_into_menu(group.DisplayName, delegate
                {
                    on_achievement_group_menu(group);
                });
            }

            menu.insert_into_menu(SEPARATOR);
            menu.insert_into_menu("Reset All", delegate
            {
            });
        }

        open_sub_menu(menu);
    }

    private void on_achievement_group_menu(AchievementGroup achievement_group)
    {
        // The populate delegate carries the group, so auto-refresh every 0.5 seconds rebuilds this
        // same group's view with current progress.
        FunctionMenu menu = new FunctionMenu(delegate
        {
            on_achievement_group_menu(achievement_group);
        }, 0.5f);

        menu.insert_into_menu(achievement_group.DisplayName);
        // TierCurrent is shown 1-based: TierCurrent 0 of 3 tiers reads "Tier 1 / 3".
        menu.insert_into_menu(achievement_group.IsGroupComplete ? "Complete" : string.Format("Tier {0} / {1}", achievement_group.TierCurrent + 1, achievement_group.Tiers.Count));
        menu.insert_into_menu(achievement_group.TierDescription);

        // Exactly one of the three status blocks appears: Claim when a tier is claimable, the
        // completion line when the group is complete, otherwise the progress line with a link to
        // add progress.
        if (achievement_group.IsTierClaimable)
        {
            menu.insert_into_menu("Claim", achievement_group.claim);
        }
        else if(achievement_group.IsGroupComplete)
        {
            menu.insert_into_menu("Tier Complete");
        }
        else
        {
            menu.insert_into_menu(string.Format("Progress: {0} / {1}", achievement_group.TierProgress, achievement_group.TierTarget));
            menu.insert_into_menu("Add Progress...", delegate
            {
                on_achievement_progress_add_menu(achievement_group);
            });
        }

        menu.insert_into_menu("Reset", delegate
        {
        });

        open_sub_menu(menu);
    }

    private void on_achievement_progress_add_menu(AchievementGroup achievement_group)
    {
        FunctionMenu menu = new FunctionMenu(delegate
        {
            on_achievement_progress_add_menu(achievement_group);
        }, 0.5f);

        menu.insert_into_menu(achievement_group.DisplayName);
        menu.insert_into_menu(string.Format("Progress: {0} / {1}", achievement_group.TierProgress, achievement_group.TierTarget));
        menu.insert_into_menu("+1", delegate
        {
        });
        menu.insert_into_menu("+10", delegate
        {
        });
        menu.insert_into_menu("+100", delegate
        {
        });

        open_sub_menu(menu);
    }

	/// <summary>
	/// Pre-battle options. The token line falls back to an empty string when there is no match
	/// token, and Reconnect is offered only while a token exists.
	/// </summary>
	private void on_battle_manager_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_battle_manager_menu);

		menu.insert_into_menu(string.Format("Token: {0}", Main.BattleManager.MatchToken ?? string.Empty));
		string active_flag = Main.BattleManager.DebugForceFirstPlayer ? COLOR_ACTIVE : string.Empty;
		// The label gains the active colour tag while the flag is set; the toggle takes effect on
		// the next rebuild of the menu.
		menu.insert_into_menu(active_flag + "Force First Player", delegate
		{
			Main.BattleManager.DebugForceFirstPlayer = !Main.BattleManager.DebugForceFirstPlayer;
		});

		if (!string.IsNullOrEmpty(Main.BattleManager.MatchToken))
		{
			menu.insert_into_menu("Reconnect", delegate
			{
				Main.BattleManager.reconnect();
			});
		}

		menu.insert_into_menu("Battle Ranked AI", delegate
		{
		});

		open_sub_menu(menu);
	}
	/// <summary>
	/// In-battle menu. The battle-only menus below all begin by checking Main.BattleManager.Battle.
	/// When it is null they leave through go_back_a_menu, which on a rebuild of the shown menu pops
	/// it and reopens its parent, and on first entry from a parent pops that parent.
	/// </summary>
	private void on_battle_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_menu);
		// The version line is also a button that asks the battle to check its game state version.
		menu.insert_into_menu(string.Format("Game State Version: {0}", battle.GameStateVersion), battle.check_game_state_version);
		menu.insert_into_menu(string.Format("Token: {0}", battle.BattleToken));
		menu.insert_into_menu("Event Queue...", on_battle_event_queue_menu);
		menu.insert_into_menu("Disconnect", on_battle_disconnect);
		menu.insert_into_menu("Force Loot Drop", delegate
		{
		});
		menu.insert_into_menu("Force New Server", on_battle_force_new_server);
		menu.insert_into_menu("Cards...", on_battle_cards_menu);
		menu.insert_into_menu("Socket...", on_battle_socket_menu);
		menu.insert_into_menu("Toggle Mana", delegate
		{
		});
		menu.insert_into_menu("Toggle Timer", delegate
		{
		});
		menu.insert_into_menu("Units...", on_battle_units_menu);
		menu.insert_into_menu("Show Taunt UX", delegate
		{
		});
		menu.insert_into_menu("Set Round...", delegate
		{
			on_set_round_menu();
		});
		menu.insert_into_menu("Set Player Mana...", delegate
		{
			on_set_player_mana_menu();
		});
		menu.insert_into_menu("Set Timer...", delegate
		{
			on_set_timer_menu();
		});
		menu.insert_into_menu("Clear All Units", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Hub for card-related battle tools: playing a card directly, or editing m_deck_to_set.
	/// </summary>
	private void on_battle_cards_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_cards_menu);
		menu.insert_into_menu("Play Card...", on_battle_play_card_menu);
		menu.insert_into_menu("Shuffle Cards", delegate
		{
		});
		menu.insert_into_menu("Set Deck...", on_set_deck_menu);

		open_sub_menu(menu);

	}

	/// <summary>
	/// Lists every deck slot as "[id] name Llevel...". Picking one opens the editor for that slot
	/// index.
	/// </summary>
	private void on_set_deck_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_deck_menu);
		for (int i = 0; i < m_deck_to_set.Length; ++i)
		{
			CardReferenceBase card = m_deck_to_set[i];
			// The loop variable is copied so each delegate keeps its own slot index instead of the
			// final value of i.
			int index = i;
			menu.insert_into_menu(string.Format("[{0}] {1} L{2}...", card.BaseID, card.DisplayName, card.Level), delegate
			{
				on_modify_deck_selection_menu(index);
			});
		}

		menu.insert_into_menu("Set", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Slot editor. The header line and "Change Card..." lead to the same card picker, and "Change
	/// Level..." opens the level picker.
	/// </summary>
	private void on_modify_deck_selection_menu(int index)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_modify_deck_selection_menu(index);
		});

		CardReferenceBase card = m_deck_to_set[index];
		menu.insert_into_menu(string.Format("[{0}] {1} L{2}", card.BaseID, card.DisplayName, card.Level), delegate
		{
			on_change_card_menu(index);
		});
		menu.insert_into_menu("Change Card...", delegate
		{
			on_change_card_menu(index);
		});
		menu.insert_into_menu("Change Level...", delegate
		{
			on_change_card_level_menu(index);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Replacement picker for one slot. It lists inventory-visible card definitions of the same
	/// kind as the slot's current card, tower or not tower, and leaves out any base id already
	/// somewhere in the deck.
	/// </summary>
	private void on_change_card_menu(int index)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_change_card_menu(index);
		});


		// The tower check compares the slot's reference type with each definition's CardType, so a
		// tower slot is only offered towers and other slots only non-towers.
		bool is_deck_card_tower = m_deck_to_set[index] is CardReferenceTower;
		foreach (CardDefinitionExteneralBase definition in Main.CardManager.DefinitionsExternal.Values)
		{
			bool is_this_card_tower = definition.CardType == CardType.Tower;
			if (!definition.ShowInInventory || is_deck_card_tower != is_this_card_tower)
			{
				continue;
			}
			
			// Skips definitions whose base id is already used in any slot, including the slot
			// being edited, so the deck never gains duplicates from this picker.
			if (Array.Exists(m_deck_to_set, delegate (CardReferenceBase card) {
				return card.BaseID == definition.BaseID;
			}))
			{
				continue;
			}

			string card_id = definition.BaseID;
			// The replacement keeps the slot's level clamped into the new card's range: a slot at
			// level 9 given a card with MaxLevel 5 gets level 5.
			int level = Mathf.Clamp(m_deck_to_set[index].Level, 1, definition.MaxLevel);
				menu.insert_into_menu(string.Format("[{0}] {1}", definition.BaseID, definition.DisplayName), delegate
			{
				// Replaces the slot, then returns to the previous menu.
				m_deck_to_set[index] = Main.CardManager.get_card_reference(card_id, level);
				go_back_a_menu();
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Offers levels 1 through the slot card's MaxLevel. Picking one rebuilds the slot's reference
	/// with the same base id at that level, then goes back.
	/// </summary>
	private void on_change_card_level_menu(int index)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_change_card_level_menu(index);
		});

		CardReferenceBase card = m_deck_to_set[index];
		for (int i = 1; i <= card.MaxLevel; ++i)
		{
			int level = i;
			menu.insert_into_menu(level.ToString(), delegate
			{
				m_deck_to_set[index] = Main.CardManager.get_card_reference(card.BaseID, level);
				go_back_a_menu();
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Detail view for one battle event: id and name, state, and dependency list. Cancel cancels it
	/// and returns to the previous menu.
	/// </summary>
	private void on_battle_event_menu(BattleEventBase battle_event)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_battle_event_menu(battle_event);
		});
		menu.insert_into_menu(string.Format("{0}: {1}", battle_event.ID, battle_event.Name));
		menu.insert_into_menu(battle_event.State.ToString());
		// Dependencies are joined with ", " into one label; an event with no dependencies shows
		// "Deps: ".
		menu.insert_into_menu("Deps: " + string.Join(", ", battle_event.Dependencies.Select(x => x.ToString()).ToArray()));
		menu.insert_into_menu("Cancel", delegate
		{
			cancel_battle_event(battle_event);
		});

		open_sub_menu(menu);
	}

	private void cancel_battle_event(BattleEventBase battle_event)
	{
		battle_event.cancel();
		go_back_a_menu();
	}

	/// <summary>
	/// Lists queued battle events from the action manager, refreshing every 0.5 seconds. Each entry
	/// opens that event's detail view.
	/// </summary>
	private void on_battle_event_queue_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_event_queue_menu, 0.5f);

		BattleActionManager battle_action_manager = Main.BattleManager.Battle.ActionManager;
		List<BattleEventBase> events_queued = battle_action_manager.debug_get_events();

		for (int i = 0; i < events_queued.Count; ++i)
		{
			BattleEventBase battle_event = events_queued[i];
			menu.insert_into_menu(string.Format("{0}: {1}", battle_event.ID, battle_event.Name), delegate
			{
				on_battle_event_menu(battle_event);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Quits the battle tagged as a debug disconnect, then closes the list after the usual short
	/// delay.
	/// </summary>
	private void on_battle_disconnect()
	{
		Main.BattleManager.Battle.quit_battle(BattleQuitSource.DebugDisconnect);
		close_popup_list();
	}

	private void on_battle_force_new_server()
	{
		close_popup_list();
	}

	/// <summary>
	/// First step of playing a card: choose spell, unit or tower ability. The three overloads chain
	/// type, then card, then level, ending in select_card.
	/// </summary>
	private void on_battle_play_card_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_play_card_menu);
		menu.insert_into_menu("Spells...", delegate
		{
			on_battle_play_card_menu(CardType.Spell);
		});
		menu.insert_into_menu("Units...", delegate
		{
			on_battle_play_card_menu(CardType.Unit);
		});
		menu.insert_into_menu("Tower Abilities...", delegate
		{
			on_battle_play_card_menu(CardType.Tower);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists every external definition of the chosen type, sorted by display name. A rebuild calls
	/// this overload again with the same type through the captured delegate.
	/// </summary>
	private void on_battle_play_card_menu(CardType card_type)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_battle_play_card_menu(card_type);
		});
		IEnumerable<KeyValuePair<string, CardDefinitionExteneralBase>> query = Main.CardManager.DefinitionsExternal.Where(x => x.Value.CardType == card_type);
		foreach (KeyValuePair<string, CardDefinitionExteneralBase> pair in query.OrderBy(x => x.Value.DisplayName))
		{
			CardDefinitionExteneralBase card = pair.Value;
			menu.insert_into_menu(string.Format("{0}...", card.DisplayName), delegate
			{
				on_battle_play_card_menu(card);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Level picker, from 1 to the card's MaxLevel, with the card name as a header line.
	/// </summary>
	private void on_battle_play_card_menu(CardDefinitionExteneralBase card)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_battle_play_card_menu(card);
		});
		menu.insert_into_menu(card.DisplayName);
		for (int i = 1; i <= card.MaxLevel; ++i)
		{
			int level = i;
			menu.insert_into_menu(string.Format("Lvl {0}", level), delegate
			{
				select_card(card, level);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows the socket adapter's queued event count, which links to the queue list, and the
	/// drop-events flag coloured when active. It refreshes every 0.5 seconds.
	/// </summary>
	private void on_battle_socket_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_socket_menu, 0.5f);

		SocketIOAdapterBase socket_adapter = battle.SocketAdapter;
		menu.insert_into_menu(string.Format("Queued Events: {0}", socket_adapter.EventQueue.Count), on_battle_socket_event_queue_menu);
		string active_flag = socket_adapter.DebugDropEvents ? COLOR_ACTIVE : string.Empty;
		menu.insert_into_menu(string.Format("{0}Drop Events", active_flag), delegate 
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists queued socket events numbered from 1, as read-only lines refreshed every 0.5 seconds.
	/// </summary>
	private void on_battle_socket_event_queue_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_socket_event_queue_menu, 0.5f);

		SocketIOAdapterBase socket_adapter = battle.SocketAdapter;
		for (int i = 0; i < socket_adapter.EventQueue.Count; ++i)
		{
			menu.insert_into_menu(string.Format("{0}: {1}", i + 1, socket_adapter.EventQueue[i].EventName));
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists spawned units coloured by owner; selecting one opens its stat view.
	/// </summary>
	private void on_battle_units_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_battle_units_menu);
		UnitManager unit_mgr = Main.BattleManager.Battle.UnitManager;

		foreach (var kvp in unit_mgr.SpawnedUnits)
		{
			UnitBase unit = kvp.Value;
			// Enemy-owned units get the enemy colour tag and every other owner gets the local tag.
			// Labels include the instance id, so two units with the same name stay distinct keys.
			string color_mod = unit.Owner.BattlePlayerType == BattlePlayerType.Enemy ? COLOR_ENEMY : COLOR_LOCAL;
			menu.insert_into_menu(string.Format("{0}{1}: {2}", color_mod, unit.InstanceID, unit.Name), delegate
			{
				on_battle_unit_menu(unit);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Live stat view for one unit, refreshed every 0.5 seconds through the captured unit.
	/// </summary>
	private void on_battle_unit_menu(UnitBase unit)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_battle_unit_menu(unit);
		}, 0.5f);

		string color_mod = unit.Owner.BattlePlayerType == BattlePlayerType.Enemy ? COLOR_ENEMY : COLOR_LOCAL;
		menu.insert_into_menu(string.Format("{0}{1}: {2}", color_mod, unit.InstanceID, unit.Name));
		menu.insert_into_menu(string.Format("Attack Count: {0}", unit.AttackCount));
		menu.insert_into_menu(string.Format("HP: {0} / {1}", unit.CurrentHP, unit.MaxHP));
		menu.insert_into_menu(string.Format("DMG: {0} + {1}", unit.AttackDamageBase, unit.AttackDamageBonus));
		menu.insert_into_menu(string.Format("Moves: {0} / {1}", unit.MoveCount, unit.MoveCountOrig));
		menu.insert_into_menu(string.Format("Move Range: {0}", unit.MoveRange));
		menu.insert_into_menu(string.Format("Pos: {0}, {1}", unit.BoardPosition.Col, unit.BoardPosition.Row));
		// Status effects are joined with "|" into a single line.
		menu.insert_into_menu(string.Format("Status: {0}", string.Join("|", unit.StatusEffects.Select(x => x.ToString()).ToArray())));
		menu.insert_into_menu(string.Format("Action Queue: {0}", unit.ActionQueue.Count), delegate
		{
			on_battle_unit_action_queue_menu(unit);
		});
		menu.insert_into_menu("Set Health Full", delegate
		{
		});
		menu.insert_into_menu("Set Health 1", delegate
		{
		});
		menu.insert_into_menu("Set Health Uber", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists the unit's action queue indexed from 0. Each action opens the battle-event detail
	/// view, so queued unit actions are handled there as battle events.
	/// </summary>
	private void on_battle_unit_action_queue_menu(UnitBase unit)
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_battle_unit_action_queue_menu(unit);
		}, 0.5f);
		for (int i = 0; i < unit.ActionQueue.Count; ++i)
		{
			UnitActionBase action = unit.ActionQueue[i];
			menu.insert_into_menu(string.Format("{0}: {1}", i, action.Name), delegate
			{
				on_battle_event_menu(action);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Round choices 1 to 10. Together with the back entry that is 11 keys, which fits on one page.
	/// </summary>
	private void on_set_round_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_round_menu);
		int max_turns = 10;
		for (int i = 1; i <= max_turns; ++i)
		{
			int turn = i;
			menu.insert_into_menu(turn.ToString(), delegate
			{
			});
		}

		open_sub_menu(menu);
	}

	private void on_set_timer_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_timer_menu);
		menu.insert_into_menu("10s", delegate
		{
		});
		menu.insert_into_menu("30s", delegate
		{
		});
		menu.insert_into_menu("1m", delegate
		{
		});
		menu.insert_into_menu("5m", delegate
		{
		});
		menu.insert_into_menu("10m", delegate
		{
		});
		menu.insert_into_menu("1h", delegate
		{
		});

		open_sub_menu(menu);
	}

	private void on_set_max_rounds_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_max_rounds_menu);
		menu.insert_into_menu("1", delegate
		{
		});
		menu.insert_into_menu("5", delegate
		{
		});
		menu.insert_into_menu("10", delegate
		{
		});
		menu.insert_into_menu("25", delegate
		{
		});
		menu.insert_into_menu("50", delegate
		{
		});
		menu.insert_into_menu("100", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Mana choices 0 to 10 inclusive, 11 entries plus back.
	/// </summary>
	private void on_set_player_mana_menu()
	{
		Battle battle = Main.BattleManager.Battle;
		if (battle == null)
		{
			go_back_a_menu();
			return;
		}

		FunctionMenu menu = new FunctionMenu(on_set_player_mana_menu);
		int mana_max = 10;
		for (int i = 0; i <= mana_max; ++i)
		{
			int mana = i;
			menu.insert_into_menu(mana.ToString(), delegate
			{
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Card tools: the Verify Assets item runs verify_card_assets directly, and Inventory opens the
	/// inventory list.
	/// </summary>
	private void on_cards_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_cards_menu);
		menu.insert_into_menu("Unlock All", delegate
		{
		});
		menu.insert_into_menu("Verify Assets", verify_card_assets);
		menu.insert_into_menu("Inventory...", on_card_inventory_menu);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists every inventory entry sorted by card display name, as "[id] name", each opening that
	/// card's sub-menu.
	/// </summary>
	private void on_card_inventory_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_card_inventory_menu);

		List<CardInventory> all_cards = Main.CardManager.Inventory.Select(x => x.Value).ToList();
		// Sorting uses string.CompareTo on display names, which compares by the current culture.
		all_cards.Sort(delegate (CardInventory x, CardInventory y) {
			return x.Card.DisplayName.CompareTo(y.Card.DisplayName);
		});

		for (int i = 0; i < all_cards.Count; ++i)
		{
			CardInventory inventory = all_cards[i];
			menu.insert_into_menu(string.Format("[{0}] {1}", inventory.ID, inventory.Card.DisplayName), delegate
			{
				on_card_menu(inventory);
			});
		}

		open_sub_menu(menu);
	}

	private void on_card_menu(CardInventory card_inventory)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_card_menu(card_inventory);
		});
		menu.insert_into_menu("+1 Card", delegate
		{
		});
		menu.insert_into_menu("+10 Card", delegate
		{
		});
		menu.insert_into_menu("+100 Card", delegate
		{
		});
		menu.insert_into_menu("+1000 Card", delegate
		{
		});
		menu.insert_into_menu("+10000 Card", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Chest tools split into free, quest and ranked chest menus.
	/// </summary>
	private void on_chests_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_chests_menu);
		menu.insert_into_menu("Free...", on_chests_free_menu);
		menu.insert_into_menu("Quests...", on_quest_menu);
		menu.insert_into_menu("Ranked...", on_chests_ranked_menu);

		open_sub_menu(menu);
	}

	private void on_clans_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_clans_menu);
		menu.insert_into_menu("Show Screen", delegate
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenClans>().show(UIShowSource.Untracked);
		});
		menu.insert_into_menu("Leave Clan", delegate
		{
			RESTfulServerCallManager.send(RESTfulActionType.ClansManagementLeaveClan);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Refreshes every second so the timer line counts down. The timer controls appear only while
	/// some free chest is unlocking.
	/// </summary>
	private void on_chests_free_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_chests_free_menu, 1f);
		menu.insert_into_menu(string.Format("Free Chests: {0}", MonoBehaviourSingleton<ChestManager>.Instance.NumFreeChests));

		// Find returns the first free chest that is unlocking, or null when none is, which skips
		// the timer block.
		ChestFree chest = MonoBehaviourSingleton<ChestManager>.Instance.FreeChests.Find(x => x.IsUnlocking);
		if(chest != null)
		{
			menu.insert_into_menu(string.Format("Available in: {0}", StringDefinitions.build_timer(MonoBehaviourSingleton<ChestManager>.Instance.NextFreeChestSecondsRemaining, 3)));
			menu.insert_into_menu("Ready in 60 seconds", delegate
			{
			});
			menu.insert_into_menu("Ready in 30 seconds", delegate
			{
			});
			menu.insert_into_menu("Ready in 5 seconds", delegate
			{
			});
			menu.insert_into_menu("Ready now", delegate
			{
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// One line per ranked chest slot. Labels start with the slot index, so two chests of the same
	/// type still give distinct keys.
	/// </summary>
	private void on_chests_ranked_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_chests_ranked_menu);
		for (int i = 0; i < MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots; ++i)
		{
			ChestRanked chest = MonoBehaviourSingleton<ChestManager>.Instance.RankedChests[i];
			// An empty slot is shown as a label with no action.
			if (chest != null)
			{
				menu.insert_into_menu(string.Format("{0}: {1}", i, StringDefinitions.DISPLAY_NAMES_CHEST[chest.ChestType]), delegate
				{
					on_chest_ranked_menu(chest);
				});
			}
			else
			{
				menu.insert_into_menu(string.Format("{0}: Empty", i));
			}
		}

		// Add is offered only while filled plus pending chests are below the slot count; for
		// example 2 chests, 1 pending and 4 slots gives 3 < 4, so it appears.
		if (MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChests + MonoBehaviourSingleton<ChestManager>.Instance.NumPendingRankedChests < MonoBehaviourSingleton<ChestManager>.Instance.NumRankedChestSlots)
		{
			menu.insert_into_menu("Add...", on_chests_ranked_add_menu);
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists chest types whose enum values lie between RankedWooden and RankedRainbow inclusive, so
	/// the choice depends on the enum's numeric order.
	/// </summary>
	private void on_chests_ranked_add_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_chests_ranked_add_menu);
		foreach (ChestType chest_type in System.Enum.GetValues(typeof(ChestType)))
		{
			if (chest_type >= ChestType.RankedWooden && chest_type <= ChestType.RankedRainbow)
			{
				menu.insert_into_menu(StringDefinitions.DISPLAY_NAMES_CHEST[chest_type], delegate
				{
				});
			}
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Refreshes every second. A locked chest shows its unlock timer, or "Locked" when not
	/// unlocking, followed by the speed-up options; an unlocked chest shows Open.
	/// </summary>
	private void on_chest_ranked_menu(ChestRanked chest)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_chest_ranked_menu(chest);
		}, 1f);

		if (chest.IsLocked)
		{
			if (chest.IsUnlocking)
			{
				menu.insert_into_menu(string.Format("Unlocking: {0}", StringDefinitions.build_timer(chest.UnlockSecondsRemaining, 3)));
			}
			else
			{
				menu.insert_into_menu("Locked");
			}
			menu.insert_into_menu("Unlock in 30 seconds", delegate
			{
			});
			menu.insert_into_menu("Unlock in 5 seconds", delegate
			{
			});
			menu.insert_into_menu("Unlock now", delegate
			{
			});
		}
		else
		{
			menu.insert_into_menu("Open");
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Interstitial status page, refreshing every second. When interstitials are enabled it shows
	/// cooldowns, frequency caps and the last placement and status; otherwise it shows a
	/// not-available line.
	/// </summary>
	private void on_ad_manager_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_ad_manager_menu, 1f);
		if (ABVariables.INTERSTITIALS_ENABLED.Value)
		{
			// Remaining time is the cooldown minus the time since the last show, floored at zero;
			// a 120-second cooldown with 45 seconds elapsed shows "75.0".
			double remaining = Math.Max(0d, ABVariables.INTERSTITIALS_COOLDOWN_EXTERNAL.Value - InternalInterstitialPopupBase.SecondsSinceLastShown);
			menu.insert_into_menu("Popup Interstitial Cooldown: " + remaining.ToString("0.0"));
			remaining = Math.Max(0d, ABVariables.INTERSTITIALS_COOLDOWN_EXTERNAL.Value - MonoBehaviourSingleton<AdManager>.Instance.SecondsSinceLastExternalInterstitial);
			menu.insert_into_menu("External Interstitial Cooldown: " + remaining.ToString("0.0"));
			menu.insert_into_menu("Idle Interstitial: " + MonoBehaviourSingleton<AdManager>.Instance.IdleInterstitialSecondsRemaining.ToString("0.0"));
			menu.insert_into_menu(string.Format("Global Freq Cap: {0}/{1} TimeLeft: {2}", MonoBehaviourSingleton<AdManager>.Instance.GlobalFrequencyCapInterstitialsShownCount.ToString(), ABVariables.INTERSTITIALS_GLOBAL_FREQUENCY_CAP_LIMIT.Value, StringDefinitions.build_timer(MonoBehaviourSingleton<AdManager>.Instance.GlobalFrequencyCapTime, 2)));
			menu.insert_into_menu(string.Format("External Freq Cap: {0}/{1} TimeLeft: {2}", MonoBehaviourSingleton<AdManager>.Instance.ExternalFrequencyCapInterstitialsShownCount.ToString(), ABVariables.INTERSTITIALS_EXTERNAL_FREQUENCY_CAP_LIMIT.Value, StringDefinitions.build_timer(MonoBehaviourSingleton<AdManager>.Instance.ExternalFrequencyCapTime, 2)));
			menu.insert_into_menu("Last Placement: " + MonoBehaviourSingleton<AdManager>.Instance.LastPlacementName);
			menu.insert_into_menu("Last Status: " + MonoBehaviourSingleton<AdManager>.Instance.LastStatus);
			menu.insert_into_menu("Skip Popup Cooldown", delegate
			{
			});
			menu.insert_into_menu("Skip External Cooldown", delegate
			{
			});
			menu.insert_into_menu("Skip Global Frequency Cap Timer", delegate
			{
			});
			menu.insert_into_menu("Skip External Frequency Cap Timer", delegate
			{
			});
			menu.insert_into_menu("Request Interstitial", delegate
			{
				MonoBehaviourSingleton<AdManager>.Instance.request_interstitial(InterstitialPlacement.Debug);
			});
		}
		else
		{
			menu.insert_into_menu("Interstitials Not Available", delegate
			{
			});
		}

		menu.insert_into_menu("Force Show Interstitial", delegate
		{
		});
		open_sub_menu(menu);
	}

	/// <summary>
	/// Automation controls. The Automate label is coloured while automation runs; selecting it then
	/// stops automation. When idle, selecting it starts automation and also closes the list.
	/// </summary>
	private void on_automation_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_automation_menu);
		if (MonoBehaviourSingleton<GameplayAutomation>.Instance.Active)
		{
			menu.insert_into_menu(COLOR_ACTIVE + "Automate", delegate
			{
				MonoBehaviourSingleton<GameplayAutomation>.Instance.stop();
			});
		}
		else
		{
			menu.insert_into_menu("Automate", delegate
			{
				MonoBehaviourSingleton<GameplayAutomation>.Instance.start();
				close_popup_list();
			});
		}

		menu.insert_into_menu((MonoBehaviourSingleton<GameplayAutomation>.Instance.DismissUI ? COLOR_ACTIVE : string.Empty) + "Dismiss UI", delegate
		{
			MonoBehaviourSingleton<GameplayAutomation>.Instance.DismissUI = !MonoBehaviourSingleton<GameplayAutomation>.Instance.DismissUI;
		});
		// Selecting the strategy line runs cycle_automation_strategy. The label updates only when
		// the menu is rebuilt.
		menu.insert_into_menu(string.Format("Strategy: {0}", MonoBehaviourSingleton<GameplayAutomation>.Instance.Strategy), cycle_automation_strategy);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Sale page refreshing every second. The countdown and controls show only while
	/// SecondsRemaining is positive; otherwise only a start option is listed.
	/// </summary>
	private void on_currency_premium_sale_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_currency_premium_sale_menu, 1f);
		if (CurrencyPremiumSale.SecondsRemaining > 0d)
		{
			menu.insert_into_menu("Remaining: " + StringDefinitions.build_timer(CurrencyPremiumSale.SecondsRemaining, 2));
			menu.insert_into_menu("End in 5:00", delegate
			{
			});
			menu.insert_into_menu("End in 1:00", delegate
			{
			});
			menu.insert_into_menu("End now", delegate
			{
			});

			DateTime time_show = Main.DEFAULT_DATE.AddSeconds(InternalInterstitialStarterPack.TimeCanShow).ToLocalTime();
			menu.insert_into_menu(string.Format("Auto Show: {0} {1}", time_show.ToShortDateString(), time_show.ToLongTimeString()));
			menu.insert_into_menu("Remaining:  " + StringDefinitions.build_timer(InternalInterstitialCurrencyPremiumSale.SecondsUntilCanShow, 2));
			menu.insert_into_menu("Ready in 5:00", delegate
			{
			});
			menu.insert_into_menu("Ready in 1:00", delegate
			{
			});
			menu.insert_into_menu("Ready now", delegate
			{
			});
		}
		else
		{
			menu.insert_into_menu("Start Now", delegate
			{
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Subscription page refreshing every second. The end time is computed by adding
	/// SecondsRemaining to Main.DEFAULT_DATE and converting to local time.
	/// </summary>
	private void on_currency_premium_subscription_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_currency_premium_subscription_menu, 1f);
		if (CurrencyPremiumSubscription.SecondsRemaining > 0d)
		{
			DateTime local = Main.DEFAULT_DATE.AddSeconds(CurrencyPremiumSubscription.SecondsRemaining).ToLocalTime();
			menu.insert_into_menu(string.Format("Time Ends: {0} {1}", local.ToShortDateString(), local.ToLongTimeString()));
			menu.insert_into_menu(string.Format("Remaining: {0} Days", CurrencyPremiumSubscription.DaysRemaining));
			menu.insert_into_menu("End in 5:00", delegate
			{
			});
			menu.insert_into_menu("End in 1:00", delegate
			{
			});
			menu.insert_into_menu("End now", delegate
			{
			});

			menu.insert_into_menu(SEPARATOR);
		}
		else
		{
			menu.insert_into_menu("Show Offer", delegate
			{
				MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCurrencyPremiumSubscriptionOffer>().show(UIShowSource.Untracked);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Log filter picker. LogType.Log stands for showing every logged entry, as the submenu's
	/// filter treats it.
	/// </summary>
	private void on_errors_and_warnings_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_errors_and_warnings_menu);
		menu.insert_into_menu("All...", delegate
		{
			on_errors_and_warnings_submenu(LogType.Log);
		});
		menu.insert_into_menu("Errors...", delegate
		{
			on_errors_and_warnings_submenu(LogType.Error);
		});
		menu.insert_into_menu("Exceptions...", delegate
		{
			on_errors_and_warnings_submenu(LogType.Exception);
		});
		menu.insert_into_menu("Warnings...", delegate
		{
			on_errors_and_warnings_submenu(LogType.Warning);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists viewed errors that match the filter. Selecting one closes the list and opens the full
	/// error display.
	/// </summary>
	private void on_errors_and_warnings_submenu(LogType log_type)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_errors_and_warnings_submenu(log_type);
		});

		// Counts only the shown entries, so the numbers run 0, 1, 2… within the filter. The number
		// also keeps labels unique when two messages start alike.
		int index = 0;
		for (int i = 0; i < ErrorManager.ErrorsViewed.Count; ++i)
		{
			ErrorManager.Error error = ErrorManager.ErrorsViewed[i];

			// Null entries are skipped. Log matches everything; any other type must match the
			// error's own type.
			if (error == null || (log_type != LogType.Log && error.LogType != log_type))
			{
				continue;
			}

			// Label is the upper-case type, the running index and the first 30 characters of the
			// message, for example "ERROR|0|: " followed by the message start.
			string error_name = string.Format("{0}|{1}|: {2}", error.LogType.ToString().ToUpper(), index++, error.Message.Substring(0, Math.Min(error.Message.Length, 30)));

			// Trailing whitespace is trimmed first, then newlines are removed so the label stays
			// on one line.
			error_name = error_name.TrimEnd().Replace("\n", string.Empty);
			menu.insert_into_menu(error_name, delegate
			{
				close_popup_list();
				MonoBehaviourSingleton<UIManager>.Instance.debug_display_error(error);
			});
		}

		open_sub_menu(menu);
	}

	private void on_facebook_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_facebook_menu, 1f);
		open_sub_menu(menu);
	}

	/// <summary>
	/// Fires resource flyoff popups from this component for premium or soft currency in fixed
	/// amounts.
	/// </summary>
	private void on_flyoffs_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_flyoffs_menu);
		menu.insert_into_menu("CurrencyPremium 1", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 1f);
		});
		menu.insert_into_menu("CurrencyPremium 5", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 5f);
		});
		menu.insert_into_menu("CurrencyPremium 10", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 10f);
		});
		menu.insert_into_menu("CurrencyPremium 100", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 100f);
		});
		menu.insert_into_menu("CurrencyPremium 1000", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, 1000f);
		});
		menu.insert_into_menu("CurrencySoft 1", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 1f);
		});
		menu.insert_into_menu("CurrencySoft 5", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 5f);
		});
		menu.insert_into_menu("CurrencySoft 10", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 10f);
		});
		menu.insert_into_menu("CurrencySoft 100", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 100f);
		});
		menu.insert_into_menu("CurrencySoft 1000", delegate
		{
			MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencySoft, 1000f);
		});

		open_sub_menu(menu);
	}

	private void on_friends_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_friends_menu);
		open_sub_menu(menu);
	}

	/// <summary>
	/// Account and environment details. Selecting the server line opens the environment picker.
	/// </summary>
	private void on_ids_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_ids_menu);
		string cluster = "PRODUCTION";
		menu.insert_into_menu("Clear Account", delegate
		{
		});
		menu.insert_into_menu("Expire Session", delegate
		{
		});
		menu.insert_into_menu(string.Format("Build: {0}", cluster));
		menu.insert_into_menu(string.Format("Server: {0}", EnvironmentManager.EnvironmentName), on_server_menu);
		menu.insert_into_menu(StringDefinitions.build_version_number());

		// Clear Override is offered only while a version override string is set.
		if (!string.IsNullOrEmpty(EnvironmentManager.VersionOverride))
		{
			menu.insert_into_menu("Clear Override", delegate
			{
				EnvironmentManager.VersionOverride = string.Empty;
			});
		}

		menu.insert_into_menu("Advertiser ID: " + Main.AdvertiserID);
		menu.insert_into_menu("GC ID: " + Singleton<AccountsManager>.Instance.GCID);
		string session_token = Singleton<AccountsManager>.Instance.SessionToken;
		// A set token is shown shortened to its first four characters, "...", and its last four.
		if(!string.IsNullOrEmpty(session_token))
		{
			session_token = string.Format("{0}...{1}", session_token.Substring(0, 4), session_token.Substring(session_token.Length - 4, 4));
		}
		menu.insert_into_menu("Session Token: " + session_token);
		menu.insert_into_menu("User GUID: " + UserIDs.get_user_id(UserIDType.Ranked));
		menu.insert_into_menu("Vendor ID: " + DeviceUtilities.vendor_id);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Info label toggles. Each label is coloured while its readout is registered.
	/// </summary>
	private void on_info_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_info_menu);
		menu.insert_into_menu("Clear Info", clear_info);
		// Contains works with a newly created method-group delegate because delegate equality
		// compares target and method, so it matches the one stored by the toggle.
		menu.insert_into_menu((m_info_functions.Contains(get_battle_ping_info) ? COLOR_ACTIVE : string.Empty) + "Battle Ping", toggle_battle_ping_info);
		menu.insert_into_menu((m_info_functions.Contains(get_date_time_info) ? COLOR_ACTIVE : string.Empty) + "DateTime", toggle_date_time_info);
		menu.insert_into_menu((m_info_functions.Contains(get_fps_info) ? COLOR_ACTIVE : string.Empty) + "FPS", toggle_fps_info);
		menu.insert_into_menu((m_info_functions.Contains(get_interstitial_placement_info) ? COLOR_ACTIVE : string.Empty) + "Interstitials", toggle_interstitial_info);

		open_sub_menu(menu);
    }

	/// <summary>
	/// Sent-data totals, refreshing every second.
	/// </summary>
	private void on_metrics_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_metrics_menu, auto_refresh_interval: 1f);
		menu.insert_into_menu("Approx Data Sent");
		menu.insert_into_menu("Bytes: " + GameMetrics.NumBytesSent.ToString("N0"));
		// Bytes are divided by 1024 twice for megabytes; 5,242,880 bytes shows as 5.000.
		menu.insert_into_menu("MB: " + (GameMetrics.NumBytesSent / 1024d / 1024d).ToString("N3"));

		open_sub_menu(menu);
	}

	/// <summary>
	/// Quest chest page, refreshing every second. With no quest chest the menu opens with nothing
	/// but its back entry.
	/// </summary>
	private void on_quest_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_quest_menu, 1f);

		ChestQuest chest = MonoBehaviourSingleton<ChestManager>.Instance.QuestChest;
		if(chest == null)
		{
			open_sub_menu(menu);
			return;
		}

		// Only the first objective is shown.
		QuestObjective objective = chest.Objectives.first();
		if(objective != null)
		{
			menu.insert_into_menu(string.Format("{0}: {1} / {2}", objective.DisplayName, objective.Current, objective.Target));
		}

		if (chest.IsInProgress)
		{
			menu.insert_into_menu("+1", delegate
			{
			});
			menu.insert_into_menu("+10", delegate
			{
			});
			menu.insert_into_menu("Complete", delegate
			{
			});
		}
		else if (chest.IsUnlocking)
		{
			menu.insert_into_menu(string.Format("Unlocking: {0}", StringDefinitions.build_timer(chest.UnlockSecondsRemaining, 3)));
			menu.insert_into_menu("Unlock in 30 seconds", delegate
			{
			});
			menu.insert_into_menu("Unlock in 5 seconds", delegate
			{
			});
			menu.insert_into_menu("Unlock now", delegate
			{
			});
		}

		menu.insert_into_menu("Change Objective...", on_quest_objective_menu);

		open_sub_menu(menu);
	}

	private void on_quest_objective_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_quest_objective_menu);

		ChestQuest chest = MonoBehaviourSingleton<ChestManager>.Instance.QuestChest;
		if (chest == null)
		{
			open_sub_menu(menu);
			return;
		}

		menu.insert_into_menu("Unit Kills", delegate
		{

		});
		menu.insert_into_menu("Tower Damage", delegate
		{

		});
		menu.insert_into_menu("Battles Won", delegate
		{

		});
		menu.insert_into_menu("Unit Damage", delegate
		{

		});
		menu.insert_into_menu("Unit Spawns", delegate
		{

		});
		menu.insert_into_menu("Mana Spent", delegate
		{

		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// A/B variable tools: browse variables or export their dashboard or current values.
	/// </summary>
	private void on_leanplum_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_leanplum_menu);
		menu.insert_into_menu("Variables...", on_leanplum_variables_menu);
		menu.insert_into_menu("Export Dashboard", delegate
		{
			Singleton<ABVariableFileOverrides>.Instance.export_variable_state(string.Empty, ABTestManager.VariableValueType.Dashboard);
		});
		menu.insert_into_menu("Export Current", delegate
		{
			Singleton<ABVariableFileOverrides>.Instance.export_variable_state(string.Empty, ABTestManager.VariableValueType.Current);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists one group's variables. Each label drops the text up to and including the first dot.
	/// </summary>
	private void on_leanplum_list_menu(List<ABTestManager.ABVariableData> list)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_leanplum_list_menu(list);
		});

		for (int i = 0; i < list.Count; ++i)
		{
			ABTestManager.ABVariableData variable_data = list[i];
			// For "Shop.Price" the label becomes "Price". A name with no dot gives IndexOf -1, +1
			// = 0, so the whole name is kept.
			string item_name = variable_data.LeanplumName.Substring(variable_data.LeanplumName.IndexOf('.') + 1);

			menu.insert_into_menu(item_name, delegate
			{
				on_leanplum_variable_menu(variable_data);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Detail view for one A/B variable: local name, full name and the raw dashboard value. When a
	/// matching runtime variable is found, its current value follows, with type-specific controls
	/// for bool, int and float.
	/// </summary>
	private void on_leanplum_variable_menu(ABTestManager.ABVariableData variable_data)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_leanplum_variable_menu(variable_data);
		});
		menu.insert_into_menu(variable_data.LocalName);
		menu.insert_into_menu(variable_data.LeanplumName);
		// Raw values holding several lines or an array become several label lines, through
		// print_data.
		print_data(menu, variable_data.RawValue, "DashboardValue: ");

		// Looked up by the full name. When no runtime variable is found, only the dashboard lines
		// are shown.
		ABVariableBase variable = ABVariableBase.find(variable_data.LeanplumName);
		if (variable != null)
		{
			menu.insert_into_menu(SEPARATOR);

			if (variable is ABVariableString)
			{
				ABVariableString ab_var_string = variable as ABVariableString;
				menu.insert_into_menu(string.Format("Value: {0}{1}", ab_var_string.OverrideEnabled ? COLOR_ACTIVE : string.Empty, ab_var_string.Value.ToString()));
			}
			else if (variable is ABVariableBool)
			{
				ABVariableBool ab_bool = variable as ABVariableBool;
				menu.insert_into_menu(string.Format("Value: {0}{1}", ab_bool.OverrideEnabled ? COLOR_ACTIVE : string.Empty, ab_bool.Value.ToString()), delegate
				{
					refresh_menu();
				});
			}
			else if (variable is ABVariableInt)
			{
				ABVariableInt ab_int = variable as ABVariableInt;
				menu.insert_into_menu(string.Format("Value: {0}{1}", ab_int.OverrideEnabled ? COLOR_ACTIVE : string.Empty, ab_int.Value.ToString("N0")));
				menu.insert_into_menu("+1", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("+10", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("+1000", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("+100000", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-1", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-10", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-10000", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-1000000", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("[BB0000]Clear", delegate
				{
					refresh_menu();
				});
			}
			else if (variable is ABVariableFloat)
			{
				ABVariableFloat ab_float = variable as ABVariableFloat;
				menu.insert_into_menu(string.Format("Value: {0}{1}", ab_float.OverrideEnabled ? COLOR_ACTIVE : string.Empty, ab_float.Value.ToString("N0")));
				menu.insert_into_menu("+1.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("+10.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("+1000.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("+100000.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-1.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-10.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-10000.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("-1000000.0", delegate
				{
					refresh_menu();
				});
				menu.insert_into_menu("[BB0000]Clear", delegate
				{
					refresh_menu();
				});
			}
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Top-level A/B variable list, built from the cached grouping.
	/// </summary>
	private void on_leanplum_variables_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_leanplum_variables_menu);

		// The grouping is built once. Variables added to the source list later do not appear until
		// the component is recreated.
		if (m_ab_variables == null)
		{
			m_ab_variables = new Dictionary<string, List<ABTestManager.ABVariableData>>(100);
			List <ABTestManager.ABVariableData> all_ab_variable_data = ABTestManager.all_ab_variable_data;
			// Sorting by full name keeps each group's list in name order.
			all_ab_variable_data.Sort(delegate(ABTestManager.ABVariableData x, ABTestManager.ABVariableData y)
			{
				return x.LeanplumName.CompareTo(y.LeanplumName);
			});

			for (int i = 0; i < all_ab_variable_data.Count; ++i)
			{
				ABTestManager.ABVariableData variable_data = all_ab_variable_data[i];

				string variable_name = variable_data.LeanplumName;
				int index = variable_name.IndexOf('.');
				// The group key is the text before the first dot. A name with no dot, or starting
				// with a dot, keeps its full name as its own key.
				if (index > 0)
				{
					variable_name = variable_name.Substring(0, index);
				}

				List<ABTestManager.ABVariableData> list = null;
				// Creates the group list on first sight of a key; the indexer below then appends
				// to it.
				if (!m_ab_variables.TryGetValue(variable_name, out list))
				{
					m_ab_variables[variable_name] = new List<ABTestManager.ABVariableData>(5);
				}
				m_ab_variables[variable_name].Add(all_ab_variable_data[i]);
			}
		}

		foreach (KeyValuePair<string, List<ABTestManager.ABVariableData>> pair in m_ab_variables)
		{
			List<ABTestManager.ABVariableData> list = pair.Value;

			// A group of one links straight to the variable. Larger groups get a trailing "..."
			// and open the list menu.
			if (list.Count == 1)
			{
				menu.insert_into_menu(pair.Key, delegate
				{
					on_leanplum_variable_menu(list[0]);
				});
			}
			else
			{
				menu.insert_into_menu(pair.Key + "...", delegate
				{
					on_leanplum_list_menu(list);
				});
			}
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Coupon page, refreshing every second. An active coupon shows its countdown. Otherwise any
	/// level or usage limits are shown, then start options for each premium-currency product.
	/// </summary>
	private void on_product_coupon_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_product_coupon_menu, 1f);
		if (ProductCoupon.IsAvailable)
		{
			menu.insert_into_menu("Remaining: " + StringDefinitions.build_timer(ProductCoupon.SecondsRemaining, 2));
			menu.insert_into_menu("End in 5:00", delegate
			{
			});
			menu.insert_into_menu("End in 1:00", delegate
			{
			});
			menu.insert_into_menu("End now", delegate
			{
			});
		}
		else
		{
			if (Main.MetaGamePlayer.Level < ABVariables.COUPON_REQUIRED_LEVEL.Value)
			{
				menu.insert_into_menu("Required Level: " + ABVariables.COUPON_REQUIRED_LEVEL.Value.ToString("N0"));
			}
			// These limit lines are omitted while the remaining count is int.MaxValue.
			if (ProductCoupon.RemainingIAP != int.MaxValue)
			{
				menu.insert_into_menu("IAP: " + ProductCoupon.RemainingIAP.ToString("N0"));
			}
			if (ProductCoupon.RemainingRewardCrates != int.MaxValue)
			{
				menu.insert_into_menu("Reward Crates: " + ProductCoupon.RemainingRewardCrates.ToString("N0"));
			}

			// Both separators in this method stay distinct keys because insert_into_menu pads the
			// second with an extra dash.
			menu.insert_into_menu(SEPARATOR);
			menu.insert_into_menu("Start Now:");
			List<ProductIAPCurrencyPremium> products = MonoBehaviourSingleton<ProductManager>.Instance.get_vanilla_iap_currency_premium();
			for (int i = 0; i < products.Count; ++i)
			{
				ProductIAPCurrencyPremium product = products[i];
				menu.insert_into_menu("BOGO: " + product.DisplayName, delegate
				{
					ProductCoupon.start(product.ProductVariant, CouponType.BOGO, CouponSource.Debug);
					refresh_menu();
				});
			}

			menu.insert_into_menu(SEPARATOR);
			for (int i = 0; i < products.Count; ++i)
			{
				ProductIAPCurrencyPremium product = products[i];
				// Discount coupons are offered only for products priced above the lowest tier.
				// Every listed product gets a BOGO option.
				if (product.PriceTier > IAPPriceTier.USD_000)
				{
					menu.insert_into_menu("Discount: " + product.DisplayName, delegate
					{
						ProductCoupon.start(product.ProductVariant, CouponType.Discount, CouponSource.Debug);
						refresh_menu();
					});
				}
			}
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Resource hub; each entry opens the sub-menu for one resource type.
	/// </summary>
	private void on_resource_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_resource_menu);
		menu.insert_into_menu("Gems...", delegate
		{
			on_resource_sub_menu(PlayerResourceType.CurrencyPremium);
		});
		menu.insert_into_menu("Gold...", delegate
		{
			on_resource_sub_menu(PlayerResourceType.CurrencySoft);
		});
		menu.insert_into_menu("Trophies...", delegate
		{
			on_resource_sub_menu(PlayerResourceType.Trophy);
		});
		menu.insert_into_menu("XP...", delegate
		{
			on_resource_sub_menu(PlayerResourceType.XP);
		});
		menu.insert_into_menu("Reset All", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Fixed positive increments from 1 to 1,000,000, each passed through change_resource_amount.
	/// </summary>
	private void on_resource_add_menu(PlayerResourceType resource_type)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_resource_add_menu(resource_type);
		});

		string resource_name = StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[resource_type];
		menu.insert_into_menu(resource_name);
		menu.insert_into_menu("+1", delegate
		{
			change_resource_amount(resource_type, 1);
		});
		menu.insert_into_menu("+10", delegate
		{
			change_resource_amount(resource_type, 10);
		});
		menu.insert_into_menu("+100", delegate
		{
			change_resource_amount(resource_type, 100);
		});
		menu.insert_into_menu("+1,000", delegate
		{
			change_resource_amount(resource_type, 1000);
		});
		menu.insert_into_menu("+10,000", delegate
		{
			change_resource_amount(resource_type, 10000);
		});
		menu.insert_into_menu("+100,000", delegate
		{
			change_resource_amount(resource_type, 100000);
		});
		menu.insert_into_menu("+1,000,000", delegate
		{
			change_resource_amount(resource_type, 1000000);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows the resource's name and current amount with an Add link. Trophies also get Subtract,
	/// and XP also gets a Clear entry.
	/// </summary>
	private void on_resource_sub_menu(PlayerResourceType resource_type)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_resource_sub_menu(resource_type);
		});

		string resource_name = StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[resource_type];
		int amount = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(resource_type);
		menu.insert_into_menu(resource_name);
		menu.insert_into_menu(amount.ToString());
		menu.insert_into_menu("Add...", delegate
		{
			on_resource_add_menu(resource_type);
		});
		// Subtract is offered only for trophies.
		if (resource_type == PlayerResourceType.Trophy)
		{
			menu.insert_into_menu("Subtract...", delegate
			{
				on_resource_subtract_menu(resource_type);
			});
		}
		if (resource_type == PlayerResourceType.XP)
		{
			menu.insert_into_menu("[BB0000]Clear " + resource_name, delegate
			{
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Negative steps mirror the add menu; change_resource_amount removes the absolute value.
	/// </summary>
	private void on_resource_subtract_menu(PlayerResourceType resource_type)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_resource_subtract_menu(resource_type);
		});

		string resource_name = StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[resource_type];
		menu.insert_into_menu(resource_name);
		menu.insert_into_menu("-1", delegate
		{
			change_resource_amount(resource_type, -1);
		});
		menu.insert_into_menu("-10", delegate
		{
			change_resource_amount(resource_type, -10);
		});
		menu.insert_into_menu("-100", delegate
		{
			change_resource_amount(resource_type, -100);
		});
		menu.insert_into_menu("-1,000", delegate
		{
			change_resource_amount(resource_type, -1000);
		});
		menu.insert_into_menu("-10,000", delegate
		{
			change_resource_amount(resource_type, -10000);
		});
		menu.insert_into_menu("-100,000", delegate
		{
			change_resource_amount(resource_type, -100000);
		});
		menu.insert_into_menu("-1,000,000", delegate
		{
			change_resource_amount(resource_type, -1000000);
		});

		open_sub_menu(menu);
	}

	private void on_session_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_session_menu);
		menu.insert_into_menu("Session: " + Main.Session);
		menu.insert_into_menu("Add...", delegate
		{
			on_session_add_menu();
		});
		menu.insert_into_menu("Subtract...", delegate
		{
			on_session_subtract_menu();
		});
		menu.insert_into_menu("[BB0000]Clear", delegate
		{
		});

		open_sub_menu(menu);
	}

	private void on_session_add_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_session_add_menu);
		menu.insert_into_menu("Session: " + Main.Session);
		menu.insert_into_menu("+1", delegate
		{
		});
		menu.insert_into_menu("+10", delegate
		{
		});
		menu.insert_into_menu("+100", delegate
		{
		});
		menu.insert_into_menu("+1,000", delegate
		{
		});
		menu.insert_into_menu("+10,000", delegate
		{
		});

		open_sub_menu(menu);
	}

	private void on_session_subtract_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_session_subtract_menu);
		menu.insert_into_menu("Session: " + Main.Session);
		menu.insert_into_menu("-1", delegate
		{
		});
		menu.insert_into_menu("-10", delegate
		{
		});
		menu.insert_into_menu("-100", delegate
		{
		});
		menu.insert_into_menu("-1,000", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shop tools: card weight tables and the IAP receipt pages.
	/// </summary>
	private void on_shop_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_shop_menu);

		menu.insert_into_menu("Card Weights", on_shop_card_weights_menu);
		menu.insert_into_menu("Refresh Products", delegate
		{
		});
		menu.insert_into_menu("IAP...", on_iap_menu);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows server card weights grouped by formula, each with a header line. Until the data exists
	/// it shows "Loading" and returns.
	/// </summary>
	private void on_shop_card_weights_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_shop_card_weights_menu);

		// open_sub_menu runs before the early return so the placeholder is still shown with its
		// back entry.
		if (MonoBehaviourSingleton<ProductManager>.Instance.DebugCardWeights == null)
		{
			menu.insert_into_menu("Loading");
			open_sub_menu(menu);
			return;
		}

		foreach (KeyValuePair<string, Dictionary<string, object>> formula_to_cards in MonoBehaviourSingleton<ProductManager>.Instance.DebugCardWeights)
		{
			menu.insert_into_menu(string.Format("-- {0} --", formula_to_cards.Key));

			foreach (KeyValuePair<string, object> card in formula_to_cards.Value)
			{
				// Each weight key is a card base id, resolved to its definition for the label;
				// selecting it opens that card's formula values.
				CardDefinitionExteneralBase definition = Main.CardManager.get_definition_external(card.Key);
				menu.insert_into_menu(string.Format("[{0}] {1}: {2}", definition.BaseID, definition.DisplayName, card.Value), delegate
				{
					on_shop_card_formula_values_menu(card.Key);
				});
			}
		}

		menu.insert_into_menu("Refresh", delegate
		{
		});
		menu.insert_into_menu("Force Update", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists the formula variables stored for one card. It shows "Loading" while the data is absent
	/// and just the id when the card has no entry.
	/// </summary>
	private void on_shop_card_formula_values_menu(string card_base_id)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_shop_card_formula_values_menu(card_base_id);
		});

		if (MonoBehaviourSingleton<ProductManager>.Instance.DebugCardFormulaValues == null)
		{
			menu.insert_into_menu("Loading");
			open_sub_menu(menu);
			return;
		}

		menu.insert_into_menu(card_base_id);
		Dictionary<string, object> values = null;
		if(MonoBehaviourSingleton<ProductManager>.Instance.DebugCardFormulaValues.TryGetValue(card_base_id, out values))
		{
			foreach (KeyValuePair<string, object> variable_data in values)
			{
				menu.insert_into_menu(string.Format("{0}: {1}", variable_data.Key, variable_data.Value));
			}
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Receipt overview, refreshed every 0.1 seconds. The count adds pending, valid-unconsumed and
	/// invalid-unconsumed receipts.
	/// </summary>
	private void on_iap_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_iap_menu, 0.1f);

		int num_receipts = Singleton<IAPReceiptManager>.Instance.all_pending_receipts.Count() +
			Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts.Count() +
			Singleton<IAPReceiptManager>.Instance.all_invalid_unconsumed_receipts.Count();

		menu.insert_into_menu(string.Format("Receipts ({0})...", num_receipts), delegate
		{
			on_receipts_menu();
		});
		menu.insert_into_menu(string.Format("Timed Out Receipts ({0})...", PopupProcessing.TimedOutReceiptIDs.Length), delegate
		{
			on_timed_out_receipts_menu();
		});
		menu.insert_into_menu("Delete All Receipts", delegate
		{
			// Deletes every receipt id from the three collections, then rebuilds so the count
			// reads current.
			Singleton<IAPReceiptManager>.Instance.delete_receipts(get_all_receipts().Select(r => r.receipt_id));
			refresh_menu();
		});
		menu.insert_into_menu("Seconds Until Consume Retry: " + MonoBehaviourSingleton<ProductManager>.Instance.SecondsUntilConsumeRetry);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Steps a validation status through Valid, Invalid, Unchecked and back to Valid; any unlisted
	/// value also maps to Valid.
	/// </summary>
	private IAPReceiptValidator.ValidationStatus cycle_validation_status(IAPReceiptValidator.ValidationStatus status)
	{
		switch (status)
		{
			case IAPReceiptValidator.ValidationStatus.Valid:
				return IAPReceiptValidator.ValidationStatus.Invalid;
			case IAPReceiptValidator.ValidationStatus.Invalid:
				return IAPReceiptValidator.ValidationStatus.Unchecked;
			case IAPReceiptValidator.ValidationStatus.Unchecked:
			default:
				return IAPReceiptValidator.ValidationStatus.Valid;
		}
	}

	/// <summary>
	/// Steps a consume status through Consumed, Bad, Error, AlreadyConsumed and back to Consumed;
	/// any unlisted value also maps to Consumed.
	/// </summary>
	private IAPConsumeStatus cycle_consume_status(IAPConsumeStatus status)
	{
		switch(status)
		{
			case IAPConsumeStatus.Consumed:
				return IAPConsumeStatus.Bad;
			case IAPConsumeStatus.Bad:
				return IAPConsumeStatus.Error;
			case IAPConsumeStatus.Error:
				return IAPConsumeStatus.AlreadyConsumed;
			case IAPConsumeStatus.AlreadyConsumed:
			default:
				return IAPConsumeStatus.Consumed;
		}
	}

	/// <summary>
	/// Lists all receipts sorted by id, each as "(send count) id: validation status".
	/// </summary>
	private void on_receipts_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_receipts_menu, 0.1f);

		List<IAPReceipt> all_receipts = get_all_receipts();
		all_receipts.Sort(delegate(IAPReceipt r1, IAPReceipt r2) {
			return r1.receipt_id.CompareTo(r2.receipt_id);
		});

		foreach (IAPReceipt receipt in all_receipts)
		{
			menu.insert_into_menu(string.Format("({0}) {1}: {2}", receipt.send_count, receipt.receipt_id, receipt.validation_status));
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists timed-out receipt ids sorted with Array.Sort, as read-only lines.
	/// </summary>
	private void on_timed_out_receipts_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_timed_out_receipts_menu, 0.1f);

		string[] all_ids = PopupProcessing.TimedOutReceiptIDs;
		Array.Sort(all_ids);

		foreach (string receipt_id in all_ids)
		{
			menu.insert_into_menu(receipt_id);
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Builds a new list in a fixed order: pending, then valid unconsumed, then invalid unconsumed.
	/// Callers may sort it without touching the manager's collections.
	/// </summary>
	private List<IAPReceipt> get_all_receipts()
	{
		List<IAPReceipt> all_receipts = new List<IAPReceipt>();
		all_receipts.AddRange(Singleton<IAPReceiptManager>.Instance.all_pending_receipts);
		all_receipts.AddRange(Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts);
		all_receipts.AddRange(Singleton<IAPReceiptManager>.Instance.all_invalid_unconsumed_receipts);
		return all_receipts;
	}

	/// <summary>
	/// Starter pack page, refreshing every second. The conditions are checked in order and only the
	/// first match is shown: level too low, IAP already bought, pack available, no valid product.
	/// </summary>
	private void on_starter_pack_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_starter_pack_menu, 1f);
		if (Main.MetaGamePlayer.Level < ABVariables.STARTER_PACK_REQUIRED_LEVEL.Value)
		{
			menu.insert_into_menu("Required Level: " + ABVariables.STARTER_PACK_REQUIRED_LEVEL.Value);
		}
		else if (MonoBehaviourSingleton<ProductManager>.Instance.HasPurchasedProductIAP)
		{
			menu.insert_into_menu("Unavailable::HasPurchasedProductIAP");
		}
		else if (StarterPack.IsAvailable)
		{
			menu.insert_into_menu("Remaining: " + StringDefinitions.build_timer(StarterPack.SecondsRemaining, 2));
			menu.insert_into_menu("Cycle in 5:00", delegate
			{
			});
			menu.insert_into_menu("Cycle in 1:00", delegate
			{
			});
			menu.insert_into_menu("Cycle now", delegate
			{
			});

			menu.insert_into_menu(SEPARATOR);
			menu.insert_into_menu("Internal Interstitial:");
			DateTime time_show = Main.DEFAULT_DATE.AddSeconds(InternalInterstitialStarterPack.TimeCanShow).ToLocalTime();
			menu.insert_into_menu(string.Format("Auto Show: {0} {1}", time_show.ToShortDateString(), time_show.ToLongTimeString()));
			menu.insert_into_menu("Remaining:  " + StringDefinitions.build_timer(InternalInterstitialStarterPack.SecondsUntilCanShow, 2));
			menu.insert_into_menu("Ready in 5:00", delegate
			{
			});
			menu.insert_into_menu("Ready in 1:00", delegate
			{
			});
			menu.insert_into_menu("Ready now", delegate
			{
			});
		}
		else if(StarterPack.ProductVariant == ProductIAPCurrencyPremium.Variant.Invalid)
		{
			menu.insert_into_menu("No Valid Products");
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Player statistics. Reset GC Achievements appears only on iOS.
	/// </summary>
	private void on_statistics_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_statistics_menu);

		menu.insert_into_menu("Player Level: " + Main.MetaGamePlayer.Level);
		menu.insert_into_menu("Total Play Time: " + StringDefinitions.build_timer(Main.PlayTimeSeconds, 2));
		menu.insert_into_menu("Battles...", on_statistics_battle_menu);
		menu.insert_into_menu("Cards...", on_statistics_cards_menu);
		menu.insert_into_menu("Resources...", on_statistics_resources_menu);
		if (Platforms.IsiOS)
		{
			menu.insert_into_menu("Reset GC Achievements", GameCenterAchievementsAdapter.DEBUG_reset_all_achievements);
		}

		open_sub_menu(menu);
	}

	private void on_statistics_battle_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_statistics_battle_menu);

		menu.insert_into_menu(string.Format("Battles Won: {0}...", Main.PlayerRankingManager.BattlesWon), delegate
		{
			on_statistics_battle_stat_type_menu(BattleStatType.Win);
		});
		menu.insert_into_menu(string.Format("Battles Tied: {0}...", Main.PlayerRankingManager.BattlesTied), delegate
		{
			on_statistics_battle_stat_type_menu(BattleStatType.Tie);
		});
		menu.insert_into_menu(string.Format("Battles Lost: {0}...", Main.PlayerRankingManager.BattlesLost), delegate
		{
			on_statistics_battle_stat_type_menu(BattleStatType.Loss);
		});
		menu.insert_into_menu(string.Format("Battles Won This Lvl: {0}", Statistics.NumBattlesWonThisLevel));
		menu.insert_into_menu(string.Format("Battles Played This Lvl: {0}", Statistics.NumBattlesPlayedThisLevel));

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows one battle stat's value, refreshing every 0.5 seconds.
	/// </summary>
	private void on_statistics_battle_stat_type_menu(BattleStatType stat_type)
	{
		FunctionMenu menu = new FunctionMenu(delegate
		{
			on_statistics_battle_stat_type_menu(stat_type);
		}, 0.5f);

		menu.insert_into_menu(string.Format("{0}: {1}", stat_type, Main.PlayerRankingManager.get_battle_stat(stat_type)));
		menu.insert_into_menu("Reset", delegate
		{
		});
		menu.insert_into_menu("+1", delegate
		{
		});
		menu.insert_into_menu("+10", delegate
		{
		});

		open_sub_menu(menu);
	}

	private void on_statistics_cards_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_statistics_cards_menu);

		menu.insert_into_menu(string.Format("Cards Unlocked: {0}...", Main.CardManager.Inventory.Count));
		menu.insert_into_menu(string.Format("Cards Unlocked This Lvl: {0}...", Statistics.NumCardsUnlockedThisLevel));
		menu.insert_into_menu(string.Format("Cards Upgraded: {0}...", Statistics.NumCardsUpgraded));
		menu.insert_into_menu(string.Format("Cards Upgraded This Lvl: {0}...", Statistics.NumCardsUpgradedThisLevel));
		menu.insert_into_menu(string.Format("Starting Epic: {0}", Main.CardManager.StartingEpicID));

		open_sub_menu(menu);
	}

	private void on_statistics_resources_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_statistics_resources_menu);

		menu.insert_into_menu(string.Format("Gems Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.CurrencyPremium)));
		menu.insert_into_menu(string.Format("Gems Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencyPremium)));
		menu.insert_into_menu(string.Format("Gems Spent: {0}...", Statistics.get_num_spent(PlayerResourceType.CurrencyPremium)));
		menu.insert_into_menu(string.Format("Gems Spent This Lvl: {0}...", Statistics.get_num_spent_this_level(PlayerResourceType.CurrencyPremium)));
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu(string.Format("Gold Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.CurrencySoft)));
		menu.insert_into_menu(string.Format("Gold Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.CurrencySoft)));
		menu.insert_into_menu(string.Format("Gold Spent: {0}...", Statistics.get_num_spent(PlayerResourceType.CurrencySoft)));
		menu.insert_into_menu(string.Format("Gold Spent This Lvl: {0}...", Statistics.get_num_spent_this_level(PlayerResourceType.CurrencySoft)));
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu(string.Format("Trophies Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.Trophy)));
		menu.insert_into_menu(string.Format("Trophies Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.Trophy)));
		menu.insert_into_menu(SEPARATOR);
		menu.insert_into_menu(string.Format("XP Acquired: {0}...", Statistics.get_num_acquired(PlayerResourceType.XP)));
		menu.insert_into_menu(string.Format("XP Acquired This Lvl: {0}...", Statistics.get_num_acquired_this_level(PlayerResourceType.XP)));

		open_sub_menu(menu);
	}

	private void on_system_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_system_menu);
		menu.insert_into_menu("Clear Log File", delegate
		{
		});
		menu.insert_into_menu(string.Format("{0}Enable File Logger", FileLogger.IsEnabled ? COLOR_ACTIVE : string.Empty), delegate
		{
			FileLogger.IsEnabled = !FileLogger.IsEnabled;
		});
		menu.insert_into_menu("Errors and Warnings...", on_errors_and_warnings_menu);
		menu.insert_into_menu("IDs...", on_ids_menu);
		menu.insert_into_menu("Info...", on_info_menu);
		menu.insert_into_menu("Metrics...", on_metrics_menu);
		menu.insert_into_menu("Session...", on_session_menu);
		menu.insert_into_menu("Flush Now!", ResourceManager.flush);
		menu.insert_into_menu("Save", delegate
		{
			Main.save();
		});
		menu.insert_into_menu("Save Seed", delegate
		{
		});
		menu.insert_into_menu("Delete Data & Quit", delegate
		{
			DebugDataWipe.activate();
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Tutorial tools: the skip-button toggle, the top tutorial's class name, and per-tutorial Skip
	/// or Reset entries.
	/// </summary>
	private void on_tutorials_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_tutorials_menu);
		menu.insert_into_menu(string.Format("{0}Show Skip Buttons", m_show_skip_buttons ? COLOR_ACTIVE : string.Empty), toggle_tutorial_skip_buttons);
		TutorialBase tutorial = MonoBehaviourSingleton<TutorialManager>.Instance.debug_get_top_tutorial();
		menu.insert_into_menu(string.Format("Current: {0}", tutorial != null ? tutorial.ClassName : string.Empty));
		menu.insert_into_menu("Complete All Tutorials", delegate
		{
		});
		menu.insert_into_menu("Reset All Tutorials", delegate
		{
		});
		toggle_tutorial_menu_item<TutorialBattle01>(menu);
		toggle_tutorial_menu_item<TutorialBattle02>(menu);
		toggle_tutorial_menu_item<TutorialBattle03>(menu);

		open_sub_menu(menu);
	}

	/// <summary>
	/// Adds one entry for tutorial type T. It reads "Reset" when T is complete and "Skip"
	/// otherwise.
	/// </summary>
	private void toggle_tutorial_menu_item<T>(FunctionMenu menu) where T : TutorialBase
	{
		bool is_tutorial_complete = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<T>();
		menu.insert_into_menu(string.Format("{0} {1}", is_tutorial_complete ? "Reset" : "Skip", UIPrefabReferences.get_name<T>()), delegate
		{
		});
	}

	/// <summary>
	/// Flips the user toggle and applies it at once. The button is shown only when the toggle is on
	/// and some tutorial is active.
	/// </summary>
	private void toggle_tutorial_skip_buttons()
	{
		m_show_skip_buttons = !m_show_skip_buttons;
		NGUITools.SetActive(m_button_skip, m_show_skip_buttons && MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active());
	}

	/// <summary>
	/// UI tools. The reshow entries appear only when their screens have cached data to show again.
	/// </summary>
	private void on_ui_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_ui_menu);
		if (ScreenChestOpen.HasCachedData)
		{
			menu.insert_into_menu("Reshow Chest Open", delegate
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenChestOpen>().show(UIShowSource.Untracked);
			});
		}
		if (ScreenPlayerUpgrading.HasCachedData)
		{
			menu.insert_into_menu("Reshow Player Level Up", delegate
			{
				MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenPlayerUpgrading>().show(UIShowSource.Untracked);
			});
		}
		menu.insert_into_menu("Card Upgrade...", on_card_upgrade);
		menu.insert_into_menu("Change Debug Anchor", change_anchor);
		menu.insert_into_menu("Hide Widget", toggle_visibility);
		menu.insert_into_menu("Home Screen Debug: " + ScreenHome.ShouldShowDisplayDebug.ToString(), delegate
		{
			ScreenHome.ShouldShowDisplayDebug = !ScreenHome.ShouldShowDisplayDebug;
		});
		menu.insert_into_menu("Rate Us", delegate
		{
			show_popup<PopupRateUs>();
		});
		menu.insert_into_menu("Settings", delegate
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupSettings>().show();
		});
		menu.insert_into_menu("Tutorials...", on_tutorials_menu);
		menu.insert_into_menu("No Internet...", on_no_internet_menu);

		open_sub_menu(menu);
	}

	private void on_no_internet_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_no_internet_menu);
		menu.insert_into_menu("Show", delegate
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show(null, UIShowSource.Untracked);
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists inventory cards that are shown in the inventory, sorted by display name.
	/// </summary>
	private void on_card_upgrade()
	{
		FunctionMenu menu = new FunctionMenu(on_card_upgrade);

		List<CardInventory> all_cards = Main.CardManager.Inventory.Select(x => x.Value).Where(x => x.ShowInInventory).ToList();
		all_cards.Sort(delegate (CardInventory x, CardInventory y) {
			return x.Card.DisplayName.CompareTo(y.Card.DisplayName);
		});

		for (int i = 0; i < all_cards.Count; ++i)
		{
			CardInventory inventory = all_cards[i];
			menu.insert_into_menu(string.Format("[{0}] {1}", inventory.ID, inventory.Card.DisplayName), delegate
			{
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// VIP page, refreshing every second. The timer block and its closing separator appear only
	/// while time remains, and the premium-currency coefficient is shown as a percent.
	/// </summary>
	private void on_vip_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_vip_menu, 1f);
		menu.insert_into_menu("VIP Resource...", delegate
		{
			on_resource_sub_menu(PlayerResourceType.VIP);
		});
		menu.insert_into_menu(SEPARATOR);
		if (MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining > 0d)
		{
			DateTime local = Main.DEFAULT_DATE.AddSeconds(MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining).ToLocalTime();
			menu.insert_into_menu(string.Format("Time Ends: {0} {1}", local.ToShortDateString(), local.ToLongTimeString()));
			menu.insert_into_menu("Remaining: " + StringDefinitions.build_timer(MonoBehaviourSingleton<VIPManager>.Instance.SecondsRemaining, 2));
			menu.insert_into_menu("End in 5:00", delegate
			{
			});
			menu.insert_into_menu("End in 1:00", delegate
			{
			});
			menu.insert_into_menu("End now", delegate
			{
			});

			menu.insert_into_menu(SEPARATOR);
		}

		menu.insert_into_menu("Gems: " + StringDefinitions.build_percent(MonoBehaviourSingleton<VIPManager>.Instance.CoefficientCurrencyPremium, 0));
		menu.insert_into_menu("[BB0000]RESET", delegate
		{
		});

		open_sub_menu(menu);
	}

	/// <summary>
	/// Lists every environment, colouring the current one. Picking any entry, the current one
	/// included, wipes local data and quits through set_environment_and_quit.
	/// </summary>
	private void on_server_menu()
	{
		FunctionMenu menu = new FunctionMenu(on_server_menu);
		List<string> all_server = EnvironmentManager.EnvironmentNames;
		for (int i = 0; i < all_server.Count; ++i)
		{
			string name = all_server[i];
			bool is_current = name == EnvironmentManager.EnvironmentName;
			menu.insert_into_menu(string.Format("{0}{1}", is_current ? COLOR_ACTIVE : string.Empty, name), delegate
			{
				set_environment_and_quit(name);
			});
		}

		open_sub_menu(menu);
	}

	/// <summary>
	/// Shows a menu in the popup. add_to_stack is false when going back, and it is also cleared
	/// here when the menu is a rebuild of the one on top of the stack.
	/// </summary>
	private void open_sub_menu(FunctionMenu menu, bool add_to_stack = true)
	{
		// The list is closed first so the OnClick below reopens it from the new item list.
		m_popup_list.Close();

		// Matching Names means a rebuild of the shown menu: it is not pushed again and
		// m_function_index is kept, so an auto-refresh stays on the same page.
		if (m_menu_stack.Count > 0 && m_menu_stack.Peek().Name == menu.Name)
		{
			add_to_stack = false;
		}

		if (add_to_stack)
		{
			m_function_index = 0;
			m_menu_stack.Push(menu);
		}

		set_current_menu(menu);
		// Opens the popup with the items set_current_menu just prepared; the paging arrows are
		// placed after it is open.
		m_popup_list.OnClick();
		refresh_buttons();

		// The dropdown labels exist only once the list is open, so the repeaters are attached
		// after OnClick. Each label gets one that sends "OnPress" at the inspector-set rate after
		// the inspector-set delay.
		if (menu.CanClickRepeat && m_popup_list.DropDownList != null)
		{
			foreach (Transform label_transform in m_popup_list.DropDownList.transform)
			{
				OnClickRepeater repeater = label_transform.gameObject.AddComponent<OnClickRepeater>();
				repeater.Message = "OnPress";
				repeater.ClickRate = m_repeater_click_rate;
				repeater.Delay = m_repeater_delay;
			}
		}
	}

	/// <summary>
	/// Removes a readout and hides the label when none remain. Removing a function that is not
	/// registered changes nothing.
	/// </summary>
	private void remove_info_tracking(System.Func<string> info_func)
	{
		m_info_functions.Remove(info_func);

		if (m_info_functions.Count == 0)
		{
			NGUITools.SetActive(m_label_info, false);
		}
    }

	/// <summary>
	/// Shows or hides the paging arrows and places them next to the first entry and the last
	/// non-back entry of the open list, on the side facing away from the screen edge.
	/// </summary>
	private void refresh_buttons()
	{ 
		// With the list closed, both arrows are hidden and nothing is positioned.
		if(!m_popup_list.isOpen)
		{
			NGUITools.SetActive(m_button_up, false);
			NGUITools.SetActive(m_button_down, false);
			return;
		}

		// Up shows whenever the page does not start at the first key.
		NGUITools.SetActive(m_button_up, m_function_index > 0);
		// Down shows while keys remain past this page: 40 keys starting at index 25 gives 40 > 40,
		// which is false, so the arrow hides.
		NGUITools.SetActive(m_button_down, m_current_menu.FunctionDictionary.Keys.Count > m_function_index + MAX_NUM_ITEMS);

		// Reposition buttons based upon side of screen
		Vector3 button_offset = new Vector3((m_anchor_primary.side == UIAnchor.Side.BottomLeft ? m_popup_list.background_width : 0f) - 4f, 5f, 0f);

		// Arrows are placed at label positions first, then shifted locally by the offset: the
		// background width minus 4 on the BottomLeft side, or -4 otherwise, and 5 upward.
		m_button_up.transform.position = m_popup_list.get_label_position(0);
		m_button_down.transform.position = m_popup_list.get_label_position(m_popup_list.items.Count - 2); // Skips the "Go Back" button
		m_button_up.transform.localPosition += button_offset;
		m_button_down.transform.localPosition += button_offset;
		// The pivot follows the side so the arrows grow away from the list. The colliders are
		// resized afterwards to match the moved sprites.
		m_button_down.pivot = m_button_up.pivot = m_anchor_primary.side == UIAnchor.Side.BottomLeft ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight;
		m_button_up.ResizeCollider();
		m_button_down.ResizeCollider();
	}

	/// <summary>
	/// Rebuilds the shown menu by calling its populate delegate, which ends in open_sub_menu. It
	/// then stamps the time that Update uses for auto-refresh.
	/// </summary>
	private void refresh_menu()
	{
		if(m_current_menu == null)
		{
			return;
		}

		// Populate builds a new FunctionMenu, so all labels, including coloured toggles and
		// counts, are read fresh.
		m_current_menu.Populate();
		m_last_refresh_time = Time.time;
	}

	/// <summary>
	/// Keeps the info label inside the screen. On the TopRight side it shifts left by the
	/// background width plus the background's x offset; a width of 200 at x 10 gives -210.
	/// Otherwise it sits at 0.
	/// </summary>
	private void reposition_info()
	{
		m_label_info.transform.localPosition = new Vector3(m_anchor_secondary.side == UIAnchor.Side.TopRight ? -m_background_info.width - m_background_info.transform.localPosition.x : 0f, 0f, 0f);
	}

	/// <summary>
	/// Save data and prefs are wiped, then the chosen environment is set and saved, before
	/// quitting. If wiping throws, the app keeps running rather than quitting half-cleared.
	/// </summary>
	private void set_environment_and_quit(string name)
    {
        try
        {
            SaveSystem.delete_all("VelrerioSave");
            PlayerPrefs.DeleteAll();
            EnvironmentManager.debug_set_environment(name);
        }
        catch (System.Exception)
        {
            return;
        }

        Application.Quit();
    }

	/// <summary>
	/// Prints the data into a menu (a button in the submenu).
	/// </summary>
	/// <param name="menu">Menu.</param>
	/// <param name="raw_data">Raw data.</param>
	/// <param name="prefix">Prefix.</param>
	private void print_data(FunctionMenu menu, object raw_data, string prefix = "")
	{
		// A string is split on newlines, and each line becomes its own label. Identical lines
		// collapse into one, because insert_into_menu drops repeated keys.
		if (raw_data is string)
		{
			string raw_string = raw_data as string;
			// Only '\n' is a separator, so a '\r' before it stays at the end of that line's label.
			string[] all = raw_string.Split(new char[]{'\n'});
			for (int i = 0; i < all.Length; ++i)
			{
				menu.insert_into_menu(prefix + all[i]);
			}
		}
		else if (raw_data is object[])
		{
			object[] all = raw_data as object[];
			for (int i = 0; i < all.Length; ++i)
			{
				menu.insert_into_menu(prefix + all[i].ToString());
			}
		}
		else
		{
			menu.insert_into_menu(prefix + raw_data.ToString());
		}
	}

	/// <summary>
	/// Does nothing unless the battle screen is active. Otherwise it builds a reference for the
	/// card at the chosen level and closes the list.
	/// </summary>
	private void select_card(CardDefinitionExteneralBase card_definition, int level)
	{
		if (!MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenBattle>())
		{
			return;
		}

		CardReferenceBase new_card = Main.CardManager.get_card_reference(card_definition.BaseID, level);

		close_popup_list();
	}

	/// <summary>
	/// Installs the menu as current and fills the popup with the page starting at m_function_index.
	/// Sub-menus get the back entry, and the page limit drops to 14 real items.
	/// </summary>
	private void set_current_menu(FunctionMenu menu)
	{
		int max_num_menu_items = MAX_NUM_ITEMS;
		m_current_menu = menu;

		// The back entry is added to the dictionary itself, so it is the last key and is counted
		// by the paging checks. The root menu, recognised by its populate delegate, never gets it.
		if (!m_current_menu.FunctionDictionary.ContainsKey(BACK_SELECTION) && menu.Populate != (Action)create_main_menu)
		{
			m_current_menu.insert_into_menu(BACK_SELECTION, go_back_a_menu);
			// One slot is kept free so the back entry can be appended to pages that do not reach
			// the end of the keys.
			max_num_menu_items -= 1;
		}

		// The popup's items are replaced with a new list on every call.
		m_popup_list.items = new List<string>();

		List<string> all_keys = new List<string>(m_current_menu.FunctionDictionary.Keys);
		// Copies keys from the page start until the keys run out or the page is full; from index 0
		// in a fresh sub-menu of 30 keys that is keys 0 to 13.
		for (int i = m_function_index; i < all_keys.Count && m_popup_list.items.Count < max_num_menu_items; ++i)
		{
			m_popup_list.items.Add(all_keys[i]);
		}

		// Show back button at the bottom of the list when refreshing and also if we
		// are atop a top level menu such as achivements but not the initial debug menu
		if (m_popup_list.items.last() != BACK_SELECTION && menu.Populate != (Action)create_main_menu)
		{
			m_popup_list.items.Add(BACK_SELECTION);
		}
	}

	private void set_resource_amount(PlayerResourceType resource_type, int amount)
	{ 
		MonoBehaviourSingleton<PopupManager>.Instance.show_pending_popups();
	}

	/// <summary>
	/// Instantiates the card widget of every inventory-visible card under the UI manager, plus the
	/// world unit object for unit cards under the board manager. Each created object is destroyed
	/// at once.
	/// </summary>
	private void verify_card_assets()
	{
		foreach (KeyValuePair<string, CardDefinitionExteneralBase> card_definition_pair in Main.CardManager.DefinitionsExternal)
		{
			if (!card_definition_pair.Value.ShowInInventory)
			{
				continue;
			}

			ResourceID widget_resource_id = MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance.get_widget_resource_id(card_definition_pair.Value);
			// Only a non-null result is destroyed.
			WidgetCardBase widget_card = ResourceManager.create<WidgetCardBase>(widget_resource_id, MonoBehaviourSingleton<UIManager>.Instance.transform);
			if (widget_card != null)
			{
				Destroy(widget_card.gameObject);
			}

			// Only unit definitions have a world object, so other card types stop after the widget
			// check.
			CardDefinitionUnit unit_definition = card_definition_pair.Value as CardDefinitionUnit;
			if (unit_definition != null)
			{
				ResourceID world_object_unit_resource_id = ResourceRecords.Instance.get_resource_id("WorldObjects/Units/" + unit_definition.UnitResourceName);
				WorldObjectUnit world_object_unit = ResourceManager.create<WorldObjectUnit>(world_object_unit_resource_id, MonoBehaviourSingleton<BoardManager>.Instance.transform);
				if (world_object_unit != null)
				{
					Destroy(world_object_unit.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Shows the widget. While any tutorial is active only the skip button may appear, if the user
	/// toggle allows it, and the panel stays hidden; otherwise the panel shows and an open list is
	/// rebuilt.
	/// </summary>
	private void show_if_available()
	{
		refresh_buttons();
		if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			NGUITools.SetActive(m_button_skip, m_show_skip_buttons);
		}
		else
		{
			NGUITools.SetActive(m_panel, true);
			if (m_popup_list.isOpen)
			{
				refresh_menu();
			}
		}
	}

	/// <summary>
	/// Shows popup T untracked and closes the list. If the manager returns no popup, the list stays
	/// open.
	/// </summary>
	private void show_popup<T>() where T : PopupBase
	{
		PopupBase popup = MonoBehaviourSingleton<PopupManager>.Instance.get<T>();
		if (popup != null)
		{
			popup.show(UIShowSource.Untracked);
			close_popup_list();
		}
	}

	/// <summary>
	/// Turns the widget's GameObject off and on again in the same call, which runs OnDisable and
	/// OnEnable on its components. It then rebuilds an open list. It does nothing when the object
	/// is inactive.
	/// </summary>
	private void toggle_game_object()
	{
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			gameObject.SetActive(true);
			if (m_popup_list.isOpen)
			{
				refresh_menu();
			}
		}
	}

	/// <summary>
	/// The readout's presence in m_info_functions is itself the toggle state.
	/// </summary>
	private void toggle_date_time_info()
    {
		if(m_info_functions.Contains(get_date_time_info))
		{
			remove_info_tracking(get_date_time_info);
		}
		else
		{
			add_info_tracking(get_date_time_info);
        }
	}

    /// <summary>
    /// The counter component itself holds the state here. Turning on adds it and registers the
    /// current, average and lowest readouts; turning off unregisters all three and destroys it.
    /// </summary>
    private void toggle_fps_info()
    {
        if (m_fps_counter == null)
        {
			m_fps_counter = gameObject.AddComponent<FPSCounter>();
			add_info_tracking(get_fps_info);
            add_info_tracking(get_average_fps_info);
			add_info_tracking(get_lowest_fps_info);
        }
        else
        {
			remove_info_tracking(get_fps_info);
			remove_info_tracking(get_average_fps_info);
			remove_info_tracking(get_lowest_fps_info);
            // After Destroy takes effect, Unity's overloaded == reports the field as null, so the
            // next toggle adds a new counter.
            Destroy(m_fps_counter);
        }
    }

    /// <summary>
    /// Placement and status lines are toggled together, with the placement readout used as the
    /// state for both.
    /// </summary>
    private void toggle_interstitial_info()
    {
		if (m_info_functions.Contains(get_interstitial_placement_info))
        {
			remove_info_tracking(get_interstitial_placement_info);
			remove_info_tracking(get_interstitial_status_info);
        }
        else
        {
			add_info_tracking(get_interstitial_placement_info);
			add_info_tracking(get_interstitial_status_info);
        }
    }

    private void toggle_battle_ping_info()
    {
        if(m_info_functions.Contains(get_battle_ping_info))
        {
			remove_info_tracking(get_battle_ping_info);
        }
        else
        {
			add_info_tracking(get_battle_ping_info);
        }
    }
	#endregion

	#region Events

	/// <summary>
	/// On screen resize the GameObject is cycled off and on, and an open list is rebuilt.
	/// </summary>
	private void on_screen_resize_listener()
	{
		toggle_game_object();
	}

	/// <summary>
	/// Stores the newest ping sample for the battle ping readout.
	/// </summary>
	private void on_socket_ping_listener(PingInfo ping_info)
	{
		m_last_socket_ping_info = ping_info;
	}

	/// <summary>
	/// Closes an open list and hides its arrows whenever any popup shows.
	/// </summary>
	private void on_popup_show_listener(PopupBase popup)
	{
		if (m_popup_list.isOpen)
		{
			m_popup_list.Close();
			refresh_buttons();
		}
	}

	/// <summary>
	/// A showing tutorial closes the list and shows the skip button if the user toggle allows it.
	/// </summary>
	private void on_tutorial_show_listener(TutorialBase tutorial)
	{
		if (m_popup_list.isOpen)
		{
			m_popup_list.Close();
		}

		NGUITools.SetActive(m_button_skip, m_show_skip_buttons);
	}

	private void on_tutorial_dismiss_listener(TutorialBase tutorial)
	{
		NGUITools.SetActive(m_button_skip, false);
	}

	/// <summary>
	/// One-shot handler. It unsubscribes first, then skips and dismisses the waiting tutorial
	/// battle, and clears the field so on_skip_click accepts a new skip.
	/// </summary>
	private void on_skip_tutorial_battle_rewards_listener(BattleRewards rewards)
	{
		BattleManager.on_battle_rewards_available_event -= on_skip_tutorial_battle_rewards_listener;
		if (m_skip_tutorial_battle != null)
		{
			MonoBehaviourSingleton<TutorialManager>.Instance.skip_tutorial(m_skip_tutorial_battle);
			m_skip_tutorial_battle.dismiss();
			// Clearing the field lets on_skip_click start a new skip.
			m_skip_tutorial_battle = null;
		}
	}
	#endregion

	#region MonoBehaviour Methods

	/// <summary>
	/// Runs every frame: it first refreshes the info label, then, only while the list is open,
	/// handles scroll-wheel paging or the timed rebuild.
	/// </summary>
	private void Update()
    {
		// The readouts are called in registration order and joined with newlines. The label is
		// repositioned because its width can change as the text changes.
		if (m_label_info.gameObject.activeSelf && m_info_functions.Count > 0)
        {
			string function_invokes = m_info_functions[0]();
			for (int i = 1; i < m_info_functions.Count; ++i)
			{
				function_invokes += "\n" + m_info_functions[i]();
			}
			m_label_info.text = function_invokes;
			reposition_info();
		}

        // Nothing below runs while the list is closed, so auto-refresh pauses until it reopens.
        if (!m_popup_list.isOpen)
        {
            return;
        }

        // Upward scroll pages back and downward pages forward. Paging already rebuilds, so the
        // timed refresh is skipped on frames with scroll input.
        float axis = Input.GetAxis("Mouse ScrollWheel");
        if (axis > 0)
        {
            on_up_click();
        }
        else if (axis < 0)
        {
            on_down_click();
        }
		else if (m_current_menu.AutoRefreshInterval > 0f && (Time.time - m_last_refresh_time) >= m_current_menu.AutoRefreshInterval)
		{
			// Timed rebuild: with an interval of 0.5 and the last refresh at 10.2, a frame at 10.7
			// rebuilds.
			refresh_menu();
		}
    }

	#endregion
}
