// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing): Initialize reports the store initialised, at
// once, with the builder's products (none owned, none with a receipt), or NoProductsAvailable if it has none.
// Purchases answer unpaid (OnPurchaseFailed with PaymentDeclined) unless a test armed one with
// StandInStore.PayNextPurchase. Apple restore reports success with nothing restored; there is no App Store receipt.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new StandInStore.Controller(listener);
            store.AddProducts(builder.products);
            StandInStore.Current = store;
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>
    /// Not part of Unity IAP: what a test reads from and says to the stand-in store. Nothing in the game calls it, so the
    /// store only answers paid after a test's own PayNextPurchase.
    /// </summary>
    public static class StandInStore
    {
        private static readonly object Gate = new object();
        private static readonly Queue<string[]> armedPayments = new Queue<string[]>();
        private static readonly List<string> purchaseRequests = new List<string>();
        private static readonly List<Product> pendingPurchases = new List<Product>();
        private static readonly List<Product> confirmedPurchases = new List<Product>();
        private static readonly Dictionary<string, ProductMetadata> metadata = new Dictionary<string, ProductMetadata>();
        private static int transactionCounter;

        internal static Controller Current { get; set; }

        /// <summary>The ids of every InitiatePurchase, in order.</summary>
        public static List<string> PurchaseRequests
        {
            get { lock (Gate) { return new List<string>(purchaseRequests); } }
        }

        /// <summary>
        /// Makes the next InitiatePurchase succeed: the product gets a transaction id and a receipt whose "Payload" holds
        /// the signed data ("json") and "signature" that IAPManager reads. Defaults are made up when not given.
        /// </summary>
        public static void PayNextPurchase(string signedData = null, string signature = null)
        {
            lock (Gate)
            {
                armedPayments.Enqueue(new[] { signedData, signature });
            }
        }

        public static void Reset()
        {
            lock (Gate)
            {
                armedPayments.Clear();
                purchaseRequests.Clear();
                pendingPurchases.Clear();
                confirmedPurchases.Clear();
                metadata.Clear();
            }
            Current = null;
        }

        private static ProductMetadata MetadataFor(string productId)
        {
            lock (Gate)
            {
                ProductMetadata found;
                return metadata.TryGetValue(productId, out found) ? found : new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m);
            }
        }

        private static string BuildReceipt(Product product, string transactionId, string signedData, string signature)
        {
            string data = signedData ?? global::MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "orderId", transactionId },
                { "productId", product.definition.id }
            });
            string payload = global::MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "json", data },
                { "signature", signature ?? "stand-in-signature" }
            });
            return global::MiniJSON.Json.Serialize(new Dictionary<string, object> { { "Payload", payload } });
        }

        internal sealed class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener listener;
            private readonly ProductCollection collection = new ProductCollection();

            public Controller(IStoreListener listener)
            {
                this.listener = listener;
            }

            public Action<Product> DeferredListener { get; private set; }

            public ProductCollection products
            {
                get { return collection; }
            }

            public void AddProducts(IEnumerable<ProductDefinition> definitions)
            {
                foreach (ProductDefinition definition in definitions)
                {
                    if (collection.WithID(definition.id) == null)
                    {
                        collection.Add(new Product(definition, MetadataFor(definition.id), true));
                    }
                }
            }

            public void InitiatePurchase(string productId)
            {
                string[] payment = null;
                lock (Gate)
                {
                    purchaseRequests.Add(productId);
                    if (armedPayments.Count > 0)
                    {
                        payment = armedPayments.Dequeue();
                    }
                }

                Product product = collection.WithID(productId);
                if (product == null)
                {
                    // When the id is unknown, an armed payment is put back so a later purchase
                    // spends it. It goes to the back of the queue, behind any payment armed since.
                    if (payment != null)
                    {
                        lock (Gate)
                        {
                            armedPayments.Enqueue(payment);
                        }
                    }
                    var unknown = new Product(new ProductDefinition(productId, productId, ProductType.Consumable), MetadataFor(productId), false);
                    listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (payment == null)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                string transactionId = "standin-" + System.Threading.Interlocked.Increment(ref transactionCounter);
                // A new Product reaches ProcessPurchase, so the one in products never gets a
                // receipt or a transaction id. In Unity IAP the purchased product is the
                // collection's own product, which then holds them.
                var paid = new Product(product.definition, product.metadata, true)
                {
                    transactionID = transactionId
                };
                paid.receipt = BuildReceipt(paid, transactionId, payment[0], payment[1]);
                PurchaseProcessingResult result = listener.ProcessPurchase(new PurchaseEventArgs(paid));
                lock (Gate)
                {
                    if (result == PurchaseProcessingResult.Pending)
                    {
                        pendingPurchases.Add(paid);
                    }
                    else
                    {
                        confirmedPurchases.Add(paid);
                    }
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                lock (Gate)
                {
                    if (product != null && pendingPurchases.Remove(product))
                    {
                        confirmedPurchases.Add(product);
                    }
                }
            }

            public void FetchAdditionalProducts(HashSet<ProductDefinition> definitions, Action successCallback, Action<InitializationFailureReason> failCallback)
            {
                // The fail callback is never called in this stub, whereas Unity IAP calls it when
                // the store cannot fetch the products.
                AddProducts(definitions);
                if (successCallback != null)
                {
                    successCallback();
                }
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                if (this is T)
                {
                    return (T)(object)this;
                }
                throw new ArgumentException("The stand-in store has no extension " + typeof(T));
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(true);
                }
            }

            public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
            {
                if (errorCallback != null)
                {
                    errorCallback();
                }
            }

            public void RegisterPurchaseDeferredListener(Action<Product> callback)
            {
                // The callback is only kept: this stub never reports a deferred purchase, whereas
                // Unity IAP calls it for purchases that are awaiting approval.
                DeferredListener = callback;
            }
        }
    }
}
