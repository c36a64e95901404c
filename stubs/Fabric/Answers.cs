// Stand-in for Fabric Answers analytics (Fabric.Answers.Answers) as IAPManager calls it. Nothing is sent: logged
// purchases are kept for a test to read, with a log line each. (Fabric audio, namespace Fabric, is a separate stand-in in this folder.)
using System;
using System.Collections.Generic;

namespace Fabric.Answers
{
    public static class Answers
    {
        public sealed class LoggedPurchase
        {
            public decimal? Price;
            public string Currency;
            public bool? Success;
            public string ItemName;
            public string ItemType;
            public string ItemId;
            public Dictionary<string, object> CustomAttributes;
        }

        private static readonly object Gate = new object();
        private static readonly List<LoggedPurchase> purchases = new List<LoggedPurchase>();

        /// <summary>The purchases logged so far, in order.</summary>
        public static List<LoggedPurchase> Purchases
        {
            get { lock (Gate) { return new List<LoggedPurchase>(purchases); } }
        }

        public static void LogPurchase(decimal? price, string currency, bool? success, string itemName, string itemType, string itemId,
            Dictionary<string, object> customAttributes)
        {
            Console.WriteLine("[Answers] purchase " + itemId + " " + itemName + " " + price + " " + currency + " success=" + success + " "
                + Amplitude.Describe(customAttributes));
            lock (Gate)
            {
                purchases.Add(new LoggedPurchase
                {
                    Price = price,
                    Currency = currency,
                    Success = success,
                    ItemName = itemName,
                    ItemType = itemType,
                    ItemId = itemId,
                    CustomAttributes = customAttributes == null ? null : new Dictionary<string, object>(customAttributes)
                });
            }
        }
    }
}
