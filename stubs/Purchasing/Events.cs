// Stand-in for Unity IAP (UnityEngine.Purchasing): the results and reasons the store reports to IAPManager.
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    /// <summary>Why a purchase did not go through; the stand-in store answers PaymentDeclined (unpaid).</summary>
    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined,
        ProductUnavailable
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public class PurchaseFailedEventArgs
    {
        internal PurchaseFailedEventArgs(Product purchasedProduct, PurchaseFailureReason reason, string message)
        {
            this.purchasedProduct = purchasedProduct;
            this.reason = reason;
            this.message = message;
        }

        public Product purchasedProduct { get; private set; }
        public PurchaseFailureReason reason { get; private set; }
        public string message { get; private set; }
    }
}
