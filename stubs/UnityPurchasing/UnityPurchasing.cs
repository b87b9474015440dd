// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with no billing behind it. The configured products load (with no
// price from a store); every purchase fails unpaid unless a test sets UnityPurchasing.approveNextPurchase. Callbacks run at once.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable,
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        UserCancelled,
        PaymentDeclined,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString) { localizedPriceString = priceString; }

        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata("");
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool hasReceipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(IEnumerable<Product> products) { _products = products.ToArray(); }

        public Product WithID(string id) { return _products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        /// <summary>
        /// The modules are ignored here; in Unity IAP they choose and configure the store the
        /// products are bought from.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public IEnumerable<ProductDefinition> products { get { return _products; } }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (_products.All(p => p.id != id)) _products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Set by a test: the next purchase is paid (and this goes back to false). Otherwise purchases fail unpaid.</summary>
        public static bool approveNextPurchase;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (!builder.products.Any())
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new Store(listener, new ProductCollection(builder.products.Select(d => new Product(d))));
            listener.OnInitialized(store, store);
        }

        private class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener _listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                    _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                else if (!approveNextPurchase)
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                else
                {
                    approveNextPurchase = false;
                    product.hasReceipt = true;
                    // The listener's answer is dropped here; in Unity IAP a Pending answer leaves
                    // the purchase open until the game confirms it.
                    _listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
        }
    }
}
