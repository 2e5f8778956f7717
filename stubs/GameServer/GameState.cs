// Stand-in for the game's servers: the state the server stand-in keeps (accounts, one player each,
// clans, store receipts), saved as JSON in the data folder when one is set.
using System.Collections.Generic;

namespace GameServer
{
	internal sealed class ServerState
	{
		public int NextAccountNumber = 1;
		public List<Account> Accounts = new List<Account>();
		/// <summary>vendor_id to gc_id of the account last signed in on that device.</summary>
		public Dictionary<string, string> Devices = new Dictionary<string, string>();
		public Dictionary<string, Receipt> Receipts = new Dictionary<string, Receipt>();
		public int NextClanNumber = 1;
		public List<ClanState> Clans = new List<ClanState>();
	}

	internal sealed class Account
	{
		public string GcId;
		public string Username;
		public string PasswordHash;
		public string PlayerName;
		/// <summary>The player's tag without a leading '#' (the client shows one).</summary>
		public string PlayerTag;
		/// <summary>Country or region id of the countries list; the local leaderboards rank the players and clans of this one.</summary>
		public string Country;
		public string SessionToken;
		/// <summary>Linked sign-in services: id key (facebook_id, gpgs_id, ...) to the service's user id.</summary>
		public Dictionary<string, string> ServiceIds = new Dictionary<string, string>();
		public PlayerState Player;
	}

	internal sealed class PlayerState
	{
		public long Soft;
		public long Gems;
		public int Level = 1;
		public long Xp;
		public long Trophies;
		public int MaxArena;
		public int BattlesWon;
		public int BattlesLost;
		public int BattlesTied;
		public int TrueSkill;
		public int WinStreak;
		public int CardsUpgraded;
		public int ChestsOpened;
		public Dictionary<string, OwnedCard> Cards = new Dictionary<string, OwnedCard>();
		/// <summary>Card ids of each deck; levels come from Cards when a deck is sent.</summary>
		public List<List<string>> Decks = new List<List<string>>();
		public int ActiveDeck;
		public List<ChestState> FreeChests = new List<ChestState>();
		public ChestState Quest;
		public Dictionary<string, bool> Ftue = new Dictionary<string, bool>();
		public Dictionary<string, AchievementState> Achievements = new Dictionary<string, AchievementState>();
		public bool CardsFlipped;
		public long ShopDay = -1;
		public List<ShopCard> ShopCards = new List<ShopCard>();
		/// <summary>Ranked chest slots: null where a slot is free.</summary>
		public List<ChestState> RankedChests = new List<ChestState>();
		/// <summary>Premium currency and chests given outside the game, until the client consumes them.</summary>
		public List<PendingItem> Pending = new List<PendingItem>();
		/// <summary>Finished ranked and training battles, oldest first.</summary>
		public List<BattleRecord> History = new List<BattleRecord>();
	}

	internal sealed class OwnedCard
	{
		public int Level = 1;
		public long Amount;
	}

	internal sealed class ChestState
	{
		public string ChestId;
		public string Type;
		public string Category;
		public int Arena;
		/// <summary>Unix seconds when the chest opens; -1 while no timer runs.</summary>
		public long DisplayAt = -1;
		/// <summary>The battle a ranked chest was won in.</summary>
		public string BattleToken;
		public List<ObjectiveState> Objectives;
	}

	internal sealed class ObjectiveState
	{
		public string Name;
		public string Type;
		public long Current;
		public long Target;
	}

	internal sealed class AchievementState
	{
		public bool Claimed;
		public double Posted;
	}

	internal sealed class ShopCard
	{
		public string CardId;
		public long Inventory;
		public long StartingInventory;
	}

	internal sealed class Receipt
	{
		public string GcId;
		public string Sku;
		public bool Valid;
		public bool Consumed;
	}

	internal sealed class PendingItem
	{
		public string Id;
		/// <summary>"currency" or "chest".</summary>
		public string Kind;
		/// <summary>Currency server id (gems, soft) or chest type.</summary>
		public string Type;
		public long Amount;
		public bool Consumed;
	}

	internal sealed class BattleRecord
	{
		public int Id;
		public string BattleToken;
		public bool Training;
		public int Result;
		public long Ended;
		public long Trophies;
		public long TrophyDelta;
		public int Tower;
		public string Cards;
		public string OpponentName;
		public long OpponentTrophies;
		public int OpponentTower;
		public string OpponentCards;
	}

	internal sealed class ClanState
	{
		public int Id;
		/// <summary>The clan's tag without a leading '#'.</summary>
		public string Tag;
		public string Name;
		public string Description;
		public string Icon;
		/// <summary>Open, Invite or Closed (ClanManager.CLAN_TYPE_*); only open clans take members who join.</summary>
		public string Type;
		public long RequiredTrophies;
		public string Location;
		/// <summary>Members in joining order; the first is the leader.</summary>
		public List<string> Members = new List<string>();
	}
}
