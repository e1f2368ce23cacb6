// Stand-in for the Unity player's host part: the program's Main. It loads the scene and plays the typed commands
// of DESIGN.md section 3 (tap, hold, release, key, wait, show, console, quit), one a line, from standard input or a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class HostPlayer
	{
		public static int Main(string[] args)
		{
			var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			bool echo = args.Length > 0 || Console.IsInputRedirected;
			Host.Boot();
			string line;
			while (!Host.quitRequested && (line = input.ReadLine()) != null)
			{
				if (echo) Console.WriteLine("> " + line);
				Execute(line);
			}
			if (!Host.quitRequested) Host.Quit();
			return 0;
		}

		public static void Execute(string line)
		{
			var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return;
			string rest = string.Join(" ", words.Skip(1));
			KeyCode key;
			float seconds;
			switch (words[0])
			{
				case "tap":
					Tap(rest);
					Host.Frame();
					break;
				case "hold":
				case "release":
					Input.SetMouse(words[0] == "hold");
					Host.Frame();
					break;
				case "key":
					if (!Enum.TryParse(rest, true, out key))
					{
						Console.WriteLine("key: unknown key " + rest);
						break;
					}
					Input.SetKey(key, true);
					Host.Frame();
					Input.SetKey(key, false);
					Host.Frame();
					break;
				case "wait":
					if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					{
						Console.WriteLine("wait: not a number of seconds: " + rest);
						break;
					}
					for (int i = Mathf.RoundToInt(seconds / Host.FrameTime); i > 0 && !Host.quitRequested; i--) Host.Frame();
					break;
				case "show":
					Show();
					break;
				case "console":
					RunConsole(words.Skip(1).ToArray());
					Host.Frame();
					break;
				case "quit":
					Host.Quit();
					break;
				default:
					Console.WriteLine("Unknown command: " + line + " (tap NAME, hold, release, key NAME, wait SECONDS, show, console PATH [field=value ...], quit)");
					break;
			}
		}

		static void Tap(string name)
		{
			// A tap invokes onClick directly, without the pointer down, up and click events that a
			// touch sends through Unity's EventSystem.
			var button = Host.objects.Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<Button>())
				.FirstOrDefault(b => b != null && b.enabled && b.interactable);
			if (button == null)
			{
				Console.WriteLine("tap: no active, interactable button named " + name);
				return;
			}
			// An active button drawn over it (a child, drawn after it) takes the touch, as Unity's raycast does: the last one is on top.
			var cover = Host.Tree(button.gameObject).Skip(1).Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Button>())
				.LastOrDefault(b => b != null && b.enabled);
			if (cover != null) Console.WriteLine("tap: " + name + " is covered by " + cover.name);
			(cover ?? button).onClick.Invoke();
		}

		static void RunConsole(string[] words)
		{
			if (!MobileConsole.LogConsole.IsShown)
			{
				Console.WriteLine("console: the console is not open");
				return;
			}
			var values = new Dictionary<string, string>();
			var path = new List<string>();
			foreach (var w in words)
			{
				int eq = w.IndexOf('=');
				if (eq > 0) values[w.Substring(0, eq)] = w.Substring(eq + 1);
				else path.Add(w);
			}
			if (!MobileConsole.LogConsole.Run(string.Join(" ", path), values))
				Console.WriteLine("console: no command " + string.Join(" ", path) + " with fields " + string.Join(", ", values.Keys));
		}

		/// <summary>Each active canvas with its active texts, buttons and animator triggers; a popup is hidden until its Show trigger.</summary>
		static void Show()
		{
			foreach (var canvas in Host.objects.Where(g => g.activeInHierarchy && g.GetComponent<Canvas>() != null && !InCanvas(g.transform.parent)).ToList())
			{
				var animator = canvas.GetComponent<Animator>();
				if (animator != null && animator.lastTrigger != "Show") continue;
				var lines = new List<string>();
				Print(canvas, 1, lines);
				if (lines.Count > 0) Console.WriteLine("[" + canvas.name + "]\n" + string.Join("\n", lines));
			}
		}

		static bool InCanvas(Transform t)
		{
			return t != null && (t.GetComponent<Canvas>() != null || InCanvas(t.parent));
		}

		static void Print(GameObject go, int depth, List<string> lines)
		{
			var indent = new string(' ', depth * 2);
			foreach (var c in go.components)
			{
				string text = c is Text ? ((Text)c).text : c is TextMeshProUGUI ? ((TextMeshProUGUI)c).text : null;
				if (!string.IsNullOrEmpty(text)) lines.Add(indent + go.name + ": " + text.Replace("\n", "\\n"));
				if (c is Button) lines.Add(indent + "(" + go.name + ")" + (((Button)c).interactable ? "" : " not interactable"));
				if (c is Animator && ((Animator)c).lastTrigger != null) lines.Add(indent + go.name + " animator: " + ((Animator)c).lastTrigger);
				if (c is Animator && ((Animator)c).GetBool("Show")) lines.Add(indent + go.name + " animator: Show on");
				if (c is Image && ((Image)c).fillAmount < 1f) lines.Add(indent + go.name + ": " + Mathf.RoundToInt(((Image)c).fillAmount * 100) + "%");
			}
			foreach (Transform child in go.transform)
				if (child.gameObject.activeSelf) Print(child.gameObject, depth + 1, lines);
		}
	}
}
