// Stand-in for Unity IAP's types (UnityEngine.Purchasing): data only; the store is AlreNor's IAPManager stand-in.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Plain data holders, and unlike Unity IAP, ConfigurationBuilder is made with new and takes no
	/// purchasing module.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductDefinition
	{
		public readonly string id;
		public readonly ProductType type;

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class Product
	{
		public readonly ProductDefinition definition;

		public Product(ProductDefinition definition) { this.definition = definition; }
	}

	public class ConfigurationBuilder
	{
		public readonly HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}
}

namespace UnityEngine.Purchasing.Extension { }

namespace UnityEngine.Purchasing.Security { }
