/*
 * Runs Google Play in-app purchases through Unity IAP as a singleton store listener. Init builds
 * product definitions from three id arrays and starts asynchronous initialization; the store
 * callbacks then set the flags that GetInitErrorCode turns into one status code, and after success
 * later Init calls go through AddProducts to fetch extra products. Each successful fetch rebuilds
 * the IapItems list from the controller. StartPurchase only asks the store to buy; the result
 * comes back through ProcessPurchase or OnPurchaseFailed, which hand a PurchaseEventData to the
 * caller's delegate, whose bool decides whether the transaction is completed. Public calls log
 * exceptions and return an ErrorCodes value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Default;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

public sealed class IAPManager : MonoSingletonAuto<IAPManager>, IStoreListener {

    /// <summary>
    /// One entry per store product, created by UpdateIapItems. The price and text properties fall
    /// back to 0 or an empty string when there is no metadata, so callers never see null.
    /// </summary>
    public class IapItem {

        public string ProductId;
        public int Quantity;
        public int OfferQuantity;
        public bool AvailableToPurchase;
        internal ProductMetadata ItemInfo;
        internal ProductType ItemType;

        public decimal LocalizedPrice { get { return ( ItemInfo != null ) ? ItemInfo.localizedPrice : 0m; } }
        public string LocalizedPriceString { get { return ( ItemInfo != null ) ? ( ItemInfo.localizedPriceString ?? string.Empty ) : string.Empty; } }
        public string IsoCurrencyCode { get { return ( ItemInfo != null ) ? ( ItemInfo.isoCurrencyCode ?? string.Empty ) : string.Empty; } }
        public string LocalizedTitle { get { return ( ItemInfo != null ) ? ( ItemInfo.localizedTitle ?? string.Empty ) : string.Empty; } }
        public string LocalizedDescription { get { return ( ItemInfo != null ) ? ( ItemInfo.localizedDescription ?? string.Empty ) : string.Empty; } }
        public int IapType { get { return (int)ItemType; } }

        /// <summary>
        /// Replaces the store metadata, so the properties above return these values until the next
        /// UpdateIapItems call builds new items from the controller.
        /// </summary>
        public void SetData( string priceString, string title, string description, string currencyCode, decimal localizedPrice ) {
            ItemInfo = new ProductMetadata( priceString, title, description, currencyCode, localizedPrice );
        }
    }

    /// <summary>
    /// Passed to the purchase delegate on success from ProcessPurchase and on failure from
    /// OnPurchaseFailed. Receipt and currency conversion fields are filled only on success; Reason
    /// and Message only on failure.
    /// </summary>
    public class PurchaseEventData {

        public bool Success;
        public bool Restored;
        public Product Product;
        public string ProductId;
        public string TransactionId;
        public PurchaseFailureReason Reason;
        public string Message;
        public string ReceiptData0;
        public string ReceiptData1;
        public float ConversionRate;
        public string ConversionFile;
        public bool CurrencyConverted;
        public int ConversionErrorCode;
        public float ConvertedPrice;
    }

    /// <summary>
    /// OK is an alias with the same value as Ok. The NotInitialised variants after
    /// NotInitialisedPurchasingUnavailable come from ConvertFailCode.
    /// </summary>
    public enum ErrorCodes {
        Ok,
        OK = Ok,
        Exception,
        NotInitialised,
        AddingIaps,
        RestoringIaps,
        RefreshingReceipt,
        IapUnknown,
        IapUnvailable,
        Restricted,
        NotInitialisedPurchasingUnavailable,
        NotInitialisedNoProductsAvailable,
        NotInitialisedAppNotKnown,
        NotInitialisedOther
    }

    /// <summary>
    /// ConfirmPurchase maps its success flag to Purchased or Failed for TrackingRegisterPurchase.
    /// </summary>
    enum PurchaseState {
        Purchasing,
        Purchased,
        Failed,
        Restored
    }

    /// <summary>
    /// The return value steers the transaction: in ProcessPurchase true gives Complete and false
    /// gives Pending; in OnPurchaseFailed it becomes the closeTransaction argument of
    /// ConfirmPurchase.
    /// </summary>
    public delegate bool PurchaseEventDel( PurchaseEventData purchaseEventData );
    public delegate void PurchaseSuccessDel();
    public delegate void PurchaseFailureDel( ErrorCodes failureReason );

    /// <summary>
    /// Test switches. The start-fail, confirm-skip and skip-verify flags are reset to false by the
    /// method that reads them, so each acts once; the force-crash flag stays set.
    /// </summary>
    public static bool DebugStartPurchaseFail = false;
    public static bool DebugConfirmPurchaseSkip = false;
    public static bool DebugProcessPurchaseForceCrash = false;
    public static bool DebugProcessPurchaseSkipVerify = false;

    List<IapItem> _iapItems = new List<IapItem>();
    /// <summary>
    /// Only read by GetInitErrorCode once OnInitializeFailed has set _initialProductAddError.
    /// </summary>
    InitializationFailureReason _initStatus;
    bool _initialProductAddStarted = false;
    bool _initialProductAddCompleted = false;
    bool _initialProductAddError = false;
    bool _extraProductAddStarted = false;
    bool _extraProductAddCompleted = false;
    bool _extraProductAddError = false;
    bool _isRestoringProducts = false;
    bool _isRefreshingReceipt = false;
    string _storeName = string.Empty;
    PurchaseEventDel _purchaseEventDel = null;
    PurchaseSuccessDel _initSuccessDel = null;
    PurchaseFailureDel _initFailureDel = null;
    PurchaseSuccessDel _addSuccessDel = null;
    PurchaseFailureDel _addFailureDel = null;
    ConfigurationBuilder _builder = null;
    IStoreController _controller = null;
    IAppleExtensions _appleExtensions = null;
    /// <summary>
    /// Incremented by every Init and AddProducts call and only used in log lines; an Init after
    /// completion counts twice because it forwards to AddProducts.
    /// </summary>
    int _initAddCount = 0;

    public List<IapItem> IapItems { get { return _iapItems; } }
    /// <summary>
    /// True only when initialization finished and no extra fetch, restore or receipt refresh is
    /// running.
    /// </summary>
    public bool CanUse { get { return ( GetInitErrorCode() == ErrorCodes.Ok ); } }
    public bool InitialProductAddCompleted { get { return _initialProductAddCompleted; } }
    public bool CanPurchase { get { return true; } }
    public string StoreName { get { return _storeName; } }

    /// <summary>
    /// Linear search returning the first item with that id; an unknown id logs a warning and
    /// returns null.
    /// </summary>
    public IapItem Item( string id ) {
        IapItem item = IapItems.FirstOrDefault( x => ( x.ProductId == id ) );
        if ( item == null ) {
            Debug.LogWarning( "Unknown iap : " + id );
        }

        return item;
    }

    /// <summary>
    /// An index at or past Count logs a warning and returns null.
    /// </summary>
    public IapItem Item( int itemInd ) {
        if ( itemInd < IapItems.Count ) {
            return IapItems[itemInd];
        }

        Debug.LogWarning( "Bad iap index : " + itemInd );

        return null;
    }

    /// <summary>
    /// The order of checks sets priority: a recorded init failure is reported before the completion
    /// check, so a failed initialization yields its specific code instead of NotInitialised.
    /// Example: after OnInitialized with a restore running, the result is RestoringIaps.
    /// </summary>
    public ErrorCodes GetInitErrorCode() {
        if ( !_initialProductAddStarted ) {
            return ErrorCodes.NotInitialised;
        }

        if ( _initialProductAddError ) {
            return ConvertFailCode( _initStatus );
        }

        if ( !_initialProductAddCompleted ) {
            return ErrorCodes.NotInitialised;
        }

        if ( _extraProductAddStarted && !_extraProductAddCompleted ) {
            return ErrorCodes.AddingIaps;
        }

        if ( _isRestoringProducts ) {
            return ErrorCodes.RestoringIaps;
        }

        if ( _isRefreshingReceipt ) {
            return ErrorCodes.RefreshingReceipt;
        }

        return ErrorCodes.Ok;
    }

    /// <summary>
    /// The first call stores the purchase and init delegates and starts initialization. A call
    /// while that is still waiting, or after OnInitializeFailed (the started flag stays set),
    /// returns NotInitialised without retrying. After completion the call forwards to AddProducts
    /// and its purchase and init delegates are ignored.
    /// </summary>
    public ErrorCodes Init( PurchaseEventDel purchaseEventDel, string[] consumableIds, string[] nonConsumableIds, string[] subscriptionIds, PurchaseSuccessDel initSuccessDel = null, PurchaseFailureDel initFailureDel = null,
                            PurchaseSuccessDel addSuccessDel = null, PurchaseFailureDel addFailureDel = null ) {
        Debug.Log( "IAPManager.Init " + ( _initAddCount++ ) );
        ErrorCodes errorCode = ErrorCodes.Ok;
        if ( !_initialProductAddCompleted ) {
            try {
                if ( !_initialProductAddStarted ) {
                    _purchaseEventDel = purchaseEventDel;
                    _initSuccessDel = initSuccessDel;
                    _initFailureDel = initFailureDel;

                    // The store name and purchasing module are fixed to Google Play.
                    _storeName = "GooglePlay";
                    var module = StandardPurchasingModule.Instance( AndroidStore.GooglePlay );

                    // Each id becomes a definition using the same string as id and store-specific
                    // id; a null array adds nothing.
                    var products = new HashSet<ProductDefinition>();
                    AddProducts( products, consumableIds, ProductType.Consumable );
                    AddProducts( products, nonConsumableIds, ProductType.NonConsumable );
                    AddProducts( products, subscriptionIds, ProductType.Subscription );

                    _builder = ConfigurationBuilder.Instance( module );
                    _builder.AddProducts( products );
                    _builder.Configure<IGooglePlayConfiguration>().SetPublicKey( ZALVATIA.EPSBuildSettings.AndroidGooglePublicKey );

                    // Set before Initialize so GetInitErrorCode reports NotInitialised rather than
                    // not started while the store callback is pending.
                    _initialProductAddStarted = true;
                    _initialProductAddCompleted = false;
                    _initialProductAddError = false;
                    UnityPurchasing.Initialize( this, _builder );
                    Debug.Log( "IAPManager.Init:end " + _initAddCount );
                } else {
                    errorCode = ErrorCodes.NotInitialised;
                }
            } catch ( Exception e ) {
                Debug.LogException( e );
                errorCode = ErrorCodes.Exception;
                // Clearing the flag lets a later Init start over after an exception.
                _initialProductAddStarted = false;
            }
        } else {
            errorCode = AddProducts( consumableIds, nonConsumableIds, subscriptionIds, addSuccessDel, addFailureDel );
        }

        return errorCode;
    }

    /// <summary>
    /// Only runs when the state is Ok, so it is refused before initialization and while another
    /// fetch, restore or refresh runs, returning that blocking code. The delegates are kept in
    /// fields and replaced on each accepted call.
    /// </summary>
    public ErrorCodes AddProducts( string[] consumableIds, string[] nonConsumableIds, string[] subscriptionIds, PurchaseSuccessDel addSuccessDel = null, PurchaseFailureDel addFailureDel = null ) {
        Debug.Log( "IAPManager.AddProducts " + ( _initAddCount++ ) );
        ErrorCodes errorCode = GetInitErrorCode();
        try {
            if ( errorCode == ErrorCodes.Ok ) {
                _addSuccessDel = addSuccessDel;
                _addFailureDel = addFailureDel;

                var products = new HashSet<ProductDefinition>();
                AddProducts( products, consumableIds, ProductType.Consumable );
                AddProducts( products, nonConsumableIds, ProductType.NonConsumable );
                AddProducts( products, subscriptionIds, ProductType.Subscription );

                // Marks the fetch complete and rebuilds IapItems before calling the success
                // delegate, so the delegate sees the new products.
                Action initCompletedDel = () =>
                {
                    try {
                        _extraProductAddCompleted = true;
                        _extraProductAddError = false;
                        UpdateIapItems();
                        if ( _addSuccessDel != null ) {
                            _addSuccessDel.Invoke();
                        }
                    } catch ( Exception e ) {
                        Debug.LogException( e );
                    }
                };

                // Records the error and reports the failure reason through the same mapping used
                // for initialization.
                Action<InitializationFailureReason> initFailedDel = ( reason ) =>
                {
                    try {
                        _extraProductAddError = true;
                        if ( _addFailureDel != null ) {
                            _addFailureDel.Invoke( ConvertFailCode( reason ) );
                        }
                    } catch ( Exception e ) {
                        Debug.LogException( e );
                    }
                };

                // Set before the fetch so GetInitErrorCode returns AddingIaps until one of the
                // callbacks runs.
                _extraProductAddStarted = true;
                _extraProductAddCompleted = false;
                _extraProductAddError = false;
                _controller.FetchAdditionalProducts( products, initCompletedDel, initFailedDel );
                Debug.Log( "IAPManager.AddProducts:end " + _initAddCount );
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            errorCode = ErrorCodes.Exception;
            _extraProductAddStarted = false;
        }

        return errorCode;
    }

    public void StartPurchaseCleanUp( int delay ) {
    }

    /// <summary>
    /// Checks in order the init state, that the id is known, CanPurchase and store availability,
    /// then asks the store to buy. Ok only means the request was sent; the outcome arrives later in
    /// ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public ErrorCodes StartPurchase( string productId ) {
        ErrorCodes errorCode;
        try {
            // A null id becomes empty so the lookup and logging below do not fail on null.
            productId = productId ?? string.Empty;
            if ( DebugStartPurchaseFail ) {
                Debug.Log( "DebugStartPurchaseFail" );
                DebugStartPurchaseFail = false;
                // The altered id matches no item, so the call returns IapUnknown.
                productId += "Z";
            }

            Debug.Log( "IAPManager.StartPurchase " + productId );
            errorCode = GetInitErrorCode();
            if ( errorCode == ErrorCodes.Ok ) {
                var iap = Item( productId );
                if ( iap == null ) {
                    errorCode = ErrorCodes.IapUnknown;
                } else if ( !CanPurchase ) {
                    errorCode = ErrorCodes.Restricted;
                } else if ( !iap.AvailableToPurchase ) {
                    errorCode = ErrorCodes.IapUnvailable;
                } else {
                    _controller.InitiatePurchase( productId );
                }
            }

            if ( errorCode != ErrorCodes.Ok ) {
                Debug.Log( "IAPManager.StartPurchase:" + productId + " :" + errorCode );
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            errorCode = ErrorCodes.Exception;
        }

        return errorCode;
    }

    /// <summary>
    /// Returns IapUnknown and does nothing when the product, definition or id is missing. The store
    /// transaction is closed only when the state is Ok and closeTransaction is true, but tracking
    /// and analytics run for any product with an id whatever the state.
    /// </summary>
    public ErrorCodes ConfirmPurchase( Product product, bool purchaseSuccess, bool closeTransaction = false ) {
        ErrorCodes errorCode = ErrorCodes.IapUnknown;
        try {
            Debug.Log( "IAPManager.ConfirmPurchase" );
            var productId = ( product != null && product.definition != null && product.definition.id != null ) ? product.definition.id : string.Empty;
            if ( !string.IsNullOrEmpty( productId ) ) {
                errorCode = GetInitErrorCode();
                Debug.Log( productId + " : " + errorCode );
                // Returns before the transaction is closed and before tracking and analytics.
                if ( DebugConfirmPurchaseSkip ) {
                    Debug.Log( "DebugConfirmPurchaseSkip" );
                    DebugConfirmPurchaseSkip = false;
                    return ErrorCodes.Ok;
                }

                if ( ( errorCode == ErrorCodes.Ok ) && closeTransaction ) {
                    _controller.ConfirmPendingPurchase( product );
                    
                }

                TrackingRegisterPurchase( product, purchaseSuccess ? PurchaseState.Purchased : PurchaseState.Failed );
                AnalyticsNotifyPurchaseConfirmed( product, purchaseSuccess);
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            errorCode = ErrorCodes.Exception;
        }

        return errorCode;
    }

    /// <summary>
    /// Sends purchase analytics. The conversion rate defaults to 1 and the converted price is the
    /// local price divided by it when the lookup succeeds, e.g. 4.99 with rate 1.25 gives 3.992.
    /// The Answers log always runs; the detailed event and the acquisition event run only when the
    /// purchase succeeded and the conversion flag is set.
    /// </summary>
    void AnalyticsNotifyPurchaseConfirmed( Product product, bool purchaseState ) {
        float xr = 1f;
        float cp = 1f;
        string cf = string.Empty;
        bool cc = false;
        int ce = -1;
        bool result = false;

        // Fills file, error code, rate and converted flag by reference; the returned bool decides
        // whether the converted price is computed.
        result = Analytics.Instance.TryGetResponseVariables( ref cf, ref ce, ref xr, ref cc );
        if ( result ) {
            cp = ( float )product.metadata.localizedPrice / xr;
        }

        try {
            Fabric.Answers.Answers.LogPurchase( product.metadata.localizedPrice, product.metadata.isoCurrencyCode, purchaseState && cc,
                                                  product.metadata.localizedTitle, null, product.definition.id, null );
        } catch ( Exception e ) {
            Debug.LogException( e );
        }

        string sig = string.Empty;
        string msg = string.Empty;
        if ( purchaseState && cc ) {
            // Attaches the receipt signature and json, which stay empty if the receipt cannot be
            // parsed.
            GetReceiptDataAndroid( product, out sig, out msg );
            Analytics.Instance.Send( AnalyticsEvents.Standard.IapConfirmed( product.definition.id, product.definition.storeSpecificId, Zeus.UI.StoreUI.interaction_context, product.metadata.isoCurrencyCode,
                                                                           product.metadata.localizedPrice, PurchaseManager.Instance.PurchaseOfferFID, product.transactionID, 1, sig, msg, xr, cf, result,
                                                                           (decimal)cp, ce, PurchaseManager.Instance.PurchaseGoldQuantity ), null );
            UserAcquisitionEvent uaEvent = UserAcquisitionEvent.Purchase;
            // The event is only filled and tracked when Purchase returns an object.
            if ( uaEvent != null ) {
                uaEvent.setRevenue( (double)product.metadata.localizedPrice, product.metadata.isoCurrencyCode );
                uaEvent.setTransactionId( product.transactionID );
                uaEvent.addPartnerParameter( "productID", product.definition.id );
                UserAcquisition.Instance.trackEvent( uaEvent );
            }
        }
    }

    /// <summary>
    /// Sets _isRestoringProducts so GetInitErrorCode returns RestoringIaps and purchases delivered
    /// meanwhile are marked Restored; the completion callback or an exception clears it.
    /// </summary>
    public ErrorCodes StartRestoreApple( Action<bool> finishedDel = null ) {
        ErrorCodes errorCode;
        try {
            Debug.Log( "IAPManager.StartRestoreApple" );
            errorCode = GetInitErrorCode();
            if ( errorCode == ErrorCodes.Ok ) {
                if ( !CanPurchase ) {
                    errorCode = ErrorCodes.Restricted;
                } else {
                    _isRestoringProducts = true;
                    _appleExtensions.RestoreTransactions( ( result ) =>
                     {
                         _isRestoringProducts = false;
                         if ( finishedDel != null ) {
                             finishedDel( result );
                         }
                     } );
                }
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            errorCode = ErrorCodes.Exception;
            _isRestoringProducts = false;
        }

        return errorCode;
    }

    /// <summary>
    /// Sets _isRefreshingReceipt, which blocks other calls through GetInitErrorCode; both the
    /// success and failure callbacks clear it, as does an exception.
    /// </summary>
    public ErrorCodes StartRefreshApple( Action<string> successDel = null, Action failDel = null ) {
        ErrorCodes errorCode;
        try {
            Debug.Log( "IAPManager.StartRefreshApple" );
            errorCode = GetInitErrorCode();
            if ( errorCode == ErrorCodes.Ok ) {
                _isRefreshingReceipt = true;
                _appleExtensions.RefreshAppReceipt( ( result ) =>
                {
                    _isRefreshingReceipt = false;
                    if ( successDel != null ) {
                        successDel( result );
                    }
                }, () =>
                {
                    _isRefreshingReceipt = false;
                    if ( failDel != null ) {
                        failDel();
                    }
                } );
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            errorCode = ErrorCodes.Exception;
            _isRefreshingReceipt = false;
        }

        return errorCode;
    }

    /// <summary>
    /// Registered in OnInitialized; it only logs the deferred product.
    /// </summary>
    void OnDeferredApple( Product item ) {
        Debug.Log( "Purchase deferred: " + item.definition.id );
    }

    /// <summary>
    /// Overwrites the quantities of a known item, but UpdateIapItems creates fresh items after the
    /// next successful fetch, so these values are lost then.
    /// </summary>
    public ErrorCodes SetVirtualData( string productId, int quantity, int offerQuantity ) {
        ErrorCodes errorCode;
        try {
            errorCode = GetInitErrorCode();
            if ( errorCode == ErrorCodes.Ok ) {
                var iap = Item( productId );
                if ( iap != null ) {
                    iap.Quantity = quantity;
                    iap.OfferQuantity = offerQuantity;
                } else {
                    errorCode = ErrorCodes.IapUnknown;
                }
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            errorCode = ErrorCodes.Exception;
        }

        return errorCode;
    }

    /// <summary>
    /// Takes the text from the first opening brace to the last closing brace, parses it as JSON,
    /// reads the Payload string, parses that again and reads its signature and json fields. Any
    /// parse error, missing key or a receipt without braces leaves both outputs empty.
    /// </summary>
    static void GetReceiptDataAndroid(Product product, out string sig, out string msg) {
        sig = string.Empty;
        msg = string.Empty;

        try {
            if (product.hasReceipt)
            {
                string data = product.receipt;

                int st = data.IndexOf('{');
                int en = data.LastIndexOf('}');
                string json = data.Substring(st, (en - st) + 1);

                LitJson.JsonData output = LitJson.JsonMapper.ToObject(json);
                string payload = (string)output["Payload"];
                LitJson.JsonData output2 = LitJson.JsonMapper.ToObject(payload);

                sig = (string)output2["signature"];
                msg = (string)output2["json"];
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
            sig = string.Empty;
            msg = string.Empty;
        }
    }

    /// <summary>
    /// Any reason other than the three listed maps to NotInitialisedOther.
    /// </summary>
    static ErrorCodes ConvertFailCode( InitializationFailureReason reason ) {
        switch ( reason ) {
            case InitializationFailureReason.AppNotKnown:
                return ErrorCodes.NotInitialisedAppNotKnown;
            case InitializationFailureReason.NoProductsAvailable:
                return ErrorCodes.NotInitialisedNoProductsAvailable;
            case InitializationFailureReason.PurchasingUnavailable:
                return ErrorCodes.NotInitialisedPurchasingUnavailable;
            default:
                return ErrorCodes.NotInitialisedOther;
        }
    }

    /// <summary>
    /// Store callback after Initialize succeeds. IapItems is rebuilt before the completed flag is
    /// set, so the init success delegate sees a ready list. If anything throws before the flag is
    /// set, GetInitErrorCode keeps returning NotInitialised.
    /// </summary>
    public void OnInitialized( IStoreController controller, IExtensionProvider extensions ) {
        try {
            Debug.Log( "IAPManager.OnInitialized" );

            _controller = controller;
            _appleExtensions = extensions.GetExtension<IAppleExtensions>();
            _appleExtensions.RegisterPurchaseDeferredListener( OnDeferredApple );

            UpdateIapItems();
            TrackingRegisterProducts();
            _initialProductAddCompleted = true;
            _initialProductAddError = false;

            if ( _initSuccessDel != null ) {
                _initSuccessDel.Invoke();
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
        }
    }

    /// <summary>
    /// Stores the reason for GetInitErrorCode, e.g. NoProductsAvailable later reads as
    /// NotInitialisedNoProductsAvailable, then reports the same code to the init failure delegate.
    /// </summary>
    public void OnInitializeFailed( InitializationFailureReason reason ) {
        try {
            Debug.Log( "IAPManager.OnInitializeFailed " + reason );
            _initStatus = reason;
            _initialProductAddError = true;

            if ( _initFailureDel != null ) {
                _initFailureDel.Invoke( ConvertFailCode( reason ) );
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
        }
    }

    /// <summary>
    /// purchaseState starts true, so a null product, empty receipt, missing delegate, unparsed
    /// receipt fields or an exception all give Complete. Pending comes only from the delegate
    /// returning false or the skip-verify switch, and Unity IAP keeps a pending transaction open
    /// until ConfirmPendingPurchase.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e ) {
        // Dereferencing null here throws outside the try block, so the exception leaves
        // ProcessPurchase.
        if ( DebugProcessPurchaseForceCrash ) {
            Debug.Log( "DebugProcessPurchaseForceCrash" );
            GameObject go = null;
            Debug.Log( go.name );
        }

        bool purchaseState = true;
        try {
            Debug.Log( "IAPManager.ProcessPurchase" );

            var product = e.purchasedProduct;
            
            if ( product != null ) {
                if ( !string.IsNullOrEmpty( product.receipt ) ) { // valid as of november 2016 on andrioid, not entirely sure if it's for all stores
                    if ( _purchaseEventDel != null ) {
                        if ( DebugProcessPurchaseSkipVerify ) {
                            Debug.Log( "DebugProcessPurchaseSkipVerify" );
                            DebugProcessPurchaseSkipVerify = false;
                            return PurchaseProcessingResult.Pending;
                        }

                        string sig;
                        string msg;
                        GetReceiptDataAndroid( product, out sig, out msg );
                        // The delegate is called only when both signature and json were found.
                        bool go = !string.IsNullOrEmpty( sig ) && !string.IsNullOrEmpty( msg );

                        if ( go ) {
                            float xr = 1f;
                            float cp = 1f;
                            string cf = string.Empty;
                            int ce = -1;
                            bool cc = false;
                            bool result = false;

                            // Same conversion lookup as in AnalyticsNotifyPurchaseConfirmed: price
                            // divided by rate when it succeeds.
                            result = Analytics.Instance.TryGetResponseVariables( ref cf, ref ce, ref xr, ref cc );
                            if ( result ) {
                                cp = ( float )product.metadata.localizedPrice / xr;
                            }

                            var purchaseEventData = new PurchaseEventData() {
                                Success = true,
                                Restored = _isRestoringProducts,
                                Product = product,
                                ProductId = ( product.definition != null && product.definition.id != null ) ? product.definition.id : string.Empty,
                                TransactionId = product.transactionID ?? string.Empty,
                                ReceiptData0 = sig,
                                ReceiptData1 = msg,
                                ConversionRate = xr,
                                ConversionFile = cf,
                                CurrencyConverted = result,
                                ConversionErrorCode = ce,
                                ConvertedPrice = cp,
                            };
                            // The delegate's answer decides Complete or Pending below.
                            purchaseState = _purchaseEventDel( purchaseEventData );
                            Debug.Log( "IAPManager delegate : " + purchaseState );
                        } else {
                            Debug.LogWarning( "Empty receipt fields" );
                        }
                    }
                } else {
                    Debug.LogWarning( "Empty receipt" );
                }
            } else {
                Debug.LogWarning( "Null product" );
            }
        } catch ( Exception ex ) {
            Debug.LogException( ex );
        }

        var result2 = purchaseState ? PurchaseProcessingResult.Complete : PurchaseProcessingResult.Pending;
        Debug.Log( "IAPManager.ProcessPurchase result = " + result2 );

        return result2;
    }

    /// <summary>
    /// Both public overloads pass into the private handler; this one has no message, so an empty
    /// one is used.
    /// </summary>
    public void OnPurchaseFailed( Product item, PurchaseFailureReason r ) {
        OnPurchaseFailed( item, r, string.Empty );
    }

    public void OnPurchaseFailed( PurchaseFailedEventArgs e ) {
        OnPurchaseFailed( e.purchasedProduct, e.reason, e.message ?? string.Empty );
    }

    /// <summary>
    /// cleanupPending starts true, so without a delegate ConfirmPurchase closes the transaction
    /// when the state is Ok. With a delegate its return value decides that. The analytics call then
    /// receives a failed state, so only the Answers log is sent.
    /// </summary>
    void OnPurchaseFailed( Product product, PurchaseFailureReason reason, string message ) {
        bool cleanupPending = true;
        try {
            Debug.Log( "IAPManager.OnPurchaseFailed" );

            if ( product != null ) {
                string productId = ( product.definition != null && product.definition.id != null ) ? product.definition.id : string.Empty;
                string transactionId = product.transactionID ?? string.Empty;

                Debug.Log( string.Format( "{0} : {1} : {2} : {3} : {4} : {5}", productId, transactionId, product.hasReceipt, product.receipt ?? string.Empty, reason, message ) );

                if ( _purchaseEventDel != null ) {
                    var purchaseEventData = new PurchaseEventData() {
                        Success = false,
                        Restored = _isRestoringProducts,
                        Product = product,
                        ProductId = productId,
                        TransactionId = transactionId,
                        Reason = reason,
                        Message = message
                    };
                    cleanupPending = _purchaseEventDel( purchaseEventData );
                    Debug.Log( "IAPManager delegate : " + cleanupPending );
                }

                // Runs even when the delegate was not called, so tracking and analytics see every
                // failure that has a product.
                ConfirmPurchase( product, false, cleanupPending );
            } else {
                Debug.LogWarning( "Null product" );
            }
        } catch ( Exception e ) {
            Debug.LogException( e );
        }
    }

    /// <summary>
    /// Product type comes from which id array the id was in.
    /// </summary>
    void AddProducts( HashSet<ProductDefinition> products, string[] ids, ProductType productType ) {
        if ( ids != null ) {
            foreach ( var id in ids ) {
                products.Add( new ProductDefinition( id, id, productType ) );
            }
        }
    }

    /// <summary>
    /// Does nothing when the controller or its product collection is missing. Otherwise clears the
    /// list and adds one item per product with a definition, keeping the first of any repeated id,
    /// setting Quantity from the gems value of the offer OfferManager returns for that id and
    /// leaving OfferQuantity at 0.
    /// </summary>
    void UpdateIapItems() {
        if ( ( _controller == null ) || ( _controller.products == null ) || ( _controller.products.all == null ) ) {
            return;
        }

        IapItems.Clear();
        var sb = new StringBuilder( 512 );
        foreach ( var item in _controller.products.all ) {
            ProductDefinition definition = item.definition;
            if ( definition != null ) {
                string productId = definition.id;
                var i = OfferManager.Instance.GetOfferByIAP(definition.id);
                if ( IapItems.FindIndex( x => ( x.ProductId == productId ) ) < 0 ) {
                    // Collects the added ids into one comma-separated log line.
                    sb.Append( productId ).Append( ',' );
                    var iap = new IapItem() {
                        ProductId = definition.id,
                        ItemType = definition.type,
                        ItemInfo = item.metadata,
                        AvailableToPurchase = item.availableToPurchase,
                        Quantity = i.gems
                        
                    };
                    IapItems.Add( iap );
                }
            }
        }
        Debug.Log( "UpdIaps:" + sb );
    }

    static string GetReceiptField( Product product, string fieldName ) {
        string field = string.Empty;
        if ( product != null ) {
            field = GetReceiptField( product.receipt, fieldName );
        }

        return field;
    }

    static string GetReceiptField( string data, string fieldName ) {
        string field = string.Empty;
        try {
            if ( !string.IsNullOrEmpty( data ) ) {
                int start = data.IndexOf( fieldName, StringComparison.Ordinal );
                if ( start >= 0 ) {
                    int colon = data.IndexOf( '"', start + 1 );
                    if ( colon >= 0 ) {
                        int start2 = data.IndexOf( '"', colon + 1 );
                        if ( start2 >= 0 ) {
                            int end = data.IndexOf( '"', start2 + 1 );
                            if ( end >= 0 ) {
                                field = data.Substring( start2 + 1, end - start2 - 1 );
                            }
                        }
                    }
                }
            }
        } catch ( Exception e ) {
            Debug.LogError( "GetReceiptField:" + ( fieldName ?? string.Empty ) + ":" + ( data ?? string.Empty ) );
            Debug.LogException( e );
            field = string.Empty;
        }

        return field;
    }

    void TrackingRegisterProducts() {
    }

    void TrackingRegisterPurchase( Product product, PurchaseState purchaseState ) {
    }
}
