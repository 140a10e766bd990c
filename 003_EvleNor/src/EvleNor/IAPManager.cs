/*
 * Sets up Unity IAP with three subscription licenses, each mapped to its own Google Play and Apple
 * App Store product ID. On init, every product holding a receipt is checked. A subscription that
 * SubscriptionManager can read, that is current, whose receipt validates and that has not expired
 * is sent to the web server to redeem a license. New purchases take the same path through
 * ProcessPurchase. Purchase failures are shown to the user as error messages. The static flags
 * publish the license state to the rest of the game.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using EvleNor.Helpers;

namespace EvleNor
{
    public class IAPManager : IStoreListener
    {
        public IStoreController controller;
        public IExtensionProvider extensions;
        private IAppleExtensions m_AppleExtensions;
		/// <summary>
		/// Set in the constructor, so the most recently built manager is the one reached through
		/// instance.
		/// </summary>
		public static IAPManager instance;

        /// <summary>
        /// Set to true when a stored, still-valid subscription is sent for redemption on startup.
        /// </summary>
        public static bool licenseValidationPending;
        public static bool licenseValidated;

        /// <summary>
        /// Registers the products and starts initialization; the result arrives later through
        /// OnInitialized or OnInitializeFailed.
        /// </summary>
        public IAPManager () {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            builder.AddProduct("1_month_sydanex_license", ProductType.Subscription, new IDs
            {
                { "1_month_sydanex_license_google", GooglePlay.Name },
                { "1_month_sydanex_license_auto_ios", AppleAppStore.Name }
            });

            builder.AddProduct("6_month_sydanex_license", ProductType.Subscription, new IDs
            {
                { "6_month_sydanex_license_google", GooglePlay.Name },
                { "6_month_sydanex_license_auto_ios", AppleAppStore.Name }
            });

            builder.AddProduct("12_month_sydanex_license", ProductType.Subscription, new IDs
            {
                { "12_month_sydanex_license_google", GooglePlay.Name },
                { "12_month_sydanex_license_auto_ios", AppleAppStore.Name }
            });

            instance = this;

			UnityPurchasing.Initialize(this, builder);
            Debug.Log("IAPManager::Initialised.");
        }

        /// <summary>
        /// Stores the controller and extensions, then goes through every product. A stored
        /// subscription is redeemed only if it has a receipt, the receipt has enough data for
        /// SubscriptionManager, the subscription reports subscribed, the receipt validates and the
        /// expiry date is later than the local time. Each rejection is logged and the loop moves
        /// on.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            if (controller != null && extensions != null)
            {
                Debug.Log("IAPManager::OnInitialized::All ok.");
            }
            else
            {
                Debug.LogError("IAPManager::OnInitialized::Either controller or extensions was null!?");
            }

            this.controller = controller;
            this.extensions = extensions;

            m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
            var introductory_info_dict = m_AppleExtensions.GetIntroductoryPriceDictionary ();

            //check subscription expiration
            foreach (var product in controller.products.all)
            {
                if (product.receipt != null)
                {
                    if (product.definition.type == ProductType.Subscription)
                    {
                        if (checkIfProductIsAvailableForSubscriptionManager(product.receipt))
                        {
                            // The Apple introductory price JSON for this product, or null when the
                            // dictionary is missing or has no entry for its store ID.
                            string intro_json = (introductory_info_dict == null || !introductory_info_dict.ContainsKey(product.definition.storeSpecificId)) ? null : introductory_info_dict[product.definition.storeSpecificId];
                            // An exception while reading subscription info is logged and only
                            // skips this product.
                            try {
                                SubscriptionManager p = new SubscriptionManager(product, intro_json);
                                SubscriptionInfo info = p.getSubscriptionInfo();
                                if (info.isSubscribed() == Result.True)
                                {
                                    // Expiry is compared with local time, DateTime.Now.
                                    if (ValidateReceipt(product) && info.getExpireDate () > System.DateTime.Now) {
                                        Debug.Log("IAPManager::OnInitialized::Subscription receipt validated in app");
                                        licenseValidationPending = true;
                                        Globals.webserverManager.RedeemLicense(product);
                                    } else {
                                        Debug.Log("IAPManager::OnInitialized::Subscription receipt failed validation!");
                                    }
                                } else {
                                    Debug.Log("IAPManager::OnInitialized::Subscription receipt is not current.");
                                }
                            }
                            catch(Exception e) {
                                Debug.Log(e);
                            }
                         }
                         else
                         {
                             Debug.Log("This product is not available for SubscriptionManager class, only products that are purchase by 1.19+ SDK can use this class.");
                         }
                     }
                     else
                     {
                         Debug.Log("the product is not a subscription product");
                     }
                }
                else
                {
                    Debug.Log("the product should have a valid receipt");
                }
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("IAPManager::OnInitializeFailed::Unrecoverable error while initialising IAP Manager. " + error.ToString());
        }

        /// <summary>
        /// Same as the one-argument overload, plus the message when there is one.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error, string message)
        {
            Debug.Log("IAPManager::OnInitializeFailed::Unrecoverable error while initialising IAP Manager. " + error.ToString());
            if (message != null) {
                Debug.Log("Message:" + message);
            }
        }

        /// <summary>
        /// A receipt that fails validation completes the transaction without redeeming. A valid one
        /// is sent for redemption and reported as Pending, which in Unity IAP keeps the transaction
        /// open until it is confirmed.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            if (!ValidateReceipt(e.purchasedProduct))
            {
                Debug.Log("IAPManager::ProcessPurchase::Purchase receipt failed validation!");
                return PurchaseProcessingResult.Complete;
            }
            Debug.Log("IAPManager::ProcessPurchase::Purchase validated in app.");
            Globals.webserverManager.RedeemLicense(e.purchasedProduct);
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Checks the receipt with CrossPlatformValidator, using the GooglePlayTangle and
        /// AppleTangle data and the app identifier, and logs each receipt entry. Only
        /// IAPSecurityException gives false; when the platform throws NotImplementedException, the
        /// receipt is treated as valid.
        /// </summary>
        protected bool ValidateReceipt(Product purchasedProduct)
        {
            try
            {
                var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

                var result = validator.Validate(purchasedProduct.receipt);
                Debug.Log("Receipt is valid. Contents:");
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Debug.Log(productReceipt.productID);
                    Debug.Log(productReceipt.purchaseDate);
                    Debug.Log(productReceipt.transactionID);
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Log("Invalid receipt, not unlocking content");
                return false;
            }
            catch (NotImplementedException)
            {
                Debug.Log("IAP Validation not implemented on this platform.");
            }
            return true;
        }

        /// <summary>
        /// Each listed reason shows its own message; any other reason shows nothing.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            switch (p) {
                case PurchaseFailureReason.Unknown:
                    EvleNor.Menu.DisplayErrorMessage("Sorry, your purchase failed. The reason is unknown.", "Error", false);
                    break;
                case PurchaseFailureReason.DuplicateTransaction:
                    EvleNor.Menu.DisplayErrorMessage("Sorry, your purchase failed. There was a duplicate transaction.", "Error", false);
                    break;
                case PurchaseFailureReason.PaymentDeclined:
                    EvleNor.Menu.DisplayErrorMessage("Sorry, your purchase failed. The payment was declined.", "Error", false);
                    break;
                case PurchaseFailureReason.ProductUnavailable:
                    EvleNor.Menu.DisplayErrorMessage("Sorry, your purchase failed. The product is unavailable in your region.", "Error", false);
                    break;
                case PurchaseFailureReason.SignatureInvalid:
                    EvleNor.Menu.DisplayErrorMessage("Sorry, your purchase failed. In invalid signature was received.", "Error", false);
                    break;
                case PurchaseFailureReason.UserCancelled:
                    EvleNor.Menu.DisplayErrorMessage("Purchase was cancelled by user.", "Error", false);
                    break;
                case PurchaseFailureReason.ExistingPurchasePending:
                    EvleNor.Menu.DisplayErrorMessage("Sorry, you already have a purchase for that product pending.", "Error", false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The receipt must be JSON with Store and Payload keys. A Google Play payload must also
        /// contain a "json" key. Apple, Amazon and Mac store receipts pass. Other stores and a null
        /// payload fail.
        /// </summary>
        private bool checkIfProductIsAvailableForSubscriptionManager(string receipt) {
            var receipt_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(receipt);
            if (!receipt_wrapper.ContainsKey("Store") || !receipt_wrapper.ContainsKey("Payload")) {
                Debug.Log("The product receipt does not contain enough information");
                return false;
            }
            var store = (string)receipt_wrapper["Store"];
            var payload = (string)receipt_wrapper["Payload"];

            if (payload != null) {
                switch (store) {
                    case GooglePlay.Name: {
                        if (!((Dictionary<string, object>)MiniJson.JsonDecode(payload)).ContainsKey("json")) {
                            Debug.Log("The product receipt does not contain enough information, the 'json' field is missing");
                            return false;
                        }
                        break;
                    }
                    case AppleAppStore.Name:
                    case AmazonApps.Name:
                    case MacAppStore.Name: {
                        return true;
                    }
                    default: {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
