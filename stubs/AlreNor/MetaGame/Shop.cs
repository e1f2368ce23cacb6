// Stand-in for the studio's shop service (AlreNor.Services.MetaGame.Shop): products of the local GamingCloud data, quantities, activated product.
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
	public static class ShopController
	{
		public static IPromise<ShopCatalogue> GetCatalogue()
		{
			return CloudStore.Run(() => new ShopCatalogue());
		}

		public static IPromise<ShopCategory> GetCategory(string id)
		{
			return CloudStore.Run(() => CloudStore.Category(id));
		}

		/// <summary>The category's activated product; null when none.</summary>
		public static IPromise<ShopProduct> GetCategoryActivated(string categoryId)
		{
			return CloudStore.Run(() =>
			{
				var category = CloudStore.Category(categoryId);
				ShopProduct product;
				return category.Activated != null && category.Products.TryGetValue(category.Activated, out product) ? product : null;
			});
		}

		/// <summary>Makes an owned product the activated one of its category; rejects when not owned.</summary>
		public static IPromise<ShopProduct> ActivateProduct(ShopProduct product)
		{
			return CloudStore.Run(() =>
			{
				if (product.quantity <= 0) throw new InvalidOperationException("Product not owned: " + product.ProductId);
				CloudStore.Category(product.CategoryId).Activated = product.ProductId;
				CloudStore.Save();
				return product;
			});
		}

		/// <summary>Owns the product: quantity at least 1.</summary>
		public static IPromise<ShopProduct> UnlockShopProduct(string categoryId, string productId)
		{
			return CloudStore.Run(() =>
			{
				var product = CloudStore.Product(categoryId, productId);
				product.quantity = Math.Max(product.quantity, 1);
				CloudStore.Save();
				return product;
			});
		}
	}

	public class ShopCatalogue
	{
		public IPromise<int> SetProductQuantity(ShopProductRef product, bool sync = true)
		{
			return CloudStore.Run(() => CloudStore.Product(product.CategoryId, product.ProductId).Set(product.Quantity));
		}
	}

	public class ShopCategory
	{
		internal string Activated;

		internal ShopCategory(string id)
		{
			Id = id;
			Products = new Dictionary<string, ShopProduct>();
		}

		public string Id { get; private set; }

		public Dictionary<string, ShopProduct> Products { get; private set; }
	}

	/// <summary>One instance per product for the whole program: everyone holding it sees its quantity.</summary>
	public class ShopProduct
	{
		internal int quantity;

		internal ShopProduct(string categoryId, string id, string name, int order, List<string> tags, string icon)
		{
			CategoryId = categoryId;
			ProductId = id;
			Name = name;
			Order = order;
			Tags = tags;
			IconURL = icon;
		}

		public string CategoryId { get; private set; }
		public string ProductId { get; private set; }
		public string Name { get; private set; }
		public int Order { get; private set; }
		public List<string> Tags { get; private set; }
		public string IconURL { get; private set; }

		public bool IsOwned
		{
			get
			{
				CloudStore.Load();
				return quantity > 0;
			}
		}

		public IPromise<int> AddQuantity(int amount, bool sync = true)
		{
			return CloudStore.Run(() => Set(quantity + amount));
		}

		public IPromise<int> SetQuantity(int value)
		{
			return CloudStore.Run(() => Set(value));
		}

		/// <summary>The achievement threshold whose reward holds this product; rejected when none.</summary>
		public IPromise<AchievementThreshold> GetAchievementThreshold(bool forceRefresh = false)
		{
			return CloudStore.Run(() => CloudStore.achievements.Values.SelectMany(a => a.Thresholds).FirstOrDefault(t => t.Products.Contains(this))
				?? throw new KeyNotFoundException("No achievement rewards " + ProductId));
		}

		public ShopProductRef GetProductRef()
		{
			CloudStore.Load();
			return new ShopProductRef { CategoryId = CategoryId, ProductId = ProductId, Quantity = quantity };
		}

		internal int Set(int value)
		{
			quantity = Math.Max(0, value);
			CloudStore.Save();
			return quantity;
		}
	}

	public class ShopProductRef
	{
		public string CategoryId { get; internal set; }
		public string ProductId { get; internal set; }
		public int Quantity { get; set; }
	}
}
