// The start: does what Unity does for the game (loads its scenes, drives its frames) and takes typed input on stdin,
// one command a line (README): wait SECONDS | click Class.method[#N] | tap TARGET | type TARGET TEXT | key escape|menu|return |
// pause | resume | network off|on | drag N|TARGET COL ROW | tile COL ROW | show | quit. Without input it runs until quit or end of input.
// TARGET: Class[#N] (the N-th active object of the class, counted from 1 in hierarchy order), Class[#N].m_field[[K]] (the
// object in that serialized field, element K from 0 of an array), or "label text" (the active label showing that text).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace VelrerioHost
{
	public static class Program
	{
		const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static int Main(string[] args)
		{
			Scenes.start(Environment.GetEnvironmentVariable(Scenes.ENV_DATA));
			BlockingCollection<string> input = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					input.Add(line);
				}
				input.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!EngineLoop.QuitRequested && !input.IsCompleted)
			{
				string line;
				if (input.TryTake(out line, TimeSpan.FromSeconds(EngineLoop.FrameDelta)))
				{
					run(line.Trim());
				}
				else
				{
				EngineLoop.RunFrame();
				}
			}
			Application.Quit();
			GameServer.GameServerHost.Stop();
			return 0;
		}

		public static void run(string line)
		{
			string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (words.Length == 0 ? "" : words[0])
				{
					case "": break;
					case "wait": EngineLoop.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
					case "click": click(words[1]); break;
					case "tap": tap(words[1]); break;
					case "type": type(words[1]); break;
					case "key": key(words[1]); break;
					case "pause": EngineLoop.SetApplicationPaused(true); EngineLoop.RunFrame(); break;
					case "resume": EngineLoop.SetApplicationPaused(false); EngineLoop.RunFrame(); break;
					case "network": network(words[1] == "on"); break;
					case "drag": drag(words[1]); break;
					case "tile": tile(words[1]); break;
					case "show": show(); break;
					case "quit": Application.Quit(); break;
					default: Console.WriteLine("> unknown command: " + line); break;
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("> bad command: " + line);
			}
		}

		/// <summary>Calls the public handler on the N-th active object of the class, as a prefab's button would.</summary>
		static void click(string target)
		{
			int dot = target.LastIndexOf('.');
			string method_name = target.Substring(dot + 1);
			int index = take_index(ref method_name);
			Type type = typeof(Main).Assembly.GetType(target.Substring(0, Math.Max(dot, 0)));
			Component receiver = type == null ? null : active(type).ElementAtOrDefault(index);
			MethodInfo method = type?.GetMethod(method_name, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes);
			if (receiver == null || method == null)
			{
				Console.WriteLine("> click: no active " + target);
				return;
			}
			Console.WriteLine("> click " + target);
			method.Invoke(receiver, null);
			EngineLoop.RunFrame();
		}

		/// <summary>A touch as NGUI's UICamera sends it: press, release and OnClick to the object under it.</summary>
		static void tap(string target)
		{
			GameObject touched = find(target, true);
			if (touched == null)
			{
				Console.WriteLine("> tap: no active " + target);
				return;
			}
			Console.WriteLine("> tap " + target);
			UICamera.currentTouch = new UICamera.MouseOrTouch { current = touched };
			UICamera.onPress?.Invoke(touched, true);
			touched.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			UICamera.onPress?.Invoke(touched, false);
			touched.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			touched.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			UICamera.currentTouch = null;
			EngineLoop.RunFrame();
		}

		/// <summary>Types the text into the target's input field as a keyboard does: selected, one character at a time through its validation.</summary>
		static void type(string words)
		{
			string[] parts = words.Split(' ', 2);
			GameObject target = find(parts[0], false);
			UIInput field = target == null ? null : target.GetComponentInChildren<UIInput>();
			if (field == null)
			{
				Console.WriteLine("> type: no active input in " + parts[0]);
				return;
			}
			Console.WriteLine("> type " + words);
			field.isSelected = true;
			field.value = "";
			foreach (char c in parts.Length > 1 ? parts[1] : "")
			{
				field.value += c;
				EngineLoop.RunFrame();
			}
			field.isSelected = false;
			EngineLoop.RunFrame();
		}

		/// <summary>A device key pressed and released (escape = Android back).</summary>
		static void key(string name)
		{
			KeyCode code = name == "escape" ? KeyCode.Escape : name == "menu" ? KeyCode.Menu : name == "return" ? KeyCode.Return : KeyCode.None;
			if (code == KeyCode.None)
			{
				Console.WriteLine("> key: unknown " + name);
				return;
			}
			Console.WriteLine("> key " + name);
			Input.PressKey(code);
			EngineLoop.RunFor(3 * EngineLoop.FrameDelta);
		}

		/// <summary>The device's network off or on: off drops its open connections.</summary>
		static void network(bool on)
		{
			Console.WriteLine("> network " + (on ? "on" : "off"));
			Application.internetReachability = on ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			if (!on)
			{
				BestHTTP.SocketIO.SocketManager.DropAll();
			}
			EngineLoop.RunFrame();
		}

		/// <summary>
		/// Drags a battle card to the tile (column, row) as NGUI's UICamera sends it: OnPress on the card at its screen point,
		/// OnDrag frame by frame to the tile's screen point, OnPress(false) there. The card is the N-th of the local player's
		/// hand (from 1, as show numbers it) or a TARGET (e.g. WidgetCardManaCoin).
		/// </summary>
		static void drag(string words)
		{
			string[] parts = words.Split(' ');
			WidgetCardBase card;
			if (int.TryParse(parts[0], out int n))
			{
				Battle battle = global::Main.BattleManager == null ? null : global::Main.BattleManager.Battle;
				CardReferenceBase reference = battle?.get_player(BattlePlayerType.Local).Hand.ElementAtOrDefault(n - 1);
				card = reference == null ? null : active(typeof(WidgetCardExternalBase)).Cast<WidgetCardExternalBase>().FirstOrDefault(x => x.IsBattleCard && x.CardReference == reference);
			}
			else
			{
				card = find(parts[0], false)?.GetComponent<WidgetCardBase>();
			}
			Vector2 to = tile_point(int.Parse(parts[1], CultureInfo.InvariantCulture), int.Parse(parts[2], CultureInfo.InvariantCulture));
			if (card == null || !card.gameObject.activeInHierarchy)
			{
				Console.WriteLine("> drag: no card " + parts[0]);
				return;
			}
			Console.WriteLine("> drag " + words);
			UICamera.currentCamera = UICamera.first.GetComponent<Camera>();
			UICamera.lastWorldPosition = card.transform.position;
			Vector2 from = UICamera.currentCamera.WorldToScreenPoint(UICamera.lastWorldPosition);
			UICamera.currentTouch = new UICamera.MouseOrTouch { pos = from, current = card.gameObject };
			UICamera.lastEventPosition = from;
			UICamera.onPress?.Invoke(card.gameObject, true);
			card.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			EngineLoop.RunFrame();
			const int STEPS = 10;
			for (int i = 1; i <= STEPS; i++)
			{
				Vector2 pos = Vector2.Lerp(from, to, (float)i / STEPS);
				Vector2 delta = pos - UICamera.currentTouch.pos;
				UICamera.currentTouch.pos = pos;
				UICamera.lastEventPosition = pos;
				card.gameObject.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
				EngineLoop.RunFrame();
			}
			UICamera.onPress?.Invoke(card.gameObject, false);
			card.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			UICamera.currentTouch = null;
			EngineLoop.RunFrame();
		}

		/// <summary>A finger pressed and released on the tile (column, row) of the battle board, at the tile's screen point (InputHandler reads it from the engine's Input).</summary>
		static void tile(string words)
		{
			string[] parts = words.Split(' ');
			Vector2 point = tile_point(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
			Console.WriteLine("> tile " + words);
			Input.mousePosition = point;
			UICamera.lastEventPosition = point;
			Input.SetMouseButton(true);
			EngineLoop.RunFrame();
			Input.SetMouseButton(false);
			EngineLoop.RunFor(3 * EngineLoop.FrameDelta);
		}

		/// <summary>The screen point of a board tile (logical column and row) through the world camera.</summary>
		static Vector2 tile_point(int col, int row)
		{
			return global::Main.Camera.WorldToScreenPoint(MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(new IntVector2(col, row)));
		}

		/// <summary>Prints the open screen, popups, other UI (HUDs, tutorials), toasts, flyoffs and the debug widget with the texts of their labels.</summary>
		static void show()
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			ScreenBase screen = screens == null ? null : screens.debug_get_top_screen();
			Console.WriteLine("> screen: " + (screen == null ? "none" : screen.GetType().Name));
			print_labels(screen);
			foreach (PopupBase popup in UnityEngine.Object.FindObjectsOfType<PopupBase>())
			{
				Console.WriteLine("> popup: " + popup.GetType().Name);
				print_labels(popup);
			}
			foreach (UIBase ui in UnityEngine.Object.FindObjectsOfType<UIBase>().Where(x => !(x is ScreenBase || x is PopupBase || x is Toaster)))
			{
				Console.WriteLine("> ui: " + ui.GetType().Name);
				print_labels(ui);
			}
			foreach (ToastBase toast in UnityEngine.Object.FindObjectsOfType<ToastBase>())
			{
				Console.WriteLine("> toast: " + toast.GetType().Name);
				print_labels(toast);
			}
			foreach (FlyoffBase flyoff in UnityEngine.Object.FindObjectsOfType<FlyoffBase>())
			{
				Console.WriteLine("> flyoff: " + flyoff.GetType().Name);
				print_labels(flyoff);
			}
			foreach (WidgetDebug widget in UnityEngine.Object.FindObjectsOfType<WidgetDebug>())
			{
				Console.WriteLine("> debug: " + widget.GetType().Name);
				print_labels(widget);
			}
			show_battle();
		}

		/// <summary>In a battle: whose turn, the actions still playing, each player's mana, tower and hand (numbered as drag takes them: card id and mana cost), the units on the board with their tiles, HP, attack, range and move.</summary>
		static void show_battle()
		{
			Battle battle = global::Main.BattleManager == null ? null : global::Main.BattleManager.Battle;
			if (battle == null || battle.UnitManager == null)
			{
				return;
			}
			Console.WriteLine("> battle: " + battle.BattleType + ", round " + battle.Round + ", " + battle.BattleState + ", turn: " + (battle.PlayerActive == null ? "none" : battle.PlayerActive.BattlePlayerType.ToString()));
			if (battle.ActionManager != null && battle.ActionManager.NumActionsRemaining > 0)
			{
				Console.WriteLine(">   actions playing: " + battle.ActionManager.NumActionsRemaining);
			}
			foreach (BattlePlayerType type in new[] { BattlePlayerType.Local, BattlePlayerType.Enemy })
			{
				BattlePlayer player = battle.get_player(type);
				if (player == null)
				{
					continue;
				}
				UnitBase tower = battle.UnitManager.SpawnedUnits.Values.FirstOrDefault(x => x.Owner == player && x.UnitType == UnitType.Tower);
				Console.WriteLine(">   " + type + " " + player.Name + ": mana " + player.ManaCurrent + "/" + player.ManaMax + ", tower " + (tower == null ? "none" : "HP " + tower.CurrentHP + "/" + tower.MaxHP) + (player.HasManaCoin ? ", mana coin" : ""));
				Console.WriteLine(">     hand: " + string.Join(", ", player.Hand.Select((x, i) => (i + 1) + " " + (x == null ? "-" : x.BaseID + " (" + x.ManaCost + ")"))));
			}
			ScreenBattle screen = UnityEngine.Object.FindObjectOfType<ScreenBattle>();
			foreach (UnitBase unit in battle.UnitManager.SpawnedUnits.Values.OrderBy(x => x.Owner.BattlePlayerType).ThenBy(x => x.BoardPosition.Col).ThenBy(x => x.BoardPosition.Row))
			{
				bool selected = screen != null && screen.SelectedUnit != null && screen.SelectedUnit.Unit == unit;
				Console.WriteLine(">   " + (unit.UnitType == UnitType.Tower ? "tower " : "unit ") + unit.CardID + " " + unit.Owner.BattlePlayerType + " at " + unit.BoardPosition.Col + " " + unit.BoardPosition.Row + ": HP " + unit.CurrentHP + "/" + unit.MaxHP + ", attack " + unit.AttackDamageTotal + ", range " + unit.AttackRange + ", move " + unit.MoveRange + (selected ? " (selected)" : ""));
			}
		}

		static void print_labels(Component ui)
		{
			if (ui == null)
			{
				return;
			}
			foreach (UILabel label in ui.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)))
			{
				Console.WriteLine(">   " + label.name + ": " + label.text.Replace("\n", "\\n"));
			}
		}

		/// <summary>The object a target names (see the top of this file); for a tap, the nearest one up that takes a click.</summary>
		static GameObject find(string target, bool clickable)
		{
			GameObject found;
			if (target.StartsWith("\""))
			{
				string text = target.Trim('"');
				found = active(typeof(UILabel)).Cast<UILabel>().FirstOrDefault(x => x.text == text)?.gameObject;
			}
			else
			{
				int dot = target.IndexOf('.');
				string class_name = dot < 0 ? target : target.Substring(0, dot);
				int index = take_index(ref class_name);
				Type type = typeof(Main).Assembly.GetType(class_name) ?? typeof(UIButton).Assembly.GetType(class_name);
				Component owner = type == null ? null : active(type).ElementAtOrDefault(index);
				object value = owner;
				if (owner != null && dot >= 0)
				{
					string field = target.Substring(dot + 1);
					int bracket = field.IndexOf('[');
					string field_name = bracket < 0 ? field : field.Substring(0, bracket);
					value = declared(owner.GetType(), t => t.GetField(field_name, FIELDS | BindingFlags.DeclaredOnly))?.GetValue(owner);
					if (bracket >= 0)
					{
						value = ((System.Collections.IList)value)[int.Parse(field.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture)];
					}
				}
				found = value is Component c ? c.gameObject : value as GameObject;
			}
			while (clickable && found != null && found.transform.parent != null && !takes_click(found))
			{
				found = found.transform.parent.gameObject;
			}
			return found != null && found.activeInHierarchy ? found : null;
		}

		static bool takes_click(GameObject go)
		{
			return go.GetComponents<MonoBehaviour>().Any(x => declared(x.GetType(), t => t.GetMethod("OnClick", FIELDS | BindingFlags.DeclaredOnly, Type.EmptyTypes)) != null);
		}

		/// <summary>A member of the class or of a base class, private ones too.</summary>
		static T declared<T>(Type type, Func<Type, T> lookup) where T : MemberInfo
		{
			for (; type != null; type = type.BaseType)
			{
				T member = lookup(type);
				if (member != null)
				{
					return member;
				}
			}
			return null;
		}

		/// <summary>Takes a trailing "#N" off the name: the N-th (from 1) object; 0-based result.</summary>
		static int take_index(ref string name)
		{
			int hash = name.LastIndexOf('#');
			if (hash < 0)
			{
				return 0;
			}
			int index = int.Parse(name.Substring(hash + 1), CultureInfo.InvariantCulture) - 1;
			name = name.Substring(0, hash);
			return index;
		}

		/// <summary>The active and enabled components of the class, in hierarchy order (roots as created, children by sibling index).</summary>
		public static IEnumerable<Component> active(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(x => x.transform.parent == null))
			{
				collect(root.transform, type, found);
			}
			return found;
		}

		static void collect(Transform node, Type type, List<Component> found)
		{
			if (!node.gameObject.activeInHierarchy)
			{
				return;
			}
			found.AddRange(node.GetComponents<Component>().Where(x => type.IsInstanceOfType(x) && (!(x is Behaviour b) || b.enabled)));
			foreach (Transform child in node)
			{
				collect(child, type, found);
			}
		}
	}
}
