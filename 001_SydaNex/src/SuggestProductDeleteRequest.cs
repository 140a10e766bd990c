/*
 * Sends a request that a product be removed, together with a reason, and reports the server's
 * answer. Codes 200 to 202 confirm receipt, 406 and 412 show the server's first error, and any
 * other code goes to the default handler.
 */
using EvleNor;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;
using JetBrains.Annotations;

namespace SydaNex;
public class SuggestProductDeleteRequest : SimWebRequest
{
   [CanBeNull]
   private readonly string productId;
   private readonly string reason;
   
   /// <summary>
   /// Private, so requests are built through Create.
   /// </summary>
   private SuggestProductDeleteRequest(string url, WWWForm formData) : base(url, "products/delete_product", false, formData) { }

   public static SuggestProductDeleteRequest Create(string url, string productId, string reason)
   {
      WWWForm formData = new WWWForm();
      // The form fields id and reason make up the whole request body.
      formData.AddField("id", productId);
      formData.AddField("reason", reason);
      return new SuggestProductDeleteRequest(url, formData);
   }

   /// <summary>
   /// Deal with our response - if valid goes back to main menu
   /// if not displays appropriate error message to user
   /// </summary>
   /// <param name="request">web response from the server</param>
   protected override void HandleResponse(UnityWebRequest request)
   {
      // Runs first, so the switch reads this reply's status.
      this.CompleteRequest(request);
      switch(status)
      {
         case 200:
         case 201:
         case 202:
            Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("Menus/Product DB/Delete suggestion received"), LocalizationManager.GetTranslation("ConfirmBox/Received"));
            Globals.sessionManager.LogAction("submitted product delete request", "");
            break;
         case 406:
         case 412:
            // The error body is parsed as a list, and only its first message is logged and shown.
            var error = JsonUtility.FromJson<ProductDatabaseRequestErrorResponseDto>(request.downloadHandler.text);
            Debug.Log($"Delete suggestion failed {error.errors[0]}");
            Menu.DisplayErrorMessage($"Delete suggestion failed! {error.errors[0]}", "Error");
            break;
         default:
            Debug.LogError($"{nameof(SimWebRequest)}: Unintended fallthrough to default handler");
            DefaultHandler(request);
            break;
      }
   }
}
