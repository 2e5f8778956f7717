// Stand-in for the game's servers: the accounts server (core.php) calls of the server stand-in:
// session start, account create/login/logout/token renewal/username check/change and link, and
// the store receipt check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class AccountCalls
	{
		/// <summary>Id keys of the sign-in services the client links (AccountsManager.KEYS_ID, gc_id aside).</summary>
		private static readonly string[] SERVICE_ID_KEYS = { "facebook_id", "gamecenter_id", "gpgs_id", "amazon_id" };

		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("session/start", false, session_start);
			add("account/username_check", false, username_check);
			add("account/create", false, create);
			add("account/login", false, login);
			add("account/logout", false, logout);
			add("account/token_renew", false, token_renew);
			add("account/id_change_link", false, id_change_link);
			add("iap/validate_receipt", true, validate_receipt);
		}

		private static JsonObject signed_in(Call call, Account account)
		{
			string vendor_id = call.str("vendor_id", false);
			if (!string.IsNullOrEmpty(vendor_id))
			{
				GameData.State.Devices[vendor_id] = account.GcId;
			}
			return new JsonObject()
			{
				["gc_id"] = account.GcId,
				["session_token"] = account.SessionToken,
				["player_name"] = account.PlayerName,
				["username"] = account.Username,
			};
		}

		/// <summary>The account a change call is for: its session, else the device it was last used on.</summary>
		private static Account caller(Call call)
		{
			if (call.Account != null)
			{
				return call.Account;
			}
			string gc_id;
			string vendor_id = call.str("vendor_id", false);
			if (!string.IsNullOrEmpty(vendor_id) && GameData.State.Devices.TryGetValue(vendor_id, out gc_id))
			{
				Account account = GameData.find_by_gc_id(gc_id);
				if (account != null && !string.IsNullOrEmpty(account.SessionToken))
				{
					return account;
				}
			}
			throw new CallError(GameServerHost.CODE_TOKEN_INVALID, "no signed-in account for this call");
		}

		private static string suggest(string username)
		{
			for (int i = 1; ; ++i)
			{
				string suggested = username + i;
				if (GameData.find_by_username(suggested) == null)
				{
					return suggested;
				}
			}
		}

		/// <summary>The first linked-service id the request carries, as (key, id).</summary>
		private static KeyValuePair<string, string>? service_id(Call call)
		{
			foreach (string key in SERVICE_ID_KEYS)
			{
				string id = call.str(key, false);
				if (!string.IsNullOrEmpty(id))
				{
					return new KeyValuePair<string, string>(key, id);
				}
			}
			return null;
		}

		private static JsonObject session_start(Call call)
		{
			Account account = call.Account ?? GameData.find_by_gc_id(call.str("gc_id", false));
			JsonObject answer = new JsonObject() { ["session_id"] = GameData.new_token() };
			if (account != null && account.SessionToken == call.str("session_token", false))
			{
				answer["gc_id"] = account.GcId;
			}
			return answer;
		}

		private static JsonObject username_check(Call call)
		{
			string username = call.str("username");
			if (GameData.find_by_username(username) == null)
			{
				return new JsonObject() { ["valid_user"] = true };
			}
			return new JsonObject() { ["valid_user"] = false, ["suggested"] = suggest(username) };
		}

		private static JsonObject create(Call call)
		{
			KeyValuePair<string, string>? service = service_id(call);
			if (service.HasValue)
			{
				if (GameData.find_by_service(service.Value.Key, service.Value.Value) != null)
				{
					throw new CallError(GameServerHost.CODE_USER_EXISTS, "service account already linked");
				}
				Account linked = GameData.create_account(null, null, call.Now);
				linked.ServiceIds[service.Value.Key] = service.Value.Value;
				return signed_in(call, linked);
			}
			string username = call.str("username");
			if (GameData.find_by_username(username) != null)
			{
				return new JsonObject() { ["suggested"] = suggest(username) };
			}
			return signed_in(call, GameData.create_account(username, call.str("password_hash", false) ?? string.Empty, call.Now));
		}

		private static JsonObject login(Call call)
		{
			KeyValuePair<string, string>? service = service_id(call);
			Account account;
			if (service.HasValue)
			{
				account = GameData.find_by_service(service.Value.Key, service.Value.Value);
			}
			else
			{
				account = GameData.find_by_username(call.str("username"));
				if (account != null && account.PasswordHash != (call.str("password_hash", false) ?? string.Empty))
				{
					throw new CallError(GameServerHost.CODE_INVALID_DATA, "wrong password");
				}
			}
			if (account == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "no such account");
			}
			account.SessionToken = GameData.new_token();
			return signed_in(call, account);
		}

		private static JsonObject logout(Call call)
		{
			call.require_session();
			call.Account.SessionToken = null;
			return new JsonObject();
		}

		private static JsonObject token_renew(Call call)
		{
			Account account = GameData.find_by_gc_id(call.str("gc_id"));
			if (account == null || string.IsNullOrEmpty(account.SessionToken) || account.SessionToken != call.str("session_token", false))
			{
				throw new CallError(GameServerHost.CODE_TOKEN_INVALID, "session token cannot be renewed");
			}
			account.SessionToken = GameData.new_token();
			signed_in(call, account);
			return new JsonObject() { ["session_token"] = account.SessionToken };
		}

		/// <summary>
		/// Changes the caller's display name, username or password, or links a sign-in service,
		/// whichever the request carries.
		/// </summary>
		private static JsonObject id_change_link(Call call)
		{
			Account account = caller(call);
			string display_name = call.str("player_name", false);
			string username = call.str("username", false);
			string password_hash = call.str("password_hash", false);
			string new_password_hash = call.str("new_password_hash", false);
			KeyValuePair<string, string>? service = service_id(call);
			if (!string.IsNullOrEmpty(display_name))
			{
				account.PlayerName = display_name;
			}
			else if (!string.IsNullOrEmpty(new_password_hash))
			{
				if (account.PasswordHash != (password_hash ?? string.Empty))
				{
					throw new CallError(GameServerHost.CODE_INVALID_DATA, "wrong password");
				}
				account.PasswordHash = new_password_hash;
			}
			else if (!string.IsNullOrEmpty(username))
			{
				Account owner = GameData.find_by_username(username);
				if (owner != null && owner != account)
				{
					throw new CallError(GameServerHost.CODE_USER_EXISTS, "username taken", new JsonObject() { ["suggested"] = suggest(username) });
				}
				account.Username = username;
				if (password_hash != null)
				{
					account.PasswordHash = password_hash;
				}
			}
			else if (service.HasValue)
			{
				Account owner = GameData.find_by_service(service.Value.Key, service.Value.Value);
				if (owner != null && owner != account)
				{
					throw new CallError(GameServerHost.CODE_USER_EXISTS, "service account linked to another account");
				}
				account.ServiceIds[service.Value.Key] = service.Value.Value;
			}
			else
			{
				throw new CallError(GameServerHost.CODE_MISSING_DATA, "nothing to change");
			}
			return new JsonObject() { ["player_name"] = account.PlayerName };
		}

		/// <summary>A receipt is genuine when it names a store product of the definitions and carries a receipt.</summary>
		private static JsonObject validate_receipt(Call call)
		{
			string receipt_id = call.str("receipt_id");
			string sku = call.str("sku", false);
			bool known = GameData.def_obj("shop")["iap"] is JsonArray iap && iap.Any(x => J.str(x as JsonObject, "packageID") == sku);
			bool valid = known && !string.IsNullOrEmpty(call.str("receipt", false));
			Receipt receipt;
			if (!GameData.State.Receipts.TryGetValue(receipt_id, out receipt))
			{
				receipt = new Receipt() { GcId = call.Account.GcId, Sku = sku };
				GameData.State.Receipts[receipt_id] = receipt;
			}
			receipt.Valid = valid;
			return new JsonObject() { ["valid"] = valid };
		}
	}
}
