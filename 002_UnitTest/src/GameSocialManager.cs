/*
 * Picks the platform's social service and sends its login results out through one shared pair of
 * events. Game Center is used on iOS, Google Play Games on other platforms except Amazon, where
 * setup and login do nothing. setup must run before login so the listeners are attached when
 * results arrive.
 */
using System;
using UnityEngine;

public static class GameSocialManager
{
    static GameSocialManager()
    {

    }

    public static event Action on_login_complete_event;
    public static event Action on_login_failed_event;

    public static bool IsLoggedIn
    {
        get { return Platforms.IsiOS ? GCGameCenterManager.IsLoggedIn : GCGooglePlayGamesManager.Instance.IsLoggedIn; }
    }

    /// <summary>
    /// silent only reaches the Google Play Games login; the Game Center login takes no such option.
    /// </summary>
    public static void login(bool silent = true)
    {
        if (Platforms.IsiOS)
        {
            GCGameCenterManager.login();
        }
        else if (!Platforms.IsAmazon)
        {
            GCGooglePlayGamesManager.Instance.login(silent);
        }
    }
    
    public static void setup()
    {
        if (Platforms.IsiOS)
        {
            GCGameCenterManager.on_login_complete_event += on_game_center_login_complete_listener;
            GCGameCenterManager.on_login_failed_event += on_game_center_login_failed_listener;
            // Both services are initialized with false inside the Unity editor and true elsewhere.
            GCGameCenterManager.initialize(!Application.isEditor);
        }
        else if (!Platforms.IsAmazon)
        {
            GCGooglePlayGamesManager.on_login_complete_event += on_google_play_games_login_complete_listener;
            GCGooglePlayGamesManager.on_login_failed_event += on_google_play_games_login_failed_listener;
            GCGooglePlayGamesManager.Instance.initialize(!Application.isEditor, false, false);
        }
    }

    /// <summary>
    /// Each service has its own listener pair, but both raise the same events, so subscribers need
    /// not know the platform.
    /// </summary>
    private static void on_game_center_login_complete_listener()
    {
        if (on_login_complete_event != null)
        {
            on_login_complete_event();
        }
    }

    private static void on_game_center_login_failed_listener()
    {
        if (on_login_failed_event != null)
        {
            on_login_failed_event();
        }
    }

    private static void on_google_play_games_login_complete_listener()
    {
        if (on_login_complete_event != null)
        {
            on_login_complete_event();
        }
    }

    private static void on_google_play_games_login_failed_listener()
    {
        if (on_login_failed_event != null)
        {
            on_login_failed_event();
        }
    }

}
