// Stand-in for the studio's store service (AlreNor.Services.ExternalServices.IAP): it answers unpaid unless a test sets AnswerPaid; prices from StreamingAssets/Store.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Tools.Unity;
using Newtonsoft.Json.Linq;
using RSG;
using UnityEngine;
using UnityEngine.Purchasing;

namespace AlreNor.Services.ExternalServices.IAP
{
	public class IAPProduct
	{
		public readonly string id;
		public readonly ProductType type;

		public IAPProduct(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class IAPManager
	{
		public const string ProductPurchasedNotification = "ProductPurchased";
		/// <summary>Real seconds the store's dialog takes to answer.</summary>
		public const float StoreDelay = 1f;
		/// <summary>Set only by a test: the store answers paid.</summary>
		public static bool AnswerPaid;

		static IAPManager current;
		static MainThreadExecutor run;
		readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
		readonly Dictionary<string, string> prices = new Dictionary<string, string>();
		readonly HashSet<string> owned = new HashSet<string>();
		IPromise<ConfigurationBuilder> init;

		/// <summary>One store per run of the program (Host.Reset starts a new run).</summary>
		public static IAPManager Instance
		{
			get
			{
				if (current == null || run == null)
				{
					current = new IAPManager();
					run = MainThreadExecutor.instance;
				}
				return current;
			}
		}

		/// <summary>The products the store sells, with their prices, come from Store.json; fails when it sells none of them.</summary>
		public static IPromise<ConfigurationBuilder> Init(List<IAPProduct> list)
		{
			var m = Instance;
			if (m.init != null && m.init.CurState == PromiseState.Resolved) return m.init;
			var store = new JObject();
			StreamingAssets.GetObject("Store.json").Done(o => { store = (JObject)o.token; }, e => { });
			var builder = new ConfigurationBuilder();
			foreach (var item in list.Where(i => store[i.id] is JObject))
			{
				builder.AddProduct(item.id, item.type);
				m.products[item.id] = new Product(new ProductDefinition(item.id, item.type));
				string currency = (string)store[item.id]["currency"];
				string symbol = currency == "USD" ? "$" : currency == "EUR" ? "€" : currency == "GBP" ? "£" : currency + " ";
				m.prices[item.id] = symbol + ((decimal)store[item.id]["price"]).ToString("0.00", CultureInfo.InvariantCulture);
			}
			m.init = m.products.Count > 0 ? Promise<ConfigurationBuilder>.Resolved(builder) : Promise<ConfigurationBuilder>.Rejected(new Exception("IAP: no products available"));
			return m.init;
		}

		public bool IsInitialized() { return init != null && init.CurState == PromiseState.Resolved; }

		/// <summary>After StoreDelay: rejected as unpaid, or with AnswerPaid Complete and ProductPurchasedNotification.</summary>
		public IPromise<PurchaseProcessingResult> BuyProductID(string id)
		{
			if (!IsInitialized() || !products.ContainsKey(id)) return Promise<PurchaseProcessingResult>.Rejected(new Exception("IAP: cannot buy " + id));
			var result = new Promise<PurchaseProcessingResult>();
			Debug.Log("[Store] buy " + id + " for " + prices[id] + "?");
			Sequence.Create().AddRealTimeDelay(StoreDelay).AddAction(() =>
			{
				Debug.Log("[Store] purchase of " + id + (AnswerPaid ? " complete" : " failed: not paid"));
				if (!AnswerPaid)
				{
					result.Reject(new Exception("IAP: " + id + " not paid"));
					return;
				}
				if (products[id].definition.type != ProductType.Consumable) owned.Add(id);
				EventListenerCenter.Default.SetValueAndForceNotify(ProductPurchasedNotification, products[id]);
				result.Resolve(PurchaseProcessingResult.Complete);
			}).Run();
			return result;
		}

		/// <summary>After StoreDelay, with AnswerPaid: re-notifies the products bought; resolves whether there were any.</summary>
		public IPromise<bool> RestorePurchases()
		{
			if (!IsInitialized()) return Promise<bool>.Rejected(new Exception("IAP: not initialized"));
			var result = new Promise<bool>();
			Sequence.Create().AddRealTimeDelay(StoreDelay).AddAction(() =>
			{
				var bought = owned.Where(id => AnswerPaid).ToList();
				Debug.Log("[Store] restored: " + (bought.Count == 0 ? "nothing" : string.Join(", ", bought)));
				foreach (var id in bought) EventListenerCenter.Default.SetValueAndForceNotify(ProductPurchasedNotification, products[id]);
				result.Resolve(bought.Count > 0);
			}).Run();
			return result;
		}

		/// <summary>Null before Init or for a product the store does not sell.</summary>
		public JSONObject GetLocalizedInfos(string bundle)
		{
			if (!IsInitialized() || !prices.ContainsKey(bundle)) return null;
			var infos = new JSONObject();
			infos["localizedPriceString"] = prices[bundle];
			return infos;
		}
	}
}
