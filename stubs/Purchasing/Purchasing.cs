// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises at once and refuses
// every purchase as unpaid, unless a test has set StandardPurchasingModule.PaysForTests.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        /// <summary>
        /// Test-only: when true, a purchase of a configured product is paid (ProcessPurchase);
        /// otherwise every purchase fails with PaymentDeclined. Only a test's own code sets it.
        /// </summary>
        public static bool PaysForTests = false;

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// The store answers at once with OnInitialized.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized is called before Initialize returns. Unity IAP answers later and can
            // call OnInitializeFailed, which this stub never does.
            listener.OnInitialized(new StoreController(listener, builder.Products), new ExtensionProvider());
        }
    }

    internal class ExtensionProvider : IExtensionProvider
    {
    }

    internal class StoreController : IStoreController
    {
        private readonly IStoreListener _listener;
        private readonly List<Product> _products = new List<Product>();

        public StoreController(IStoreListener listener, List<ProductDefinition> definitions)
        {
            _listener = listener;
            foreach (var definition in definitions)
            {
                _products.Add(new Product(definition));
            }
        }

        /// <summary>
        /// Answers at once: an unknown id fails as ProductUnavailable, a known one is declined
        /// unless PaysForTests is set.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            // This stub answers inside InitiatePurchase, whereas Unity IAP reports the result
            // later.
            var product = _products.Find(p => p.definition.id == productId);
            if (product == null)
            {
                _listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)),
                    PurchaseFailureReason.ProductUnavailable);
            }
            else if (StandardPurchasingModule.PaysForTests)
            {
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}
