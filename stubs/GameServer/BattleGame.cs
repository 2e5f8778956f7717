// Stand-in for the game's battle server: one battle's rules (a board of tiles with two towers, units
// deployed from a hand, mana per round, moves, attacks, a bot opponent; in ranked battles the opening
// mulligan and the turn timer; in tutorial battles the tutorial's script) computed from the player's
// deck and level, answered in the event shapes the client's Battle, BattleTutorial, BattlePlayer and
// UnitBase parse. Rule values: Data/battle.json; card values: Data/definitions.json; tutorial scripts:
// Data/tutorials.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal sealed class BattleCard
	{
		public string Id;
		public int Level;
		public string LevelId { get { return Id + "_L" + Level; } }
	}

	internal sealed class BattleSide
	{
		public string Id, Name;
		public bool Left, IsBot, HasCoin;
		public long Trophies;
		public int Mana, ManaBonus, TowerAttacks, CoinHp, TowerHpStart;
		public BattleCard Tower;
		public List<BattleCard> Hand = new List<BattleCard>();
		public List<BattleCard> Pile = new List<BattleCard>();

		public BattleSide clone()
		{
			BattleSide copy = (BattleSide)MemberwiseClone();
			copy.Hand = new List<BattleCard>(Hand);
			copy.Pile = new List<BattleCard>(Pile);
			return copy;
		}
	}

	internal sealed class BattleUnit
	{
		public int Id, Level, Position, Hp, MaxHp, AttackRange, MoveRange, MoveCount, AttackCount, DamageTower, DamageTroop;
		public string CardId, Owner;
		public bool IsTower;

		public BattleUnit clone()
		{
			return (BattleUnit)MemberwiseClone();
		}
	}

	/// <summary>
	/// One battle: Sides[0] is the player who connects, Sides[1] the bot. Messages for the player
	/// collect in Outbox as (event name, envelope).
	/// </summary>
	internal sealed class BattleGame
	{
		private const int UNIT_TYPE_UNIT = 2;
		private const int UNIT_TYPE_TOWER = 3;
		/// <summary>How long a timed-out turn waits for the client's debugTimeoutResume before it is passed anyway.</summary>
		private const int RESUME_WAIT_MS = 10000;
		private static JsonObject s_rules;
		private static JsonObject s_tutorials;

		public BattleSide[] Sides;
		public List<BattleUnit> Units = new List<BattleUnit>();
		public int Arena;
		public bool Training;
		public bool Tutorial;
		public int Round;
		public int Active;
		public int First;
		public int Version = 1;
		public bool Over;
		public bool Tie;
		public string WinnerId;
		public long Started;
		public List<KeyValuePair<string, JsonObject>> Outbox = new List<KeyValuePair<string, JsonObject>>();
		private int m_next_unit_id = 1;
		private int m_next_event_id = 1;
		private JsonArray m_events = new JsonArray();
		private Random m_random;
		/// <summary>The first turn has begun (on the player's playerReady, in ranked battles after the mulligan).</summary>
		private bool m_started;
		/// <summary>Ranked battles only: the player's opening mulligan is still open (until handMulligan or its time).</summary>
		private bool m_mulligan;
		private long m_mulligan_until;
		/// <summary>Ranked battles only: when the active turn runs out (0: no timer).</summary>
		private long m_turn_until;
		/// <summary>turn_timeout was sent; the turn passes on the client's debugTimeoutResume (or after RESUME_WAIT_MS).</summary>
		private bool m_timed_out;
		private long m_resume_until;
		/// <summary>Tutorial battles: the script's steps, the next one, and what it waits for ("sleep" or the forced move's id).</summary>
		private JsonArray m_script;
		private int m_script_step = -1;
		private string m_script_wait;
		private long m_sleep_until;

		private static JsonObject rules
		{
			get
			{
				if (s_rules == null)
				{
					s_rules = JsonNode.Parse(File.ReadAllText(GameServerHost.data_path("battle.json"))) as JsonObject;
				}
				return s_rules;
			}
		}

		/// <summary>The tutorial battles' scripts by tutorial id.</summary>
		private static JsonObject tutorials
		{
			get
			{
				if (s_tutorials == null)
				{
					s_tutorials = JsonNode.Parse(File.ReadAllText(GameServerHost.data_path("tutorials.json"))) as JsonObject;
				}
				return s_tutorials;
			}
		}

		/// <summary>
		/// The chest type a tutorial's script awards for its win, while the player's tutorial flag that the script
		/// names (ftue) is not yet set, i.e. not for a replay of a completed or skipped tutorial; else null.
		/// </summary>
		public static string tutorial_chest(PlayerState player, string tutorial_id)
		{
			JsonObject script = tutorials[tutorial_id] as JsonObject;
			string ftue = script == null ? null : J.str(script, "ftue");
			return ftue == null || (player.Ftue.ContainsKey(ftue) && player.Ftue[ftue]) ? null : J.str(script, "chest");
		}

		public static int rule(string key) { return (int)J.num(rules, key, 0); }
		private static int Cols { get { return (int)J.num(rules["board"] as JsonObject, "cols", 7); } }
		private static int Rows { get { return (int)J.num(rules["board"] as JsonObject, "rows", 5); } }
		public BattleSide Player { get { return Sides[0]; } }
		private BattleSide ActiveSide { get { return Sides[Active]; } }
		/// <summary>Ranked: neither training nor a tutorial; only these have the mulligan and the turn timer.</summary>
		private bool Ranked { get { return !Training && !Tutorial; } }

		/// <summary>
		/// The player's active deck against a bot with the same deck, both with the player's tower. A tutorial
		/// battle with a script deals the script's deck (level 1, in its order) and gives the bot's tower the
		/// script's hp. The first turn waits for the player's playerReady, a ranked battle's also for the mulligan.
		/// </summary>
		public static BattleGame create(PlayerState player, string player_id, string player_name, int arena, bool training, string tutorial_id, int seed, long now)
		{
			JsonObject level = Rules.leveling(player, player.Level);
			JsonObject script = tutorial_id == null ? null : tutorials[tutorial_id] as JsonObject;
			List<BattleCard> deck = script != null
				? (script["deck"] as JsonArray).Select(x => new BattleCard() { Id = (string)x, Level = 1 }).ToList()
				: Rules.deck(player, player.ActiveDeck).Select(x => new BattleCard() { Id = (string)x["id"], Level = (int)x["lvl"] }).ToList();
			BattleGame game = new BattleGame() { Arena = arena, Training = training, Tutorial = tutorial_id != null, Started = now, m_random = new Random(seed) };
			game.m_script = script == null ? null : script["steps"] as JsonArray;
			game.Sides = new BattleSide[]
			{
				game.new_side(player_id, player_name, true, false, player.Trophies, deck, level),
				game.new_side("bot_" + GameData.new_token(), J.str(rules, "bot_name"), false, true, player.Trophies, deck, level),
			};
			if (script != null)
			{
				BattleSide bot = game.Sides[1];
				bot.TowerHpStart = (int)J.num(script, "enemy_tower_hp", bot.TowerHpStart);
				game.tower(bot).Hp = game.tower(bot).MaxHp = bot.TowerHpStart;
			}
			game.m_mulligan = game.Ranked;
			return game;
		}

		private BattleSide new_side(string id, string name, bool left, bool is_bot, long trophies, List<BattleCard> deck, JsonObject level)
		{
			BattleSide side = new BattleSide() { Id = id, Name = name, Left = left, IsBot = is_bot, Trophies = trophies, HasCoin = true, CoinHp = (int)J.num(level, "coin_hp", 0) };
			side.Tower = deck.FirstOrDefault(x => kind(x) == "tower");
			side.Pile = deck.Where(x => kind(x) != "tower").ToList();
			if (m_script == null)
			{
				side.Pile = side.Pile.OrderBy(x => m_random.Next()).ToList();
			}
			for (int i = 0; i < rule("hand_size"); ++i)
			{
				side.Hand.Add(draw(side));
			}
			side.TowerHpStart = (int)J.num(level, "tower_hp", 1);
			int position = (int)J.num(rules["tower_positions"] as JsonObject, left ? "left" : "right", 0);
			Units.Add(new BattleUnit() { Id = m_next_unit_id++, CardId = J.str(rules, "tower_card"), Level = 1, Owner = id, IsTower = true, Position = position, Hp = side.TowerHpStart, MaxHp = side.TowerHpStart, AttackRange = -1 });
			return side;
		}

		private static BattleCard draw(BattleSide side)
		{
			if (side.Pile.Count == 0)
			{
				return null;
			}
			BattleCard card = side.Pile[0];
			side.Pile.RemoveAt(0);
			return card;
		}

		private BattleGame clone()
		{
			BattleGame copy = (BattleGame)MemberwiseClone();
			copy.Sides = Sides.Select(x => x.clone()).ToArray();
			copy.Units = Units.Select(x => x.clone()).ToList();
			copy.m_events = new JsonArray();
			return copy;
		}

		#region Client events

		/// <summary>
		/// battle_initialized for a new battle (its first turn follows the player's playerReady);
		/// battle_reconnect and game_state after a reconnect, a turn that timed out meanwhile passed first.
		/// </summary>
		public void send_start(bool reconnect)
		{
			if (reconnect && m_timed_out)
			{
				pass_timed_out_turn(null);
				Outbox.Clear();
			}
			emit(reconnect ? "battle_reconnect" : "battle_initialized", state_json(), null, null);
			if (reconnect)
			{
				emit("game_state", state_json(), null, null);
			}
		}

		/// <summary>What runs out with time: a tutorial's sleep, the mulligan, the active turn (turn_timeout while the player is connected, then the wait for debugTimeoutResume).</summary>
		public void tick(bool connected)
		{
			long now = now_ms();
			if (Over)
			{
				return;
			}
			if (m_script_wait == "sleep" && now >= m_sleep_until)
			{
				m_script_wait = null;
				run_script();
			}
			if (m_mulligan && m_mulligan_until > 0 && now >= m_mulligan_until)
			{
				m_mulligan = false;
				emit("mulligan_timeout", new JsonObject(), null, null);
				first_turn();
			}
			if (m_timed_out && now >= m_resume_until)
			{
				pass_timed_out_turn(null);
			}
			else if (!m_timed_out && m_turn_until > 0 && now >= m_turn_until && !ActiveSide.IsBot)
			{
				if (!connected)
				{
					pass_timed_out_turn(null);
					return;
				}
				m_timed_out = true;
				m_resume_until = now + RESUME_WAIT_MS;
				emit("turn_timeout", new JsonObject(), ActiveSide, null);
			}
		}

		/// <summary>Answers one event of the player; every event gets its complete event (or an error on it).</summary>
		public void handle(string name, JsonObject request)
		{
			request = request ?? new JsonObject();
			BattleSide me = Player;
			switch (name)
			{
				case "cardPlay":
					JsonArray positions = request["positions"] as JsonArray;
					int position = positions != null && positions.Count > 0 && positions[0] is JsonValue ? (int)J.num(new JsonObject() { ["p"] = positions[0].DeepClone() }, "p", -1) : -1;
					if (action(me, name, request, game => game.play_card(game.Player, J.str(request, "base_id"), (int)J.num(request, "card_level", 0), position)))
					{
						script_moved("PLAYER_PLAY_CARD");
					}
					break;
				case "unitMove":
					if (action(me, name, request, game => game.move_unit(game.Player, (int)J.num(request, "unit_id", -1), (int)J.num(request, "target_position", -1))))
					{
						script_moved("PLAYER_MOVE_UNIT");
					}
					break;
				case "unitAttack":
					if (action(me, name, request, game => game.attack_unit(game.Player, (int)J.num(request["performer"] as JsonObject, "id", -1), (int)J.num(request["target"] as JsonObject, "id", -1))))
					{
						script_moved("PLAYER_ATTACK_UNIT");
					}
					break;
				case "turnEnd":
					if (Over || ActiveSide != me || !m_started || m_timed_out)
					{
						reply_error(name, request, Over ? "BATTLE_OVER" : "NOT_YOUR_TURN");
						break;
					}
					end_turn(request);
					script_moved("PLAYER_END_TURN");
					break;
				case "playerManaCoinUse":
					if (use_mana_coin(request))
					{
						script_moved("PLAYER_MANA_COIN");
					}
					break;
				case "handMulligan":
					mulligan(request);
					break;
				case "playerEmote":
					// The opponent (the bot) gets the emote and answers with the same one.
					emit("player_emote_complete", new JsonObject() { ["emote"] = J.str(request, "emote") }, me, request);
					if (!string.IsNullOrEmpty(J.str(request, "emote")))
					{
						emit("player_emote_complete", new JsonObject() { ["emote"] = J.str(request, "emote") }, Sides[1], null);
					}
					break;
				case "gameStateVersionGet":
					emit("game_state_version_get_complete", new JsonObject() { ["version"] = Version, ["turn_timer_left"] = turn_time_left() }, me, request);
					break;
				case "battleGet":
					emit("game_state", state_json(), me, request);
					break;
				case "playerReady":
					player_ready(request);
					break;
				case "debugTimeoutResume":
					if (!m_timed_out)
					{
						reply_error(name, request, "NO_TURN_TIMEOUT");
						break;
					}
					pass_timed_out_turn(request);
					break;
				case "heartbeat":
				case "disconnectBattle":
					emit(complete_name(name), new JsonObject(), me, request);
					break;
				case "tutorialClientReady":
				case "tutorialCancelSleep":
					emit(complete_name(name), new JsonObject(), me, request);
					script_wake();
					break;
				case "battleResign":
					emit("battle_resign_complete", new JsonObject(), me, request);
					if (!Over)
					{
						finish(Sides[1], false);
					}
					break;
				default:
					reply_error(name, request, "UNSUPPORTED");
					break;
			}
		}

		/// <summary>Runs a card play, move or attack (on a copy when the request is a preview) and answers with its events; true when it was done for real.</summary>
		private bool action(BattleSide side, string name, JsonObject request, Func<BattleGame, string> act)
		{
			if (Over || ActiveSide != side || !m_started || m_timed_out)
			{
				reply_error(name, request, Over ? "BATTLE_OVER" : "NOT_YOUR_TURN");
				return false;
			}
			bool preview = J.flag(request, "preview") == true;
			BattleGame game = preview ? clone() : this;
			game.m_events = new JsonArray();
			string error = act(game);
			if (error != null)
			{
				reply_error(name, request, error);
				return false;
			}
			game.Version++;
			JsonObject data = game.state_json();
			data["events"] = game.m_events;
			emit(complete_name(name), data, side, request);
			if (!preview)
			{
				check_towers();
			}
			return !preview;
		}

		/// <summary>
		/// player_ready_complete, then the first turn; while the mulligan is open, mulligan_begin with its time
		/// left instead (its clock starts at the first one). A tutorial's script starts here.
		/// </summary>
		private void player_ready(JsonObject request)
		{
			emit("player_ready_complete", new JsonObject(), Player, request);
			if (!m_started && !m_mulligan)
			{
				first_turn();
			}
			if (m_mulligan)
			{
				if (m_mulligan_until == 0)
				{
					m_mulligan_until = now_ms() + rule("mulligan_time_ms");
				}
				emit("mulligan_begin", new JsonObject() { ["mulligan_timer"] = Math.Max(0, m_mulligan_until - now_ms()) }, null, null);
			}
			if (m_script != null && m_script_step < 0)
			{
				m_script_step = 0;
				run_script();
			}
		}

		/// <summary>
		/// handMulligan: the chosen hand cards (cards_mulliganed, at most mulligan_cards of them) go under the
		/// pile and their slots are drawn again from its top; the bot keeps its hand; then the first turn.
		/// </summary>
		private void mulligan(JsonObject request)
		{
			BattleSide side = Player;
			if (!m_mulligan || Over)
			{
				reply_error("handMulligan", request, "MULLIGAN_OVER");
				return;
			}
			JsonArray chosen = request["cards_mulliganed"] as JsonArray ?? new JsonArray();
			List<int> slots = new List<int>();
			foreach (JsonObject card in chosen.OfType<JsonObject>())
			{
				int slot = Enumerable.Range(0, side.Hand.Count).FirstOrDefault(i => side.Hand[i] != null && !slots.Contains(i) && side.Hand[i].Id == J.str(card, "base_id") && side.Hand[i].Level == (int)J.num(card, "card_level", 0), -1);
				if (slot < 0)
				{
					break;
				}
				slots.Add(slot);
			}
			if (slots.Count != chosen.Count || slots.Count > rule("mulligan_cards"))
			{
				reply_error("handMulligan", request, "INVALID_CARDS");
				return;
			}
			foreach (int slot in slots)
			{
				side.Pile.Add(side.Hand[slot]);
			}
			foreach (int slot in slots)
			{
				side.Hand[slot] = draw(side);
			}
			m_mulligan = false;
			Version++;
			emit("hand_mulligan_complete", state_json(), side, request);
			first_turn();
		}

		private void reply_error(string name, JsonObject request, string error)
		{
			emit(complete_name(name), null, Player, request, error);
		}

		private static string complete_name(string name)
		{
			string snake = string.Concat(name.Select(c => char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : c.ToString()));
			return snake + "_complete";
		}

		private void emit(string name, JsonObject data, BattleSide by, JsonObject request, string error = null)
		{
			JsonObject envelope = new JsonObject()
			{
				["player_id"] = Player.Id,
				["triggered_by"] = by == null ? string.Empty : by.Id,
				["socket_event_id"] = J.str(request, "socket_event_id") ?? string.Empty,
				["request"] = request == null ? new JsonObject() : request.DeepClone(),
				["name"] = name,
				["message"] = null,
				["data"] = error == null ? (data ?? new JsonObject()) : null,
				["err"] = error == null ? null : new JsonObject() { ["name"] = error, ["message"] = error },
			};
			Outbox.Add(new KeyValuePair<string, JsonObject>(name, envelope));
		}

		#endregion

		#region Turns and the end

		/// <summary>Mana for the round, one tower ability, units ready; a ranked turn's timer starts.</summary>
		private void begin_turn(BattleSide side)
		{
			m_turn_until = Ranked ? now_ms() + rule("turn_time_ms") : 0;
			side.Mana = Math.Min(rule("mana_start") + Round * rule("mana_per_round"), rule("mana_max"));
			side.ManaBonus = 0;
			side.TowerAttacks = 1;
			foreach (BattleUnit unit in Units.Where(x => x.Owner == side.Id && !x.IsTower))
			{
				unit.MoveCount = 1;
				unit.AttackCount = 1;
			}
		}

		/// <summary>The first turn: on the player's playerReady, in a ranked battle once the mulligan is done.</summary>
		private void first_turn()
		{
			m_started = true;
			begin_turn(ActiveSide);
			Version++;
			emit("round_begin", new JsonObject() { ["round"] = Round }, null, null);
			emit("turn_begin", state_json(), ActiveSide, null);
			if (ActiveSide.IsBot)
			{
				bot_turn();
			}
		}

		private void end_turn(JsonObject request)
		{
			BattleSide side = ActiveSide;
			side.ManaBonus = 0;
			refill_hand(side);
			emit("turn_end_complete", new JsonObject() { ["players"] = players_json() }, side, request);
			pass_turn();
		}

		/// <summary>The hand's played slots are refilled as the turn ends: the client draws the new cards when the other side's turn begins.</summary>
		private void refill_hand(BattleSide side)
		{
			for (int i = 0; i < side.Hand.Count; ++i)
			{
				side.Hand[i] = side.Hand[i] ?? draw(side);
			}
		}

		/// <summary>A turn that ran out ends as the client's timeout handling reads it: debug_timeout_resume_complete with the players, then the next turn.</summary>
		private void pass_timed_out_turn(JsonObject request)
		{
			m_timed_out = false;
			ActiveSide.ManaBonus = 0;
			refill_hand(ActiveSide);
			emit("debug_timeout_resume_complete", new JsonObject() { ["players"] = players_json() }, Player, request);
			pass_turn();
		}

		/// <summary>The other side's turn (a new round when it comes back to the first player; the last round's end ends the battle).</summary>
		private void pass_turn()
		{
			m_turn_until = 0;
			Active = 1 - Active;
			if (Active == First)
			{
				Round++;
				if (Round >= rule("max_rounds"))
				{
					int mine = tower(Sides[0]).Hp;
					int theirs = tower(Sides[1]).Hp;
					finish(mine == theirs ? null : Sides[mine > theirs ? 0 : 1], mine == theirs);
					return;
				}
				emit("round_begin", new JsonObject() { ["round"] = Round }, null, null);
			}
			begin_turn(ActiveSide);
			Version++;
			emit("turn_begin", state_json(), ActiveSide, null);
			if (ActiveSide.IsBot)
			{
				bot_turn();
			}
		}

		private bool use_mana_coin(JsonObject request)
		{
			BattleSide side = Player;
			if (Over || ActiveSide != side || !m_started || m_timed_out || !side.HasCoin)
			{
				reply_error("playerManaCoinUse", request, side.HasCoin ? "NOT_YOUR_TURN" : "MANA_COIN_ALREADY_USED");
				return false;
			}
			int gained = rule("mana_coin");
			side.HasCoin = false;
			side.Mana += gained;
			side.ManaBonus += gained;
			BattleUnit own_tower = tower(side);
			int before = own_tower.Hp;
			own_tower.Hp = Math.Min(own_tower.MaxHp, own_tower.Hp + side.CoinHp);
			m_events = new JsonArray();
			add_event("unitHeal", new JsonObject() { ["healed_unit_id"] = own_tower.Id, ["healed_unit_position"] = own_tower.Position, ["heal_amount"] = own_tower.Hp - before, ["hp_before"] = before, ["target_hp_after"] = own_tower.Hp }, -1);
			Version++;
			JsonObject data = state_json();
			data["events"] = m_events;
			data["player_id"] = side.Id;
			data["mana_after"] = side.Mana;
			data["gained_mana"] = gained;
			emit("player_mana_coin_use_complete", data, side, request);
			return true;
		}

		private void check_towers()
		{
			BattleUnit fallen = Units.FirstOrDefault(x => x.IsTower && x.Hp <= 0);
			if (fallen != null && !Over)
			{
				finish(Sides.First(x => x.Id != fallen.Owner), false);
			}
		}

		private void finish(BattleSide winner, bool tie)
		{
			Over = true;
			Tie = tie;
			WinnerId = winner == null ? null : winner.Id;
			BattleSide loser = winner == null ? null : Sides.First(x => x != winner);
			JsonObject results = new JsonObject()
			{
				["winner_id"] = winner == null ? string.Empty : winner.Id,
				["loser_id"] = loser == null ? string.Empty : loser.Id,
				["tie"] = tie,
				["battle_duration"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - Started,
				["battle_last_round"] = Round,
			};
			emit("battle_over", new JsonObject() { ["results"] = results }, null, null);
		}

		public BattleUnit tower(BattleSide side)
		{
			return Units.First(x => x.IsTower && x.Owner == side.Id);
		}

		/// <summary>Milliseconds left of a timed turn, -1 when no timer runs.</summary>
		private long turn_time_left()
		{
			return m_turn_until > 0 ? Math.Max(0, m_turn_until - now_ms()) : -1;
		}

		private static long now_ms()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		#endregion

		#region Actions

		private string play_card(BattleSide side, string base_id, int level, int position)
		{
			BattleCard card = side.Tower != null && side.Tower.Id == base_id && side.Tower.Level == level ? side.Tower : side.Hand.Find(x => x != null && x.Id == base_id && x.Level == level);
			if (card == null)
			{
				return "CARD_NOT_IN_HAND";
			}
			int cost = (int)J.num(GameData.card_def(card.Id), "mana_cost", 0);
			if (cost > side.Mana)
			{
				return "INSUFFICIENT_MANA";
			}
			if (card == side.Tower && side.TowerAttacks <= 0)
			{
				return "TOWER_ALREADY_USED";
			}
			if (!play_positions(side, card).Contains(position))
			{
				return "INVALID_POSITION";
			}
			side.Mana -= cost;
			side.ManaBonus = Math.Min(side.ManaBonus, side.Mana);
			int play = add_event("card_play", new JsonObject() { ["id"] = card.LevelId, ["card_id"] = card.Id, ["card_level"] = card.Level, ["positions"] = new JsonArray(position) }, -1);
			if (card == side.Tower)
			{
				side.TowerAttacks--;
			}
			else
			{
				side.Hand[side.Hand.IndexOf(card)] = draw(side);
				side.Pile.Add(card);
			}
			JsonObject def = GameData.card_def(card.Id);
			if (kind(card) == "unit")
			{
				BattleUnit unit = new BattleUnit()
				{
					Id = m_next_unit_id++, CardId = card.Id, Level = card.Level, Owner = side.Id, Position = position,
					Hp = by_level(def["hp_base"], card.Level), AttackRange = by_level(def["attack_range"], card.Level), MoveRange = by_level(def["move_range"], card.Level),
					DamageTower = damage(def["attack_damage"] as JsonObject, "tower", card.Level), DamageTroop = damage(def["attack_damage"] as JsonObject, "troop", card.Level),
					MoveCount = 1, AttackCount = 1,
				};
				unit.MaxHp = unit.Hp;
				Units.Add(unit);
				add_event("unitSpawn", new JsonObject() { ["unit_id"] = unit.Id, ["lvl_id"] = card.LevelId, ["base_id"] = card.Id, ["card_id"] = card.Id, ["level"] = card.Level, ["position"] = position, ["name"] = J.str(def, "name") }, play);
				return null;
			}
			BattleUnit target = Units.FirstOrDefault(x => x.Position == position);
			foreach (JsonObject effect in (def["effects"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(x => J.str(x, "type") == "damage"))
			{
				if (target != null && target.Hp > 0)
				{
					JsonObject performer = new JsonObject() { ["performer_id"] = card.Id, ["performer_base_id"] = card.Id, ["performer_level"] = card.Level };
					hit(target, damage(effect["damage_amount"] as JsonObject, target.IsTower ? "tower" : "troop", card.Level), performer, play);
				}
			}
			return null;
		}

		private string move_unit(BattleSide side, int unit_id, int position)
		{
			BattleUnit unit = Units.FirstOrDefault(x => x.Id == unit_id && x.Owner == side.Id && !x.IsTower);
			List<int> path;
			if (unit == null || !moves(unit).TryGetValue(position, out path))
			{
				return unit == null ? "INVALID_UNIT" : "INVALID_POSITION";
			}
			move(unit, path);
			return null;
		}

		private string attack_unit(BattleSide side, int unit_id, int target_id)
		{
			BattleUnit unit = Units.FirstOrDefault(x => x.Id == unit_id && x.Owner == side.Id && !x.IsTower);
			BattleUnit target = Units.FirstOrDefault(x => x.Id == target_id && x.Owner != side.Id);
			if (unit == null || target == null || unit.AttackCount <= 0 || unit.AttackRange <= 0)
			{
				return "INVALID_TARGET";
			}
			if (distance(unit.Position, target.Position) > unit.AttackRange)
			{
				List<int> path = move_attack_path(unit, target);
				if (path == null)
				{
					return "OUT_OF_RANGE";
				}
				move(unit, path);
			}
			unit.AttackCount--;
			int attack = add_event("unitAttack", new JsonObject() { ["unit_id"] = unit.Id, ["unit_position"] = unit.Position, ["target_unit_id"] = target.Id, ["target_position"] = target.Position }, -1);
			JsonObject performer = new JsonObject() { ["performer_id"] = unit.CardId, ["performer_unit_id"] = unit.Id, ["performer_base_id"] = unit.CardId, ["performer_level"] = unit.Level, ["performer_position"] = unit.Position };
			hit(target, target.IsTower ? unit.DamageTower : unit.DamageTroop, performer, attack);
			return null;
		}

		private void move(BattleUnit unit, List<int> path)
		{
			int old_position = unit.Position;
			unit.Position = path[path.Count - 1];
			unit.MoveCount--;
			add_event("unitMove", new JsonObject()
			{
				["unit_id"] = unit.Id, ["old_position"] = old_position, ["path"] = ints(path), ["new_move_count"] = unit.MoveCount,
				["valid_move_positions"] = ints(moves(unit).Keys), ["valid_attack_positions"] = ints(attacks(unit)), ["valid_move_attack_positions"] = move_attacks_json(unit),
			}, -1);
		}

		/// <summary>Damage with its event; a unit at 0 hp dies and leaves the board (a tower stays and ends the battle).</summary>
		private void hit(BattleUnit target, int amount, JsonObject performer, int parent)
		{
			int before = target.Hp;
			target.Hp = Math.Max(0, before - amount);
			JsonObject data = new JsonObject() { ["target_unit_id"] = target.Id, ["target_position"] = target.Position, ["type"] = "basic", ["damage_amount"] = amount, ["hp_before"] = before, ["hp_new"] = target.Hp, ["target_method"] = "D", ["damage_method"] = "D" };
			foreach (KeyValuePair<string, JsonNode> pair in performer)
			{
				data[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
			}
			int damage_event = add_event("unitDamage", data, parent);
			if (target.Hp == 0)
			{
				add_event("unitDeath", new JsonObject() { ["dead_unit_id"] = target.Id, ["position"] = target.Position }, damage_event);
				if (!target.IsTower)
				{
					Units.Remove(target);
				}
			}
		}

		private int add_event(string name, JsonObject data, int parent)
		{
			int id = m_next_event_id++;
			JsonObject battle_event = new JsonObject() { ["name"] = name, ["data"] = data, ["event_id"] = id };
			if (parent >= 0)
			{
				battle_event["parent_id"] = parent;
			}
			m_events.Add(battle_event);
			return id;
		}

		#endregion

		#region The tutorial script

		/// <summary>
		/// Sends the script's events in order up to its next wait: a sleep (seconds, cut short when the client
		/// says it is ready, tutorialClientReady, or skips the wait, tutorialCancelSleep), or after a
		/// tutorial_move_display the forced move itself.
		/// </summary>
		private void run_script()
		{
			while (!Over && m_script_wait == null && m_script_step >= 0 && m_script_step < m_script.Count)
			{
				JsonObject step = m_script[m_script_step++] as JsonObject;
				if (step["sleep"] != null)
				{
					m_script_wait = "sleep";
					m_sleep_until = now_ms() + J.num(step, "sleep", 0) * 1000;
					continue;
				}
				JsonObject data = step["data"].DeepClone() as JsonObject;
				emit(J.str(step, "event"), data, null, null);
				if (J.str(step, "event") == "tutorial_move_display")
				{
					m_script_wait = J.str(data["next_move"] as JsonObject, "id");
				}
			}
		}

		/// <summary>The client is ready (tutorialClientReady) or skips the wait (tutorialCancelSleep): a sleep ends.</summary>
		private void script_wake()
		{
			if (m_script_wait == "sleep")
			{
				m_script_wait = null;
				run_script();
			}
		}

		/// <summary>The player made a move: the script goes on when it was the forced one.</summary>
		private void script_moved(string move)
		{
			if (m_script_wait == move)
			{
				m_script_wait = null;
				run_script();
			}
		}

		#endregion

		#region The bot

		/// <summary>
		/// Plays the unit cards it can afford nearest the enemy tower, attacks what its units reach (the tower
		/// first), else moves them closer, then ends its turn. In a scripted tutorial it only ends its turn.
		/// </summary>
		private void bot_turn()
		{
			BattleSide bot = ActiveSide;
			if (m_script != null)
			{
				end_turn(null);
				return;
			}
			int enemy_tower = tower(Sides.First(x => x != bot)).Position;
			for (int i = 0; i < bot.Hand.Count && !Over; ++i)
			{
				BattleCard card = bot.Hand.FirstOrDefault(x => x != null && kind(x) == "unit" && J.num(GameData.card_def(x.Id), "mana_cost", 0) <= bot.Mana && play_positions(bot, x).Count > 0);
				if (card == null)
				{
					break;
				}
				int position = play_positions(bot, card).OrderBy(x => distance(x, enemy_tower)).First();
				JsonObject request = new JsonObject() { ["base_id"] = card.Id, ["card_level"] = card.Level, ["positions"] = new JsonArray(position) };
				action(bot, "cardPlay", request, game => game.play_card(game.ActiveSide, card.Id, card.Level, position));
			}
			foreach (BattleUnit unit in Units.Where(x => x.Owner == bot.Id && !x.IsTower).ToList())
			{
				if (Over || !Units.Contains(unit))
				{
					continue;
				}
				BattleUnit target = Units.Where(x => x.Owner != bot.Id && unit.AttackCount > 0 && unit.AttackRange > 0 && (distance(unit.Position, x.Position) <= unit.AttackRange || move_attack_path(unit, x) != null))
					.OrderBy(x => x.IsTower ? 0 : 1).FirstOrDefault();
				if (target != null)
				{
					JsonObject request = new JsonObject() { ["performer"] = new JsonObject() { ["id"] = unit.Id }, ["position"] = unit.Position, ["target"] = new JsonObject() { ["id"] = target.Id }, ["target_position"] = target.Position };
					action(bot, "unitAttack", request, game => game.attack_unit(game.ActiveSide, unit.Id, target.Id));
					continue;
				}
				List<int> closer = moves(unit).Keys.Where(x => distance(x, enemy_tower) < distance(unit.Position, enemy_tower)).OrderBy(x => distance(x, enemy_tower)).ToList();
				if (closer.Count > 0)
				{
					JsonObject request = new JsonObject() { ["unit_id"] = unit.Id, ["position"] = unit.Position, ["target_position"] = closer[0] };
					action(bot, "unitMove", request, game => game.move_unit(game.ActiveSide, unit.Id, closer[0]));
				}
			}
			if (!Over)
			{
				end_turn(null);
			}
		}

		#endregion

		#region Board

		private static int distance(int a, int b)
		{
			return Math.Abs(a / Rows - b / Rows) + Math.Abs(a % Rows - b % Rows);
		}

		private bool is_free(int position)
		{
			return !Units.Any(x => x.Position == position);
		}

		/// <summary>Free tiles the unit can reach this turn (4-way steps through free tiles), each with its path.</summary>
		private Dictionary<int, List<int>> moves(BattleUnit unit)
		{
			Dictionary<int, List<int>> paths = new Dictionary<int, List<int>>();
			if (unit.MoveCount <= 0 || unit.MoveRange <= 0)
			{
				return paths;
			}
			Queue<int> open = new Queue<int>();
			open.Enqueue(unit.Position);
			Dictionary<int, List<int>> reached = new Dictionary<int, List<int>>() { [unit.Position] = new List<int>() };
			while (open.Count > 0)
			{
				int from = open.Dequeue();
				if (reached[from].Count >= unit.MoveRange)
				{
					continue;
				}
				int col = from / Rows, row = from % Rows;
				foreach (int[] step in new int[][] { new int[] { 0, -1 }, new int[] { 0, 1 }, new int[] { -1, 0 }, new int[] { 1, 0 } })
				{
					int c = col + step[0], r = row + step[1], to = c * Rows + r;
					if (c < 0 || c >= Cols || r < 0 || r >= Rows || reached.ContainsKey(to) || !is_free(to))
					{
						continue;
					}
					reached[to] = new List<int>(reached[from]) { to };
					paths[to] = reached[to];
					open.Enqueue(to);
				}
			}
			return paths;
		}

		private List<int> attacks(BattleUnit unit)
		{
			if (unit.AttackCount <= 0 || unit.AttackRange <= 0)
			{
				return new List<int>();
			}
			return Units.Where(x => x.Owner != unit.Owner && distance(unit.Position, x.Position) <= unit.AttackRange).Select(x => x.Position).ToList();
		}

		/// <summary>The shortest move after which the target is in range; null when none (or the target already is).</summary>
		private List<int> move_attack_path(BattleUnit unit, BattleUnit target)
		{
			if (unit.AttackCount <= 0 || unit.AttackRange <= 0 || distance(unit.Position, target.Position) <= unit.AttackRange)
			{
				return null;
			}
			return moves(unit).Values.Where(x => distance(x[x.Count - 1], target.Position) <= unit.AttackRange).OrderBy(x => x.Count).FirstOrDefault();
		}

		private JsonArray move_attacks_json(BattleUnit unit)
		{
			JsonArray list = new JsonArray();
			foreach (BattleUnit target in Units.Where(x => x.Owner != unit.Owner))
			{
				List<int> path = move_attack_path(unit, target);
				if (path != null)
				{
					list.Add(new JsonObject() { ["attack_position"] = target.Position, ["move_position"] = path[path.Count - 1] });
				}
			}
			return list;
		}

		/// <summary>Units deploy on free tiles of the side's home columns plus the card's deploy range; spells and tower abilities target units (opponent*, friendly* or any), a tower ability within its range of the tower.</summary>
		private List<int> play_positions(BattleSide side, BattleCard card)
		{
			JsonObject def = GameData.card_def(card.Id);
			if (kind(card) == "unit")
			{
				int depth = rule("home_columns") + by_level(def["deploy_range"], card.Level);
				return Enumerable.Range(0, Cols * Rows).Where(x => (side.Left ? x / Rows < depth : x / Rows >= Cols - depth) && is_free(x)).ToList();
			}
			string target_type = J.str(def, "target_type") ?? string.Empty;
			IEnumerable<BattleUnit> targets = Units.Where(x => target_type.StartsWith("opponent") ? x.Owner != side.Id : !target_type.StartsWith("friendly") || x.Owner == side.Id);
			if (card == side.Tower)
			{
				int origin = tower(side).Position, range = by_level(def["target_range"], card.Level);
				targets = targets.Where(x => distance(origin, x.Position) <= range);
			}
			return targets.Select(x => x.Position).ToList();
		}

		#endregion

		#region JSON

		private JsonObject state_json()
		{
			return new JsonObject() { ["players"] = players_json(), ["game"] = game_json() };
		}

		private JsonObject game_json()
		{
			JsonArray tiles = new JsonArray(Units.OrderBy(x => x.Position).Select(x => (JsonNode)new JsonObject() { ["position"] = x.Position, ["effects"] = new JsonArray(), ["unit"] = unit_json(x) }).ToArray());
			return new JsonObject()
			{
				["version"] = Version,
				["round"] = Round,
				["active_player_id"] = ActiveSide.Id,
				["first_player_id"] = Sides[First].Id,
				["show_mulligan"] = m_mulligan,
				["mulligan_number_of_cards"] = Ranked ? rule("mulligan_cards") : 0,
				["turn_timer_left"] = turn_time_left(),
				["is_training"] = Training,
				["board"] = new JsonObject() { ["arena_id"] = Arena, ["board_layout"] = new JsonObject() { ["x"] = Cols, ["y"] = Rows }, ["tiles"] = tiles },
			};
		}

		/// <summary>Both players; only the connected player's hand is sent.</summary>
		private JsonObject players_json()
		{
			JsonObject players = new JsonObject();
			foreach (BattleSide side in Sides)
			{
				JsonObject json = new JsonObject()
				{
					["id"] = side.Id,
					["name"] = side.Name,
					["mana"] = side.Mana,
					["bonus_mana_applied"] = side.ManaBonus,
					["has_mana_coin"] = side.HasCoin,
					["tower_attack_count"] = side.TowerAttacks,
					["board_side"] = side.Left ? "left" : "right",
					["trophies"] = side.Trophies,
					["clan_name"] = string.Empty,
				};
				if (side.Tower != null)
				{
					json["tower_ability"] = card_json(side, side.Tower);
				}
				if (side == Player)
				{
					json["active_cards"] = new JsonArray(side.Hand.Select(x => (JsonNode)(x == null ? new JsonObject() : card_json(side, x))).ToArray());
				}
				players[side.Id] = json;
			}
			return players;
		}

		private JsonObject card_json(BattleSide side, BattleCard card)
		{
			JsonObject def = GameData.card_def(card.Id);
			List<int> positions = play_positions(side, card);
			bool unit = kind(card) == "unit";
			int cost = (int)J.num(def, "mana_cost", 0);
			return new JsonObject()
			{
				["id"] = card.LevelId,
				["base_id"] = card.Id,
				["card_level"] = card.Level,
				["card_name"] = J.str(def, "name"),
				["mana_cost"] = cost,
				["valid_deploy_positions"] = ints(unit ? positions : new List<int>()),
				["valid_target_positions"] = ints(unit ? new List<int>() : positions),
				["playable"] = ActiveSide == side && cost <= side.Mana && positions.Count > 0 && (card != side.Tower || side.TowerAttacks > 0),
			};
		}

		private JsonObject unit_json(BattleUnit unit)
		{
			JsonObject def = GameData.card_def(unit.CardId) ?? new JsonObject();
			Dictionary<int, List<int>> paths = moves(unit);
			BattleSide owner = Sides.First(x => x.Id == unit.Owner);
			int orig_count = unit.IsTower ? 0 : 1;
			JsonObject json = new JsonObject()
			{
				["id"] = unit.Id, ["name"] = J.str(def, "name"), ["base_id"] = unit.CardId, ["card_level"] = unit.Level, ["lvl_id"] = unit.CardId + "_L" + unit.Level,
				["effects"] = new JsonArray(), ["owner_id"] = unit.Owner, ["position"] = unit.Position, ["hp"] = unit.Hp, ["max_hp"] = unit.MaxHp,
				["attack_range"] = unit.AttackRange, ["orig_attack_range"] = unit.AttackRange, ["attack_count"] = unit.AttackCount, ["orig_attack_count"] = orig_count,
				["move_range"] = unit.MoveRange, ["orig_move_range"] = unit.MoveRange, ["move_count"] = unit.MoveCount, ["orig_move_count"] = orig_count,
				["unit_type"] = unit.IsTower ? UNIT_TYPE_TOWER : UNIT_TYPE_UNIT,
				["valid_move_positions"] = ints(paths.Keys),
				["valid_move_paths"] = new JsonArray(paths.Values.Select(x => (JsonNode)path_json(x)).ToArray()),
				["valid_attack_positions"] = ints(attacks(unit)),
				["nearby_taunter_positions"] = new JsonArray(), ["attack_blocked_by_taunter_positions"] = new JsonArray(),
				["valid_move_attack_positions"] = move_attacks_json(unit),
				["valid_deploy_positions"] = new JsonArray(), ["valid_target_positions"] = new JsonArray(),
				["is_move_enabled"] = true, ["is_attack_enabled"] = true, ["playable"] = true,
				["card_resource_name"] = J.str(def, "card_resource_name"), ["unit_resource_name"] = J.str(def, "unit_resource_name"),
				["attack_damage"] = new JsonObject() { ["values"] = new JsonObject() { ["all"] = unit.DamageTroop }, ["value_bonus"] = 0 },
			};
			if (unit.IsTower && owner.Tower != null)
			{
				json["tower_ability_id"] = owner.Tower.LevelId;
				json["tower_ability_base_id"] = owner.Tower.Id;
			}
			return json;
		}

		/// <summary>A path as the client reads it: {"0": first step, "1": ...} (keys zero-padded to sort).</summary>
		private static JsonObject path_json(List<int> path)
		{
			JsonObject json = new JsonObject();
			for (int i = 0; i < path.Count; ++i)
			{
				json[i.ToString("D2")] = path[i];
			}
			return json;
		}

		private static JsonArray ints(IEnumerable<int> values)
		{
			return new JsonArray(values.Select(x => (JsonNode)x).ToArray());
		}

		private static string kind(BattleCard card)
		{
			return J.str(GameData.card_def(card.Id), "card_type");
		}

		/// <summary>A per-level array's value (the last one past its end).</summary>
		private static int by_level(JsonNode values, int level)
		{
			JsonArray array = values as JsonArray;
			if (array == null || array.Count == 0)
			{
				return values is JsonValue ? (int)values : 0;
			}
			return (int)array[Math.Clamp(level - 1, 0, array.Count - 1)];
		}

		private static int damage(JsonObject amounts, string target_kind, int level)
		{
			return amounts == null ? 0 : by_level(amounts[target_kind] ?? amounts["all"], level);
		}

		#endregion
	}
}
