// Stand-in for the Mobile Console asset: its commands ([ExecutableCommand]) run by the player's `console` input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MobileConsole
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ExecutableCommandAttribute : Attribute
	{
		public string name;
	}

	public abstract class Command
	{
		public abstract void InitDefaultVariableValue();
		public abstract void OnVariableValueLoaded();
		public abstract void OnValueChanged(string varName);
		public abstract void Execute();
	}

	public static class LogConsole
	{
		public static bool IsShown { get; private set; }

		static IEnumerable<Type> Commands()
		{
			return typeof(Command).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Command)) && t.GetCustomAttribute<ExecutableCommandAttribute>() != null);
		}

		public static void Show()
		{
			IsShown = true;
			// Writes the command names to the log; the asset opens its console window instead.
			Debug.Log("[Console] Commands: " + string.Join(", ", Commands().Select(t => t.GetCustomAttribute<ExecutableCommandAttribute>().name)));
		}

		/// <summary>As the console's UI does: sets the fields, calls OnValueChanged for each, then Execute.</summary>
		public static bool Run(string path, IDictionary<string, string> values)
		{
			var type = Commands().FirstOrDefault(t => t.GetCustomAttribute<ExecutableCommandAttribute>().name == path);
			if (type == null) return false;
			var command = (Command)Activator.CreateInstance(type);
			command.InitDefaultVariableValue();
			command.OnVariableValueLoaded();
			foreach (var pair in values)
			{
				var field = type.GetField(pair.Key);
				if (field == null) return false;
				field.SetValue(command, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair.Value, true) : Convert.ChangeType(pair.Value, field.FieldType));
				command.OnValueChanged(pair.Key);
			}
			Debug.Log("[Console] " + path + " " + string.Join(" ", values.Select(p => p.Key + "=" + type.GetField(p.Key).GetValue(command))));
			command.Execute();
			return true;
		}
	}
}
