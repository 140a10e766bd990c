/*
 * Rebuilds a store list from the in-app purchasing controller's products. Each product gets an
 * instance of buyItemPrefab with its localized title, description and price, and a BuyButton whose
 * click starts a purchase for that product's id. The last three children of this transform (error
 * text, loading text, item template) are looked up before ClearTransform runs. After the products
 * are added, those three are moved back to the end.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using TMPro;

namespace EvleNor
{
  public class BuyPopulator : MenuPopulator {
    public GameObject buyItemPrefab;

    public void Populate() {
      // The three helper children are found only by position, so they must be the last three
      // siblings in this order whenever Populate runs.
      Transform itemTemplate = transform.GetChild(transform.childCount - 1);
      Transform loadingText = transform.GetChild(transform.childCount - 2);
      Transform errorText = transform.GetChild(transform.childCount - 3);

      ClearTransform(transform, 3);

      if (IAPManager.instance != null && IAPManager.instance.controller != null && IAPManager.instance.controller.products != null) {
        Product[] products = IAPManager.instance.controller.products.all;

        for (int i = 0; i < products.Length; i++) {
          Product product = products[i];

          if (product == null || product.metadata == null) {
            Debug.Log ("BuyPopulator::Populate::Product was null or contained null metadata!");
            // A null product or null metadata ends the loop, so products after it in the array get
            // no entry.
            break;
          }

          GameObject go = Instantiate (buyItemPrefab, transform, false);
          Button currentButton = go.transform.Find ("BuyButton").GetComponent<Button> ();
          // The lambda captures the product declared inside the loop, so each button buys its own
          // item and not the last one in the array.
          Action thisAction = () => {
            IAPManager.instance.controller.InitiatePurchase(product.definition.id);
            Debug.Log("BuyPopulator::User clicked buy on " + product.definition.id);
          };

          currentButton.onClick.AddListener (delegate(){thisAction();});

          SetChildText (go, "Title", product.metadata.localizedTitle);
          SetChildText (go, "Desc", product.metadata.localizedDescription);
          SetChildText (go, "Price", product.metadata.localizedPriceString);
        }
      } else {
        Debug.LogError ("BuyPopulator::Populate::IAPManager wasn't properly initialised. Could not build list of products.");
        if (IAPManager.instance != null && IAPManager.instance.controller != null) {
          if (IAPManager.instance.controller.products == null) {
            Debug.LogError("BuyPopulator::Populate::Controller products is null!?");
          } else {
            Debug.LogError("Buypopulator::Populate::Controller products has " + IAPManager.instance.controller.products.all.Length + " products listed.");
          }
        }
      }

      // The error text is hidden on both paths; a failure to build the list is reported only in
      // the log.
      errorText.gameObject.SetActive (false);
      // Re-appending in this order puts error, loading and template back as the last three
      // children, which matches the GetChild offsets read at the top.
      errorText.SetAsLastSibling ();

      loadingText.SetAsLastSibling ();
      itemTemplate.SetAsLastSibling ();
    }
  }
}
