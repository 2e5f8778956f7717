/*
 * Builds one arena description from a server dictionary: the nested "info" object supplies id,
 * name, trophy range and resource paths, while "locked" and the optional "cards" map set the lock
 * state and per-card lock states. All parsing happens in the constructor, and the properties are
 * read-only afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Defines an arena ID to its associated server data key.
/// </summary>
public class Arena
{
    public Arena(Dictionary<string, object> data)
    {
        if (data == null || !data.contains_all_keys(new string[]{
            KEY_INFO,
            KEY_LOCKED
        }))
        {
            // Without both top-level keys the constructor stops here, leaving every property at
            // its default, including a null ArenaCards.
            return;
        }

        IDictionary arena_info;
        if (data.try_get_object(KEY_INFO, out arena_info, false))
        {
            // If info lacks any listed key, id, name, paths and trophy range stay at their
            // defaults, but Locked and the cards are still read below.
            if (arena_info.contains_all_keys(new string[] {
                    KEY_ARENA_RESOURCE_NAME,
                    KEY_ARENA_PREVIEW_RESOURCE_NAME,
                    KEY_NAME,
                    KEY_TROPHIES_START,
                    KEY_TROPHIES_END
            }))
            {
                ID = Convert.ToInt32(arena_info[KEY_ARENA_ID]);
                // Paths join a folder constant and the server name, e.g. the name "forest" gives
                // "WorldObjects/Arenas/forest".
                ArenaPreviewResourcePath = RESOURCE_PATH_ARENA_PREVIEW + arena_info[KEY_ARENA_PREVIEW_RESOURCE_NAME];
                ArenaResourcePath = RESOURCE_PATH_ARENA + arena_info[KEY_ARENA_RESOURCE_NAME];
                Name = arena_info[KEY_NAME] as string;

                // A positive id uses numbered texts, e.g. id 3 formats PHRASE_ARENA_COUNT with 3;
                // an id of 0 or below falls back to the arena name for both strings.
                if (ID > 0)
                {
                    DescriptionCardLocked = Localization.Format("DESCRIPTION_CARD_LOCKED_LEVEL", ID);
                    DisplayArenaLevel = Localization.Format("PHRASE_ARENA_COUNT", ID);
                }
                else
                {
                    DescriptionCardLocked = Localization.Format("DESCRIPTION_CARD_LOCKED_NAME", Name);
                    DisplayArenaLevel = Name;
                }

                TrophyRangeEnd = Convert.ToInt32(arena_info[KEY_TROPHIES_END]);
                TrophyRangeStart = Convert.ToInt32(arena_info[KEY_TROPHIES_START]);
            }
        }
        else
        {
            // An info value that is not a dictionary ends parsing before Locked and ArenaCards are
            // set.
            return;
        }

        Locked = Convert.ToBoolean(data[KEY_LOCKED]);
        ArenaCards = new Dictionary<string, CardLockState>();

        if (data.ContainsKey(KEY_CARDS))
        {
            Dictionary<string, object> arena_cards;
            if (!data.try_get_object(KEY_CARDS, out arena_cards, false))
            {
                // A cards value that is not a dictionary leaves ArenaCards empty rather than null.
                return;
            }

            foreach (var card in arena_cards)
            {
                // Each value is converted to int and cast directly to CardLockState with no range
                // check.
                ArenaCards[card.Key] = (CardLockState) Convert.ToInt32(card.Value);
            }
        }
    }

    public Dictionary<string, CardLockState> ArenaCards { get; private set; }
    public int ID { get; private set; }
    public bool Locked { get; private set; }
    public string Name { get; private set; }

    public string ArenaPreviewResourcePath { get; private set; }
    public string ArenaResourcePath { get; private set; }

    public string DescriptionCardLocked { get; private set; }
    public string DisplayArenaLevel { get; private set; }

    public int TrophyRangeEnd { get; private set; }
    public int TrophyRangeStart { get; private set; }

    // Lookup path for Arena resource folder.
    public const string RESOURCE_PATH_ARENA = "WorldObjects/Arenas/";
    public const string RESOURCE_PATH_ARENA_PREVIEW = "UI/Widgets/Arenas/";

    // SERVER DATA KEYS
    private const string KEY_ARENA_ID = "arena_id";
    private const string KEY_ARENA_PREVIEW_RESOURCE_NAME = "arena_preview_resource_name";
    private const string KEY_ARENA_RESOURCE_NAME = "arena_resource_name";
    private const string KEY_CARDS = "cards";
    private const string KEY_INFO = "info";
    private const string KEY_LOCKED = "locked";
    private const string KEY_NAME = "name";
    private const string KEY_TROPHIES_END = "trophies_end";
    private const string KEY_TROPHIES_START = "trophies_start";
}
