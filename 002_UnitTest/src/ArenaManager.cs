/*
 * Loads arena definitions from the server and shows the matching arena world object during
 * battles. load sends one request while the manager is not set up; on_get_arenas_info_result fills
 * Arenas, marks the manager set up and raises on_loaded_event with success or failure. Battle and
 * screen events registered in setup drive show_arena and dismiss_arena, which share
 * m_current_arena and m_transform. Awake must run before setup and load so that Arenas exists, and
 * setup must run before an arena is shown so the spawned object gets a parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Arena data manager.
/// </summary>
public class ArenaManager : MonoBehaviourSingleton<ArenaManager>, IServerDataManager
{
    //*************************************************************************
    // Events.
    //*************************************************************************
    public event Action<IServerDataManager, bool> on_loaded_event;

    //*************************************************************************
    // Properties.
    //*************************************************************************
    public List<Arena> Arenas { get; set; }

    public bool IsSetup
    {
        get; private set;
    }

    //*************************************************************************
    public bool IsReadyToLoad 
    { 
        // Always true, so load only checks IsSetup.
        get { return true; } 
    }

    public WorldObjectArena CurrentArena
    {
        get { return m_current_arena; }
    }

    //*************************************************************************
    // Public Functions.
    //*************************************************************************
    public void load()
    {
        if (!IsSetup && IsReadyToLoad)
        {
            // Sends no payload; until on_get_arenas_info_result sets IsSetup, each repeat call
            // sends another request.
            RESTfulServerCallManager.send(RESTfulActionType.ArenasGetArenasInfo, null, on_get_arenas_info_result);
        }
    }

    //*************************************************************************
    public void setup()
    {
        if (IsSetup)
        {
            return;
        }

        add_listeners();
        // IsSetup stays false here; only a successful server response sets it, which is what lets
        // load proceed.
        IsSetup = false;
        m_transform = transform;
    }

    //*************************************************************************
    public void shutdown()
    {
        remove_listeners();
        IsSetup = false;
        // Clears the definitions so a later load rebuilds the list from scratch.
        Arenas.Clear();
        dismiss_arena();
    }

    #region Private Functions
    //*************************************************************************
    private void add_listeners()
    {
        Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
        Battle.on_battle_quit_event += on_battle_quit_listener;

        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
    }

    //*************************************************************************
    private void remove_listeners()
    {
        Battle.on_battle_init_complete_event -= on_battle_init_complete_listener;
        Battle.on_battle_quit_event -= on_battle_quit_listener;

        ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
        ScreenBase.on_screen_show_event -= on_screen_show_listener;
    }

    //*************************************************************************
    private void show_arena(int arena_id)
    {
        if (arena_id != m_current_arena_id)
        {
            dismiss_arena();
        }

        // Looks up the descriptor by id; an unknown id or an unregistered resource path leaves no
        // arena shown.
        var descr = Arenas.FirstOrDefault(x => x.ID == arena_id);
        if (descr == null)
        {
            return;
        }

        ResourceID resource_id = ResourceRecords.Instance.get_resource_id(descr.ArenaResourcePath);
        if (resource_id == null)
        {
            return;
        }

        // Spawned under the manager's transform and activated explicitly; the reference is kept so
        // dismiss_arena can return it to the pool.
        m_current_arena = ResourceManager.create<WorldObjectArena>(resource_id, m_transform, true);
        m_current_arena.gameObject.SetActive(true);
    }

    //*************************************************************************
    private void dismiss_arena()
    {
        if (m_current_arena != null)
        {
            m_current_arena.return_to_pool();
            m_current_arena = null;
        }

        // -1 marks that no arena id is tracked.
        m_current_arena_id = -1;
    }

    //*************************************************************************
    // Callbacks.
    //*************************************************************************
    private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
    {
        show_arena(battle.ArenaID);
    }

    //*************************************************************************
    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        dismiss_arena();
    }

    //*************************************************************************
    private void on_screen_show_listener(ScreenBase screen)
    {
        var battle_outro_screen = screen as ScreenBattleOutro;
        // Shows the arena for the outro only when none is present, e.g. after a battle quit
        // dismissed it; a negative ArenaID is ignored.
        if (battle_outro_screen != null
            && m_current_arena == null
            && battle_outro_screen.Rewards != null
            && battle_outro_screen.Rewards.ArenaID >= 0)
        {
            show_arena(battle_outro_screen.Rewards.ArenaID);
        }
    }

    //*************************************************************************
    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        var battle_outro_screen = screen as ScreenBattleOutro;
        // Closing the battle outro screen removes the arena; other screens are ignored.
        if (battle_outro_screen != null)
        {
            dismiss_arena();
        }
    }

    //*************************************************************************
    private void setup_arena_definitions(Dictionary<string, System.Object> data)
    {
        // Entries are appended, not replaced; an entry that is not a dictionary reaches Arena as
        // null and yields an arena with default values.
        IList arenas = data[KEY_ARENAS] as IList;

        foreach (System.Object arena_data in arenas)
        {
            Arenas.Add(new Arena(arena_data as Dictionary<string, System.Object>));
        }
    }

    //*************************************************************************
    // Initialization.
    //*************************************************************************
    private void Awake()
    {
        // Make this a singleton.
        MonoBehaviourSingleton<ArenaManager>.Instance = this;
        // Created here so Arenas is not null when setup, load or shutdown run.
        Arenas = new List<Arena>();
    }

    //*************************************************************************
    // Callbacks.
    //*************************************************************************
    private void on_get_arenas_info_result(System.Object obj)
    {
        RESTfulServerCallBase call = obj as RESTfulServerCallBase;

        // On a rejected response, listeners get false, and Arenas and IsSetup stay as they were.
        if (!RESTfulServerCallManager.validate_response(call, KEY_ARENAS))
        {
            if (on_loaded_event != null)
            {
                on_loaded_event(this, false);
            }

            return;
        }

        setup_arena_definitions(call.ResponseData);
        // Set only after the definitions are added, so listeners receiving true can read Arenas at
        // once.
        IsSetup = true;

        if (on_loaded_event != null)
        {
            on_loaded_event(this, true);
        }
    }
    #endregion

    private const string KEY_ARENAS = "arenas";

    // Current Arena world object for background asset.
    private WorldObjectArena m_current_arena;
    private Transform m_transform;
    private int m_current_arena_id = -1;
}
