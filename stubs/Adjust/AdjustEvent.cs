// Stand-in for the Adjust SDK (com.adjust.sdk.AdjustEvent): an event token with revenue, transaction id and
// parameters, kept as given (UserAcquisitionEvent builds these).
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
            CallbackParameters = new Dictionary<string, string>();
            PartnerParameters = new Dictionary<string, string>();
        }

        public string EventToken { get; private set; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public string TransactionId { get; private set; }
        public Dictionary<string, string> CallbackParameters { get; private set; }
        public Dictionary<string, string> PartnerParameters { get; private set; }

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount;
            Currency = currency;
        }

        /// <summary>
        /// A repeated key overwrites the earlier value here and in addPartnerParameter; the Unity
        /// SDK's AdjustEvent appends each key and value to a list, keeping both.
        /// </summary>
        public void addCallbackParameter(string key, string value)
        {
            CallbackParameters[key] = value;
        }

        public void addPartnerParameter(string key, string value)
        {
            PartnerParameters[key] = value;
        }

        public void setTransactionId(string transactionId)
        {
            TransactionId = transactionId;
        }
    }
}
