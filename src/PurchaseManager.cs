/*
 * Handles one in-app purchase at a time. RequestPurchase records the product details and
 * callbacks, checks that the store and the server are ready, asks ProfileManager to pre-validate,
 * and then starts the store purchase through IAPManager. The store result arrives in
 * PurchaseEventHandler, which reports through the post-purchase callback and sends successful
 * receipts to the server. ValidatePurchaseHandler then decides whether IAPManager confirms the
 * transaction, and it calls the validation callback. A non-null _validatingProduct marks a
 * validation in progress, which blocks new requests and defers further successful purchase events.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;


public sealed class PurchaseManager : MonoSingletonAuto<PurchaseManager>
{
    public enum PurchaseErrorCodes
    {
        Populate,
        Cache,
        Restricted,
        Network,
        Validating,
        Completed,
        Cancelled,
        PreFailed,
        Failed,
        Invalid,
        InvalidCanRetry,
        None
    }

    public delegate void PostPurchaseHandlerDel(PurchaseErrorCodes errorCode, string errorText);

    private string _purchaseStoreName, _purchaseIapId, _purchaseCurrencyCode, _purchaseUid, _purchaseOfferFID;
    private int _purchaseGoldQuantity;
    private float _purchaseTotalPricePaid;
    private PostPurchaseHandlerDel _postPurchaseHandler;
    private Action<bool, bool> _postPurchaseValidationHandler;
    private Product _validatingProduct;
    
    public bool PurchaseWasValidated { get; set; }
    
    /// <summary>
    /// The string getters lowercase their values and turn null into an empty string through
    /// FixLower.
    /// </summary>
    public string PurchaseStoreName
    {
        get { return FixLower(_purchaseStoreName); }
        private set { _purchaseStoreName = value; }
    }

    public string PurchaseIapId
    {
        get { return FixLower(_purchaseIapId); }
        private set { _purchaseIapId = value; }
    }

    public int PurchaseGoldQuantity
    {
        get { return _purchaseGoldQuantity; }
        private set { _purchaseGoldQuantity = value; }
    }

    public float PurchaseTotalPricePaid
    {
        get { return _purchaseTotalPricePaid; }
        private set { _purchaseTotalPricePaid = value; }
    }

    public string PurchaseCurrencyCode
    {
        get { return FixLower(_purchaseCurrencyCode); }
        private set { _purchaseCurrencyCode = value; }
    }

    public string PurchaseUid
    {
        get { return FixLower(_purchaseUid); }
        private set { _purchaseUid = value; }
    }

    public string PurchaseOfferFID
    {
        get { return _purchaseOfferFID; }
        private set { _purchaseOfferFID = value; }
    }

    /// <summary>
    /// Clears the recorded purchase details; the callbacks and any validation in progress are left
    /// unchanged.
    /// </summary>
    public void PrepareToPurchase()
    {
        _purchaseStoreName = string.Empty;
        _purchaseIapId = string.Empty;
        _purchaseGoldQuantity = 0;
        _purchaseTotalPricePaid = 0;
        _purchaseCurrencyCode = string.Empty;
        _purchaseUid = string.Empty;
        _purchaseOfferFID = string.Empty;
    }

    public void RequestPurchase(string offerFID, IAPManager.IapItem item, PostPurchaseHandlerDel postPurchaseHandler, Action<bool, bool> postPurchaseValidationHandler)
    {
        PurchaseStoreName = MonoSingletonAuto<IAPManager>.Instance.StoreName;
        PurchaseIapId = item.ProductId;
        PurchaseGoldQuantity = item.Quantity;
        PurchaseTotalPricePaid = (float) item.LocalizedPrice;
        PurchaseCurrencyCode = item.IsoCurrencyCode;
        PurchaseOfferFID = offerFID;
        _postPurchaseHandler = postPurchaseHandler;
        _postPurchaseValidationHandler = postPurchaseValidationHandler;

        // The checks run in this order, so a store that cannot purchase reports Restricted even
        // when initialisation also failed. Each failed check reports through the post-purchase
        // callback and ends the request.
        var initErrorCode = MonoSingletonAuto<IAPManager>.Instance.GetInitErrorCode();
        if (!MonoSingletonAuto<IAPManager>.Instance.CanPurchase)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Restricted, string.Empty);
        }
        else if (initErrorCode != IAPManager.ErrorCodes.OK)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Cache, string.Empty);
        }
        else if (IsValidating)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Validating, string.Empty);
        }
        else if (!isProfileAccessible)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Network, string.Empty);
        }
        else
        {
            var debugData = "{}";
            // The store purchase starts only after the server answers without error. Only a
            // StartPurchase failure is reported from here; the store's result comes later through
            // PurchaseEventHandler.
            MonoSingletonAuto<ProfileManager>.Instance.RequestPurchasePreValidate(PurchaseIapId, offerFID, debugData, delegate(bool error)
            {
                if (!error)
                {
                    var err = MonoSingletonAuto<IAPManager>.Instance.StartPurchase(PurchaseIapId);
                    if (err != IAPManager.ErrorCodes.OK)
                    {
                        PostPurchaseHandler(PurchaseErrorCodes.PreFailed, err.ToString());
                    }
                }
            });
        }
    }

    /// <summary>
    /// The callback fires at most once, because it is cleared after it is invoked; a later result
    /// cannot report the same purchase twice.
    /// </summary>
    private void PostPurchaseHandler(PurchaseErrorCodes errorCode, string errorText)
    {
        if (_postPurchaseHandler != null)
        {
            _postPurchaseHandler.Invoke(errorCode, errorText);
            _postPurchaseHandler = null;
        }
    }

    /// <summary>
    /// Copies the current and previous gem counts of each offer into IAPManager's product data; the
    /// return value is always 0.
    /// </summary>
    public int UpdateIapQuantities(string[] offerIDs)
    {
        foreach (var fid in offerIDs)
        {
            var data = MonoSingletonAuto<OfferManager>.Instance.GetOffer(fid);
            string productId = data.iapID;
            int quantity = data.gems;
            int oldQuantity = data.gemsPrevious;
            MonoSingletonAuto<IAPManager>.Instance.SetVirtualData(productId, quantity, oldQuantity);
        }

        return 0;
    }

    public bool IsValidating
    {
        get { return _validatingProduct != null; }
    }

    /// <summary>
    /// The return value tells the caller whether to close the transaction now, and it starts from
    /// the purchaseCloseNow setting.
    /// </summary>
    public bool PurchaseEventHandler(IAPManager.PurchaseEventData purchaseEventData)
    {
        bool close = CloseNow;
        try
        {

            var thisIapId = purchaseEventData.ProductId ?? string.Empty;
            var txId = string.Empty;
            if (purchaseEventData.Product != null)
            {
                txId = (purchaseEventData.Product.transactionID != null) ? purchaseEventData.Product.transactionID : string.Empty;
            }
            PurchaseErrorCodes errorCode;
            string errorText;
            
            if (purchaseEventData.Success)
            {
                // A successful purchase starts server validation and reports Completed straight
                // away, before the server has answered.
                if (!IsValidating)
                {
                    ValidatePurchase(purchaseEventData, txId);
                    errorCode = PurchaseErrorCodes.Completed;
                    errorText = string.Empty;
                    PostPurchaseHandler(errorCode, errorText);
                }
                else
                {
                    // While another receipt is being validated, this purchase is only logged and
                    // is not closed.
                    close = false;
                    Debug.LogWarning("Purchase Defer : " + thisIapId + ":" + txId);
                }
            }
            else
            {
                // A user cancellation maps to Cancelled and any other reason to Failed. The text
                // joins the reason and the message with '!', and a failed transaction is always
                // closed.
                errorCode = (purchaseEventData.Reason == PurchaseFailureReason.UserCancelled) ? PurchaseErrorCodes.Cancelled : PurchaseErrorCodes.Failed;
                errorText = purchaseEventData.Reason.ToString() + '!' + purchaseEventData.Message;
                PostPurchaseHandler(errorCode, errorText);
                close = true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            // Clearing the product after an exception keeps IsValidating from blocking later
            // purchases.
            _validatingProduct = null;
        }

        return close;
    }

    private static bool CloseNow
    {
        // Defaults to true when the meta constants have not been loaded.
        get { return ((MetaConstsManager.metaConsts != null) ? MetaConstsManager.metaConsts.purchaseCloseNow : true); }
    }

    private void ValidatePurchase(IAPManager.PurchaseEventData purchaseEventData, string txid)
    {
        var product = purchaseEventData.Product;
        // Setting this makes IsValidating true until ValidatePurchaseHandler clears it.
        _validatingProduct = product;
        // The debug payload carries the uid, the total price paid, the currency code and the
        // transaction ID as JSON.
        var dictionary = new Dictionary<string, object>();
        dictionary["uid"] = PurchaseUid;
        dictionary["tprip"] = PurchaseTotalPricePaid;
        dictionary["curr"] = PurchaseCurrencyCode;
        dictionary["txid"] = txid;
        var purchaseDebugData = JsonMapper.ToJson(dictionary);
        MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseValidateGoogle2(purchaseEventData.ReceiptData0, purchaseEventData.ReceiptData1,  _purchaseOfferFID,
            purchaseDebugData,
            ValidatePurchaseHandler);
    }

    private void ValidatePurchaseHandler(bool serverError)
    {
        bool close = true;
        var gracefulFail = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail;
        var validResponse = true;
        // With no error, the purchase is confirmed as valid. A server error, or a graceful failure
        // whose message contains "21005", leaves the transaction unconfirmed. Any other graceful
        // failure confirms it as invalid.
        if (serverError || gracefulFail)
        {
            validResponse = false;
            var errorString = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
            if (serverError)
            {
                close = false;
            }
            else if (!string.IsNullOrEmpty(errorString) && errorString.Contains("21005"))
            {
                close = false;
            }
        }

        if (close)
        {
            MonoSingletonAuto<IAPManager>.Instance.ConfirmPurchase(_validatingProduct, validResponse, !CloseNow);
        }

        // The product is released in every outcome, so a new purchase can start even when the
        // transaction was left unconfirmed.
        _validatingProduct = null;
        PurchaseWasValidated = validResponse;
        
        if (_postPurchaseValidationHandler != null)
        {
            _postPurchaseValidationHandler.Invoke(serverError, gracefulFail);
            _postPurchaseValidationHandler = null;
        }
    }

    private static string FixLower(string str)
    {
        return (string.IsNullOrEmpty(str) ? string.Empty : str.ToLower());
    }

    /// <summary>
    /// True only when both the ProfileManager and ServerDataManager instances are valid and
    /// ProfileManager reports it is safe to send a request.
    /// </summary>
    private static bool isProfileAccessible
    {
        get
        {
            var result = false;
            if (MonoSingletonAuto<ProfileManager>.ValidInstance() && MonoSingletonAuto<ServerDataManager>.ValidInstance())
            {
                result = MonoSingletonAuto<ProfileManager>.Instance.SafeToRequest();
            }
            return result;
        }
    }
}
