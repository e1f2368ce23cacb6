// Stand-in for the studio's game server client (AlreNor SDK, GamingCloud / MetaGame): works locally on StreamingAssets/GamingCloud.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Unity;
using Newtonsoft.Json.Linq;
using RSG;
using UnityEngine;

namespace AlreNor
{
	public static class SDK
	{
		/// <summary>Loads the catalogue data and the saved state; rejects if the data file can't be read.</summary>
		public static IPromise<bool> InitServices()
		{
			return Services.GamingCloud.CloudStore.Run(() => true);
		}
	}
}

namespace AlreNor.Services.GamingCloud
{
	/// <summary>The server's content (the data file) and the player's state, saved as JSON in persistentDataPath/GamingCloud.json.</summary>
	internal static class CloudStore
	{
		internal static readonly Dictionary<string, ShopCategory> categories = new Dictionary<string, ShopCategory>();
		internal static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		static JObject data;
		static string loadedFrom;

		static string StatePath { get { return Path.Combine(Application.persistentDataPath, "GamingCloud.json"); } }

		/// <summary>Runs a call on the loaded data; what it throws rejects the promise.</summary>
		internal static IPromise<T> Run<T>(Func<T> call)
		{
			T result;
			try
			{
				Load();
				result = call();
			}
			catch (Exception e)
			{
				return Promise<T>.Rejected(e);
			}
			return Promise<T>.Resolved(result);
		}

		/// <summary>Reads the data file once, and the saved state whenever persistentDataPath changes (none: the data's defaults).</summary>
		internal static void Load()
		{
			if (data == null)
			{
				JObject json = null;
				StreamingAssets.GetObject("GamingCloud.json").Done(o => { json = (JObject)o.token; }, e => { throw e; });
				foreach (var c in ((JObject)json["categories"]).Properties())
				{
					var category = new ShopCategory(c.Name);
					foreach (var p in c.Value["products"])
						category.Products[(string)p["id"]] = new ShopProduct(c.Name, (string)p["id"], (string)p["name"], (int)p["order"], p["tags"].ToObject<List<string>>(), (string)p["icon"]);
					categories[c.Name] = category;
				}
				foreach (var a in ((JObject)json["achievements"]).Properties())
				{
					var achievement = new Achievement(a.Name);
					foreach (var t in a.Value)
						achievement.Thresholds.Add(new AchievementThreshold(achievement, (int)t["value"], (string)t["description"], t["rewards"].Select(r => Product(((string)r).Split('/')[0], ((string)r).Split('/')[1])).ToList()));
					achievements[a.Name] = achievement;
				}
				data = json;
			}
			if (loadedFrom == StatePath) return;
			var state = File.Exists(StatePath) ? JObject.Parse(File.ReadAllText(StatePath)) : new JObject();
			loadedFrom = StatePath;
			foreach (var c in categories.Values)
			{
				var d = data["categories"][c.Id];
				c.Activated = (string)(state["activated"]?[c.Id] ?? d["activated"]);
				foreach (var p in d["products"])
					c.Products[(string)p["id"]].quantity = (int)(state["quantities"]?[c.Id]?[(string)p["id"]] ?? p["quantity"] ?? 0);
			}
			foreach (var a in achievements.Values)
			{
				a.userValue = (int)(state["values"]?[a.Id] ?? 0);
				var claimed = state["claimed"]?[a.Id];
				foreach (var t in a.Thresholds) t.claimed = claimed != null && claimed.Any(v => (int)v == t.ThresholdValue);
			}
		}

		internal static void Save()
		{
			var state = new JObject(
				new JProperty("quantities", new JObject(categories.Values.Select(c => new JProperty(c.Id, new JObject(c.Products.Values.Select(p => new JProperty(p.ProductId, p.quantity))))))),
				new JProperty("activated", new JObject(categories.Values.Select(c => new JProperty(c.Id, c.Activated)))),
				new JProperty("values", new JObject(achievements.Values.Select(a => new JProperty(a.Id, a.userValue)))),
				new JProperty("claimed", new JObject(achievements.Values.Select(a => new JProperty(a.Id, new JArray(a.Thresholds.Where(t => t.claimed).Select(t => t.ThresholdValue)))))));
			Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
			File.WriteAllText(StatePath, state.ToString());
		}

		internal static ShopCategory Category(string id)
		{
			ShopCategory c;
			if (id == null || !categories.TryGetValue(id, out c)) throw new KeyNotFoundException("Unknown shop category: " + id);
			return c;
		}

		internal static ShopProduct Product(string categoryId, string productId)
		{
			ShopProduct p;
			if (productId == null || !Category(categoryId).Products.TryGetValue(productId, out p)) throw new KeyNotFoundException("Unknown product: " + categoryId + "/" + productId);
			return p;
		}

		internal static Achievement GetAchievement(string id)
		{
			Achievement a;
			if (id == null || !achievements.TryGetValue(id, out a)) throw new KeyNotFoundException("Unknown achievement: " + id);
			return a;
		}
	}
}

namespace AlreNor.Services.GamingCloud.Store { }

namespace AlreNor.Services.MetaGame.Data { }

namespace AlreNor.Services.MetaGame.IAPs { }

namespace AlreNor.Services.MetaGame.Rating { }

namespace AlreNor.Services.MetaGame.RemoteConfig
{
	public static class Media
	{
		/// <summary>No art is downloaded here: a blank sprite named after the url.</summary>
		public static IPromise<Sprite> GetSprite(string url)
		{
			return Promise<Sprite>.Resolved(new Sprite { name = url });
		}
	}
}

namespace AlreNor.Services.MetaGame.CrossPromotion
{
	public class CrossPromotionManager
	{
		public static CrossPromotionManager Instance { get; set; }
	}
}
