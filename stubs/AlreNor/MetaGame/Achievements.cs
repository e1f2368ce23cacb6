// Stand-in for the studio's achievements service (AlreNor.Services.MetaGame.Achievements): user values and thresholds rewarding products.
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements
{
	public static class AchievementsController
	{
		public static IPromise<AchievementsCatalogue> GetAll()
		{
			return CloudStore.Run(() => new AchievementsCatalogue());
		}

		public static IPromise<Achievement> GetOne(string id)
		{
			return CloudStore.Run(() => CloudStore.GetAchievement(id));
		}

		/// <summary>Sets the user value and claims the thresholds reached (from scratch: every one up to the value) not claimed yet.</summary>
		public static IPromise<AchievementReward> SetUserValueAndClaim(string id, int value, bool claimFromScratch = false)
		{
			return CloudStore.Run(() => Claim(CloudStore.GetAchievement(id), value, claimFromScratch));
		}

		public static IPromise<AchievementReward> IncrementUserValueAndClaim(string id, int delta)
		{
			return CloudStore.Run(() =>
			{
				var achievement = CloudStore.GetAchievement(id);
				return Claim(achievement, achievement.userValue + delta, false);
			});
		}

		static AchievementReward Claim(Achievement achievement, int value, bool fromScratch)
		{
			var products = new List<ShopProduct>();
			foreach (var t in achievement.Thresholds.Where(t => !t.claimed && t.ThresholdValue <= value && (fromScratch || achievement.userValue < t.ThresholdValue)))
			{
				t.claimed = true;
				foreach (var p in t.Products.Where(p => !products.Contains(p)))
				{
					p.quantity = System.Math.Max(p.quantity, 1);
					products.Add(p);
				}
			}
			achievement.userValue = value;
			CloudStore.Save();
			return new AchievementReward { Products = products };
		}
	}
}

namespace AlreNor.Services.MetaGame.Achievements.Model
{
	public class AchievementsCatalogue { }

	/// <summary>One instance per achievement: its user value is live.</summary>
	public class Achievement
	{
		internal int userValue;
		internal readonly List<AchievementThreshold> Thresholds = new List<AchievementThreshold>();

		internal Achievement(string id)
		{
			Id = id;
		}

		public string Id { get; private set; }

		public int UserValue
		{
			get
			{
				CloudStore.Load();
				return userValue;
			}
		}
	}

	public class AchievementThreshold
	{
		internal bool claimed;
		internal readonly List<ShopProduct> Products;

		internal AchievementThreshold(Achievement owner, int value, string description, List<ShopProduct> products)
		{
			Achievement = owner;
			ThresholdValue = value;
			Description = description;
			Products = products;
		}

		public Achievement Achievement { get; private set; }
		public int ThresholdValue { get; private set; }
		public string Description { get; private set; }
	}

	public class AchievementReward
	{
		public List<ShopProduct> Products { get; internal set; }
	}
}
