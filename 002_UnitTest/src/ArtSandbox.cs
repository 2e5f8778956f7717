/*
 * Sets up an editor sandbox scene. Awake registers this object as the ArtSandbox singleton. Start
 * then sets the main camera, loads the language and sets up the world object, board, sound, visual
 * effects and UI singletons. Last, it creates and sets up its own unit and battle action managers.
 * IsInitialized is raised only after all of that and is cleared again in OnDestroy.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ArtSandbox : MonoBehaviourSingleton<ArtSandbox>
{
    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// Both managers are null until Start runs, so callers should check IsInitialized first.
    /// </summary>
    public BattleActionManager ActionManager { get; private set; }
    public UnitManager UnitManager { get; private set; }

    //--------------------------------------------------------
    [Conditional("UNITY_EDITOR")]
    private void Start()
    {
        Main.Camera = Camera.main;
        UIManager.load_language();

        MonoBehaviourSingleton<WorldObjectManager>.Instance.setup();
        MonoBehaviourSingleton<BoardManager>.Instance.setup();
        MonoBehaviourSingleton<SoundManager>.Instance.setup();
        MonoBehaviourSingleton<VisualEffectsManager>.Instance.setup();
        MonoBehaviourSingleton<UIManager>.Instance.setup();

        UnitManager = new UnitManager();
        UnitManager.setup();
        ActionManager = new BattleActionManager();
        ActionManager.setup();

        // Raised last, so a true value means every setup call above has returned.
        IsInitialized = true;
    }

    private void Awake()
    {
        MonoBehaviourSingleton<ArtSandbox>.Instance = this;
    }

    private void OnDestroy()
    {
        IsInitialized = false;
    }
}
