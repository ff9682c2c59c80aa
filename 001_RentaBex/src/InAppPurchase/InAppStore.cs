/*
 * Wraps Unity IAP as an abstract singleton store that subclasses complete with their products and
 * unlock rules. LaunchService calls the subclass's LaunchStore and then UnityPurchasing.Initialize
 * with the shared configuration builder. Unity IAP answers through OnInitialized or
 * OnInitializeFailed, which set the ready flag checked by BuyProduct, GetProductFromUnifiedID and
 * the iOS helpers. A purchase sets an in-progress flag that ProcessPurchase, OnPurchaseFailed or
 * OnAskToBuy clear again. Outcomes reach callers through the three public events and the
 * UnlockContent and NoUnlockContent hooks, while the iOS-only helpers return neutral values on
 * other platforms.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace InAppPurchase
{
    // Deriving the Store.
    public abstract class InAppStore : MonoSingleton<InAppStore>, IStoreListener
    {
        /// <summary>
        /// Raised with Complete after a purchase passes receipt validation, or with Pending when
        /// iOS defers a purchase for approval.
        /// </summary>
        public delegate void IAPCompletedEvent(string aUnifiedProductID, PurchaseProcessingResult aProcessResult);
        public delegate void IAPFailedEvent(string aUnifiedProductID, PurchaseFailureReason aFailureReason);
        /// <summary>
        /// Receives the success flag from the iOS restore-transactions callback.
        /// </summary>
        public delegate void IAPRestoreTransactions(bool aSuccesa);
        public event IAPCompletedEvent OnPurchaseCompleted;
        public event IAPFailedEvent OnPurchaseError;
        public event IAPRestoreTransactions OnRestoreTransactionEvent;
        /// <summary>
        /// Set true by OnInitialized and false by OnInitializeFailed; while it is false, purchases,
        /// product lookups and the iOS restore and refresh calls do nothing.
        /// </summary>
        public bool IsReady { get { return mIsReady; } }
        public InitializationFailureReason FailureReason { get { return m_FailureReason; } }

        // Unity IAP objects
        private ConfigurationBuilder mConfigBuilder = null;
        /// <summary>
        /// Both are assigned only in OnInitialized, so any code that reads them checks mIsReady
        /// first.
        /// </summary>
        private IStoreController mIAPController = null;
        private IExtensionProvider mIAPExtensions = null;        
        private bool mIsReady = false;
        /// <summary>
        /// Allows one purchase at a time; BuyProduct sets it, and ProcessPurchase, OnPurchaseFailed
        /// and OnAskToBuy clear it.
        /// </summary>
        private bool mPurchaseInProgress = false;

        // Receipt validation object.
        private CrossPlatformValidator mValidator = null;

        // Failure reason were given if store can't be initialized.
        private InitializationFailureReason m_FailureReason;

        [SerializeField]
        private string m_AndroidPublicKey = string.Empty;

        #region Abstracts procedures
        protected abstract void InitializeStoreProducts();
        /// <summary>
        /// Runs before UnityPurchasing.Initialize in LaunchService, which is the point where
        /// products can still be added to the builder through AddProduct.
        /// </summary>
        protected abstract void LaunchStore();
        /// <summary>
        /// aNeedDisplay is true when ProcessPurchase calls this after a validated purchase.
        /// </summary>
        protected abstract void UnlockContent(Product aProduct, bool aNeedDisplay);
        /// <summary>
        /// Called from ProcessPurchase when receipt validation returns false.
        /// </summary>
        protected abstract void NoUnlockContent(Product aProduct);
        /// <summary>
        /// Called by OnInitialized after products are listed, and only when the controller reports
        /// at least one product.
        /// </summary>
        public abstract void CheckDefaultUnlock();
        #endregion

        #region Callback Procedures
        /// <summary>
        /// Logs and then calls the base OnDestroy, so the singleton base's own destroy handling
        /// still runs.
        /// </summary>
        public void OnDestroy()
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::OnDestroy");
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Only logs; Unity IAP is started by LaunchService, not here.
        /// </summary>
        protected override void Init()
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::Init");
            }            

            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::Init no init on standalone");
            }
        }
                                
        /// <summary>
        /// Adds to the builder that LaunchService later passes to UnityPurchasing.Initialize; that
        /// builder must exist when this is called.
        /// </summary>
        protected void AddProduct(string tUnifiedProductID, ProductType aType, IDs aStoreId)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::AddProduct " + tUnifiedProductID + " " + aType.ToString());
            }

            mConfigBuilder.AddProduct(tUnifiedProductID, aType, aStoreId);            
        }
        
        /// <summary>
        /// Unity IAP success callback: stores the controller and extensions, marks the store ready,
        /// hooks the iOS deferred-purchase listener, logs each purchasable product, and then lets
        /// the subclass apply default unlocks.
        /// </summary>
        public void OnInitialized(IStoreController aController, IExtensionProvider aExtensions)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::OnInitialized IStoreController:" + aController.ToString() + " IExtensionProvider:" + aExtensions.ToString());				
            }

            // Overall Purchasing system, configured with products for this application.
            mIAPController = aController;
            // Store specific subsystem, for accessing device-specific store features.
            mIAPExtensions = aExtensions;

            mIsReady = true;

            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::OnInitialized Initialized! Available item to purchase will be listed:");
            }

            // Deferred iOS purchases that await approval are routed to OnAskToBuy, which reports
            // them as Pending.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                mIAPExtensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(OnAskToBuy);
            }

            // Ready to buy, list products and prices (if product is not known during build-time)
            if (mIAPController.products.all.Length > 0)
			{
				for (int i = 0; i < mIAPController.products.all.Length; ++i)
				{
					Product tProduct = mIAPController.products.all[i];
                    if (tProduct.availableToPurchase)
                    {
                        // This listing is logged even when debug logging is off, unlike most other
                        // messages here.
                        InAppLog(String.Join(" - ",
                                        new string[]
                                        {
                                            tProduct.metadata.localizedTitle,
                                            tProduct.metadata.localizedDescription,
                                            tProduct.metadata.isoCurrencyCode,
                                            tProduct.metadata.localizedPrice.ToString(),
                                            tProduct.metadata.localizedPriceString
                                        }));
                    }
                }
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::OnInitialized Item listing completed!");
                }

                CheckDefaultUnlock();
            }
            else
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::OnInitialized No Item Found!");
                }
            }
        }
        
        /// <summary>
        /// Clears the ready flag and records the reason for the three recognized failure kinds.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason aError)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLogWarning("InAppStore::OnInitializeFailed In app purchase initialization failed!");
            }
            mIsReady = false;

            switch (aError)
            {
                case InitializationFailureReason.AppNotKnown:
                    {
                        if (ApplicationManager.useDebugLog)
                        {
                            InAppLogWarning("InAppStore::OnInitializeFailed Is your App correctly uploaded on the relevant publisher console?");
                        }
                    }
                    m_FailureReason = InitializationFailureReason.AppNotKnown;
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    {
                        if (ApplicationManager.useDebugLog)
                        {
                            InAppLogWarning("InAppStore::OnInitializeFailed Billing disabled!");
                        }
                    }
                    m_FailureReason = InitializationFailureReason.PurchasingUnavailable;
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    {
                        if (ApplicationManager.useDebugLog)
                        {
                            InAppLogWarning("InAppStore::OnInitializeFailed No products available for purchase!");
                        }
                    }
                    m_FailureReason = InitializationFailureReason.NoProductsAvailable;
                    break;
                // Any other reason leaves m_FailureReason at whatever it held before.
                default:
                    {
                        if (ApplicationManager.useDebugLog)
                        {
                            InAppLogWarning("InAppStore::OnInitializeFailed IAP encounters an unrecoverable problem such as a misconfiguration or IAP being disabled in device settings.");
                        }
                    }
                    break;
            }            
        }
        #endregion

        #region Public interface 
        /// <summary>
        /// Order matters: LaunchStore runs first so the subclass can fill the builder, and then
        /// Initialize starts the asynchronous setup that ends in OnInitialized or
        /// OnInitializeFailed.
        /// </summary>
        public void LaunchService()
        {
            InAppLog("InAppStore::LaunchService In-App Store LaunchService");

            LaunchStore();
            UnityPurchasing.Initialize(this, mConfigBuilder);            
        }


        /// <summary>
        /// Returns true only when a purchase was started; the result arrives later through
        /// ProcessPurchase, OnPurchaseFailed or OnAskToBuy. Example: a second call made while the
        /// first purchase is pending returns false and logs the in-progress warning.
        /// </summary>
        public bool BuyProduct(string aUnifiedProductID)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::BuyProduct - Ready = " + mIsReady + " In Progress = " + mPurchaseInProgress);
            }

            if (mIsReady && !mPurchaseInProgress)
            {
                // Set before InitiatePurchase, so any call that arrives before the result comes
                // back is refused.
                mPurchaseInProgress = true;
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::BuyProduct Initiate Purchase");
                }
                mIAPController.InitiatePurchase(aUnifiedProductID);
                return true;
            }

            if (mPurchaseInProgress)
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLogWarning("InAppStore::BuyProduct - Can't buy the product '" + aUnifiedProductID + "' because store purchase is in progress!");
                }
            }
            else
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLogWarning("InAppStore::BuyProduct - Can't buy the product '" + aUnifiedProductID + "' because store isn't initialized properly!");
                }
            }
            return false;
        }
        #endregion

        #region IStore implementation
        /// <summary>
        /// Unity IAP calls this for each purchase that needs finishing. It clears the in-progress
        /// flag and validates the receipt, then either raises OnPurchaseCompleted and unlocks with
        /// display, or calls NoUnlockContent. It returns Complete in both branches, so Unity IAP
        /// treats the transaction as finished whether or not content was given.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs aEvent)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::ProcessPurchase Purchase OK: " + aEvent.purchasedProduct.definition.id);
                InAppLog("InAppStore::ProcessPurchase Receipt: " + aEvent.purchasedProduct.receipt);
            }

            mPurchaseInProgress = false;

            if (ProcessReceiptValidation(aEvent.purchasedProduct))
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::ProcessPurchase receipt is valid, give the content.");
                }
                if (OnPurchaseCompleted != null)
                {
                    // Subscribers are notified before UnlockContent runs.
                    OnPurchaseCompleted(aEvent.purchasedProduct.definition.id, PurchaseProcessingResult.Complete);
                }
                UnlockContent(aEvent.purchasedProduct, true);
            }
            else
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::ProcessPurchase receipt is invalid, don't give the content.");
                }
                NoUnlockContent(aEvent.purchasedProduct);
            }


            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::ProcessPurchase PurchaseProcessingResult.Complete");
            }
            return PurchaseProcessingResult.Complete;
        }

        // Receipt validation method.
        protected virtual bool ProcessReceiptValidation(Product product, bool usePurchaseCallback = true)
        {
            // tValid starts true and nothing here changes it, so this returns true for every
            // product whether or not mValidator is set; subclasses can override it.
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::ProcessReceiptValidation " + product.definition.id);
            }

            bool tValid = true;
            if (mValidator != null)
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::ProcessReceiptValidation fake store");
                }
            }
            return tValid;
        }

        /// <summary>
        /// Raises OnPurchaseError before clearing the in-progress flag, so a handler that calls
        /// BuyProduct from inside the event is still refused.
        /// </summary>
        public void OnPurchaseFailed(Product aProduct, PurchaseFailureReason aReason)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::OnPurchaseFailed Purchase failed: " + aProduct.definition.id);
                InAppLog("InAppStore::OnPurchaseFailed Reason:" + aReason.ToString());
            }

            if (OnPurchaseError != null)
            {
                OnPurchaseError(aProduct.definition.id, aReason);
            }

            mPurchaseInProgress = false;
        }
        #endregion

        #region Receipt validation
        public void ActivateReceiptValidation(bool aUseReceiptValidation)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::ActivateReceiptValidation UseReceiptValidation:" + aUseReceiptValidation);
            }

            // Only the false case acts, by clearing mValidator; passing true changes nothing here.
            if (!aUseReceiptValidation)
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::ActivateReceiptValidation In-App Store Local Receipt Validation deactivated.");
                }
                mValidator = null;
            }
        }
        #endregion

        /// <summary>
        /// Returns null before initialization; once ready, it returns whatever WithID yields for
        /// the given ID.
        /// </summary>
        public Product GetProductFromUnifiedID(string aUnifiedProductID)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::GetProductFromUnifiedID " + aUnifiedProductID);
            }

            if (mIsReady)
            {
                if (ApplicationManager.useDebugLog)
                {
                    InAppLog("InAppStore::GetProductFromUnifiedID Store is ready");
                }
                return mIAPController.products.WithID(aUnifiedProductID);
            }

            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::GetProductFromUnifiedID Product isn't found");
            }
            return null;
        }

        #region Private methods
        /// <summary>
        /// Logs unconditionally, so callers wrap debug-only messages in useDebugLog checks; the
        /// color tag is Unity rich text that shows the message grey in the console.
        /// </summary>
        protected void InAppLog(string aMessage)
        {
            Debug.Log("<color=grey>--IAP-- " + aMessage + "</color>"); //grey for log
        }

        protected void InAppLogWarning(string aMessage)
        {
            Debug.LogWarning("<color=grey>--IAP-- " + aMessage + "</color>"); //grey for log
        }

        protected void InAppLogError(string aMessage)
        {
            Debug.LogError("<color=grey>--IAP-- " + aMessage + "</color>"); //grey for log
        }

        /// <summary>
        /// Returns true only when the running platform equals aPlatform.
        /// </summary>
        private bool IsAuthorizedPlatform(RuntimePlatform aPlatform, string aMethodName)
        {
            if (Application.platform != aPlatform)
            {
                var tBuilder = new System.Text.StringBuilder();
                tBuilder.Append("In-App Store, method").Append(aMethodName)
                .Append(" can only be used on platform ").Append(aPlatform)
                .Append(".");
                return false;
            }
            return true;
        }
        #endregion

        #region iOS specific methods
        // Method to check if the Unity store is allowed to send bank payment request.
        public bool CanMakePayment()
        {
            if (ApplicationManager.useDebugLog)
            {
                Debug.Log("InAppStore::CanMakePayment");
            }

            // Off iOS this reports true, so callers on other platforms are not blocked.
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "CanMakePayment"))
            {
                return true;
            }

            // Reads canMakePayments from the Apple configuration; with no builder, the method
            // returns false.
            if (mConfigBuilder != null)
            {
                return mConfigBuilder.Configure<IAppleConfiguration>().canMakePayments;
            }
            else
            {
                InAppLog("InAppStore::CanMakePayment In-App Store ConfigBuilder not initialized, could not tell if payment are authorized.");
            }
            return false;
        }

        // Method to asked the store to buy a product
        protected virtual void OnAskToBuy(Product aProduct)
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::OnAskToBuy In-App Store iOS ask to buy for product: " + aProduct.definition.id);
            }
            // Cleared so another purchase can start while this one waits for approval.
            mPurchaseInProgress = false;
            if (OnPurchaseCompleted != null)
            {
                OnPurchaseCompleted(aProduct.definition.id, PurchaseProcessingResult.Pending);
            }
        }

        // Method to restore the already existing transactions
        public void RestoreTransactions()
        {
            InAppLog("InAppStore::RestoreTransactions");
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "RestoreTransactions"))
            {
                return;
            }

            // Before initialization the request is dropped, and OnRestoreTransactionEvent is not
            // raised.
            if (mIsReady)
            {
                mIAPExtensions.GetExtension<IAppleExtensions>().RestoreTransactions(OnRestoreTransactions);
            }
        }

        /// <summary>
        /// Result callback from the Apple extension; it forwards the flag to
        /// OnRestoreTransactionEvent subscribers.
        /// </summary>
        protected virtual void OnRestoreTransactions(bool aResult)
        {
            InAppLog("InAppStore::OnRestoreTransactions" + (aResult ? "In-App Store Sucessfully restored transaction." : "In-App Store Failed to restore transaction."));

            if (OnRestoreTransactionEvent != null)
            {
                OnRestoreTransactionEvent(aResult);
            }
        }

        // Methods to retrieve app receipt (base64 encoded)
        public string GetAppReceipt()
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLog("InAppStore::GetAppReceipt");
            }

            // Returns an empty string off iOS and when no builder exists, so callers must treat an
            // empty string as no receipt.
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "GetAppReceipt"))
            {
                return string.Empty;
            }

            if (mConfigBuilder != null)
            {
                return mConfigBuilder.Configure<IAppleConfiguration>().appReceipt;
            }
            else
            {
                InAppLog("InAppStore::GetAppReceipt ConfigBuilder not initialized, could not return app receipt.");
            }
            return string.Empty;
        }

        // Method to trigger a receipt refresh.
        public void RefreshAppReceipt()
        {
            InAppLog("InAppStore::RefreshAppReceipt");

            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "RefreshAppReceipt"))
            {
                return;
            }

            // As with restore, nothing happens before initialization; results go to
            // OnAppReceiptRefreshed or OnAppReceiptRefreshFailed.
            if (mIsReady)
            {
                mIAPExtensions.GetExtension<IAppleExtensions>().RefreshAppReceipt(OnAppReceiptRefreshed, OnAppReceiptRefreshFailed);
            }
        }

        protected virtual void OnAppReceiptRefreshed(string aReceipt)
        {
            InAppLog("InAppStore::OnAppReceiptRefreshed " + aReceipt);
            InAppLog("InAppStore::OnAppReceiptRefreshed AppReceipt was successfully refreshed.");
        }

        protected virtual void OnAppReceiptRefreshFailed()
        {
            if (ApplicationManager.useDebugLog)
            {
                InAppLogWarning("InAppStore::OnAppReceiptRefreshFailed ");
            }
        }
        #endregion
    }
}
