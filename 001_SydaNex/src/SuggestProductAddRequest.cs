/*
 * Posts a new-product suggestion and handles the server's reply. On success it shows a
 * confirmation, registers newTP under the id the server returns and downloads the manifest again.
 * For 406 and 412 it shows the server's first error, and every other code goes to the default
 * handler.
 */
using EvleNor;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;

namespace SydaNex;

public class SuggestProductAddRequest : SimWebRequest
{
   public TakeableProduct newTP;

   public SuggestProductAddRequest(string url, WWWForm formPostData) : base(url, "products/new_product", false, formPostData) { }

   /// <summary>
   /// Deal with our response - if valid goes back to main menu
   /// if not displays appropriate error message to user
   /// </summary>
   /// <param name="request">web response from the server</param>
   protected override void HandleResponse(UnityWebRequest request)
   {
      // Runs before the switch, which reads status.
      this.CompleteRequest(request);
      switch(status)
      {
         case 200:
         case 201:
         case 202:
            Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("Menus/Product DB/Add suggestion received"), LocalizationManager.GetTranslation("ConfirmBox/Received"));
            Globals.sessionManager.LogAction("submitted product add request", "");
            // Only when a product is attached: the response body becomes both its id and its
            // database key, and Dictionary.Add throws if that key is already present.
            if (newTP)
            {
               newTP.id = request.downloadHandler.text;
               PharmacyGlobals.productDatabase.AllProducts.Add(newTP.id, newTP);
               newTP.isNew = false;
            }

            PharmacyGlobals.productDatabaseManager.FetchManifest();
            break;
         case 406:
         case 412:
            // A 406 or 412 body is parsed as an error list, and only its first entry is shown.
            var error = JsonUtility.FromJson<ProductDatabaseRequestErrorResponseDto>(request.downloadHandler.text);
            Debug.Log($"Add suggestion failed with error from server:\n{error.errors[0]}");
            Menu.DisplayErrorMessage($"Add suggestion failed! {error.errors[0]}", "Error");
            break;
         default:
            Debug.LogError($"{nameof(SimWebRequest)}: Unintended fallthrough to default handler");
            DefaultHandler(request);
            break;
      }
   }
}
