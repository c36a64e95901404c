// Stand-in for Unity IAP (UnityEngine.Purchasing): the module and builder IAPManager sets up before
// UnityPurchasing.Initialize. They keep the store, the products and the Google Play public key they are given.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum AndroidStore
    {
        GooglePlay
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule(AndroidStore store)
        {
            Store = store;
        }

        public AndroidStore Store { get; private set; }

        public static StandardPurchasingModule Instance(AndroidStore androidStore)
        {
            return new StandardPurchasingModule(androidStore);
        }
    }

    public class ConfigurationBuilder
    {
        private readonly HashSet<ProductDefinition> productSet = new HashSet<ProductDefinition>();
        private readonly GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();

        private ConfigurationBuilder(IPurchasingModule module)
        {
            Module = module;
        }

        public IPurchasingModule Module { get; private set; }

        public HashSet<ProductDefinition> products
        {
            get { return productSet; }
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules in rest are ignored in this stub, while Unity IAP's builder takes them
            // in beside the first.
            return new ConfigurationBuilder(first);
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions)
            {
                productSet.Add(definition);
            }
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            if (googlePlay is T)
            {
                return (T)(object)googlePlay;
            }
            throw new ArgumentException("The stand-in store has no configuration " + typeof(T));
        }

        private sealed class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            public string PublicKey { get; private set; }

            public void SetPublicKey(string key)
            {
                PublicKey = key;
            }
        }
    }
}
