/*
 * Reads one typed line per Run call, splits it into a command word, a first argument and the rest,
 * and acts on the screen. The menu and push commands go to singletons and work with no view open;
 * every other command needs TopView, reached by walking down from the view manager through the
 * last live child at each level. Field, Tap and Pick reach the view's wired members by reflection
 * over all of its MonoBehaviours, and the first component that has the name wins. Show and Walk
 * print an indented outline of what is active. An exception from a command is logged and Run
 * returns normally, so the caller's loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IxviVio;
using UnityEngine;
using UnityEngine.UI;

namespace Player {
	/// <summary>
	/// Typed input in place of touches: each command acts on the view a person sees on top, as
	/// the wired buttons, fields and menu of the screen would.
	/// </summary>
	public class Commands {
		readonly TextWriter output;

		public Commands(TextWriter output) {
			this.output = output;
		}

		public void Run(string line) {
			// Splitting with a limit of two keeps spaces in the last part: "type email a b" gives
			// words ["type", "email a b"], args ["email", "a b"] and arg "a b". A blank line
			// leaves words[0] empty, so Run returns at once.
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1].Trim() : "";
			string[] args = rest.Split(new[] { ' ' }, 2);
			string arg = args.Length > 1 ? args[1] : null;
			try {
				if (words[0] == "") return;
				// The menu and push branches come before the TopView test so they work with no
				// view open. A bare "menu" matches none of them and ends as "no view is open" or
				// as an unknown command. The type branch fires only when the named field holds an
				// InputField, and a missing value empties it.
				if (words[0] == "menu" && rest == "open") SideMenu.Instance.ShowMenu();
				else if (words[0] == "menu" && rest == "close") SideMenu.Instance.HideMenu();
				else if (words[0] == "menu" && rest != "") SideMenu.Instance.openView(rest);
				else if (words[0] == "push") LibWindpix.receiveNotification(rest);
				else if (TopView() == null) output.WriteLine("no view is open");
				else if (words[0] == "show") Show(TopView());
				else if (words[0] == "back") TopView().OnBackAction();
				else if (words[0] == "type" && Field(args[0]) is InputField) ((InputField)Field(args[0])).text = arg ?? "";
				else if (words[0] == "tap") Tap(args[0], arg);
				else if (words[0] == "pick") Pick(args[0], arg);
				else output.WriteLine("unknown command or field: " + line.Trim());
			} catch (Exception e) {
				// As Unity does for an exception in an event handler: logged, the loop goes on.
				Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
			}
		}

		/// <summary>From the view manager down through the last live child view.</summary>
		public IxviVioView TopView() {
			// Each step moves to the last non-null entry of Childs. When the manager has no live
			// child, or there is no manager, the result is null and means no view is open.
			IxviVioView view = IxviVioViewManager.Instance, next;
			while (view != null && (next = view.Childs.LastOrDefault(c => c != null)) != null) view = next;
			return view == IxviVioViewManager.Instance ? null : view;
		}

		/// <summary>A public field of the top view's components, by name.</summary>
		object Field(string name) {
			// Components are searched in GetComponents order, and the first one declaring a public
			// field of that name wins even if that field's value is null.
			foreach (MonoBehaviour b in TopView().GetComponents<MonoBehaviour>()) {
				FieldInfo f = b.GetType().GetField(name);
				if (f != null) return f.GetValue(b);
			}
			return null;
		}

		void Tap(string name, string arg) {
			Button button = Field(name) as Button;
			if (button != null) {
				if (button.isActiveAndEnabled) button.onClick.Invoke();
				else output.WriteLine(name + " is not visible");
				return;
			}
			// With an argument the method must take exactly one parameter, without one none: "tap
			// M" calls a parameterless M, "tap M 2" converts "2" with the invariant culture to M's
			// parameter type. Only the first public method of that name and arity is tried.
			int count = arg == null ? 0 : 1;
			foreach (MonoBehaviour b in TopView().GetComponents<MonoBehaviour>()) {
				MethodInfo m = b.GetType().GetMethods().FirstOrDefault(x => x.Name == name && x.GetParameters().Length == count);
				if (m == null) continue;
				object[] values = null;
				try {
					if (count == 1) values = new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
				} catch (Exception) {
					output.WriteLine(name + " does not take " + arg);
					return;
				}
				// An exception inside the invoked method arrives wrapped in
				// TargetInvocationException, which Run unwraps before logging.
				m.Invoke(b, values);
				return;
			}
			output.WriteLine("no button or method " + name);
		}

		/// <summary>The button of the N-th active item of a list, carousel or dropdown.</summary>
		void Pick(string name, string arg) {
			object field = Field(name);
			Transform layout = field is GameObject ? ((GameObject)field).transform : field as Transform;
			int n;
			if (layout == null || !int.TryParse(arg, out n)) {
				output.WriteLine("usage: pick LAYOUT N (a layout field of the view)");
				return;
			}
			// N counts from 1 over active children only. "pick countriesLayout 3" presses the
			// button in the third active child, while an N of 0 or below finds no element and gets
			// the "has no item" message.
			Transform item = Items(layout).ElementAtOrDefault(n - 1);
			Button button = item == null ? null : item.GetComponentInChildren<Button>();
			if (button == null) output.WriteLine(name + " has no item " + n + " with a button");
			else if (!button.isActiveAndEnabled) output.WriteLine(name + " item " + n + " is not visible");
			else button.onClick.Invoke();
		}

		static List<Transform> Items(Transform layout) {
			return layout.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
		}

		/// <summary>The visible texts, inputs, buttons, loaded images and shown parts, nested.</summary>
		void Show(IxviVioView view) {
			bool loading = ServerProtocol.Instance != null && ServerProtocol.Instance.loadingBG.activeInHierarchy;
			output.WriteLine(view.name.Replace("(Clone)", "") + (loading ? " (loading)" : ""));
			var parts = view.GetComponents<MonoBehaviour>().SelectMany(b => b.GetType().GetFields()
				.Where(f => f.FieldType == typeof(GameObject)).Select(f => f.GetValue(b))).ToList();
			foreach (Transform child in view.transform) Walk(child, 1, parts);
			// The side menu's AR object, which ARView switches on, stands for the camera screen.
			GameObject ar = SideMenu.Instance.AR;
			if (ar.activeInHierarchy) output.WriteLine("AR: " + string.Join(" ", ar.GetComponents<MonoBehaviour>().Select(b => b.GetType().Name)));
		}

		void Walk(Transform t, int depth, List<object> parts) {
			GameObject go = t.gameObject;
			// An inactive object hides its whole subtree, and a child that carries its own view is
			// not walked into.
			if (!go.activeSelf || go.GetComponent<IxviVioView>() != null) return;
			string line = null;
			Text text = go.GetComponent<Text>();
			InputField input = go.GetComponent<InputField>();
			Button button = go.GetComponent<Button>();
			RawImage image = go.GetComponent<RawImage>();
			// The first matching kind sets the line. A clone is numbered by its 1-based place
			// among active siblings, so the third active "ListItem(Clone)" prints as "ListItem 3".
			if (text != null) line = t.name + ": " + text.text;
			else if (input != null) line = t.name + ": [" + input.text + "]";
			else if (button != null && button.enabled) line = "[" + t.name + "]";
			else if (image != null && image.texture != null) line = t.name + ": " + image.texture.width + "x" + image.texture.height;
			else if (parts.Contains(go)) line = t.name;
			else if (t.name.EndsWith("(Clone)")) line = t.name.Replace("(Clone)", " ") + (Items(t.parent).IndexOf(t) + 1);
			string pad = new string(' ', depth * 2);
			if (line != null) output.WriteLine(pad + line.Replace("\n", "\n" + pad + "  "));
			// Children of an object that printed nothing keep the same depth, so indentation
			// follows printed lines only; continuation lines of multi-line text are indented two
			// spaces further.
			foreach (Transform child in t) Walk(child, line == null ? depth : depth + 1, parts);
		}
	}
}
