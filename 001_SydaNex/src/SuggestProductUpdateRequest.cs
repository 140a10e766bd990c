/*
 * Sends a suggested change to an existing product, posting its id, a reason and the product's own
 * fields. The reply is handled the same way as for add and delete suggestions, and no local
 * product data is changed.
 */
using EvleNor;
using DefaultNamespace;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;

namespace SydaNex;

public class SuggestProductUpdateRequest : SimWebRequest
{
    /// <summary>
    /// Private, so requests are built through Create.
    /// </summary>
    private SuggestProductUpdateRequest(string url, WWWForm wwwFormPostData) : base(url, "products/product_update", false, wwwFormPostData) { }

    public static SuggestProductUpdateRequest Create(string url, TakeableProduct tp, string reason)
    {
        WWWForm postDataString = new WWWForm();

        postDataString.AddField("id", tp.id);
        postDataString.AddField("reason", reason);
        // CreatePostData adds the product's fields to the same form after id and reason, and its
        // return value replaces the local reference.
        postDataString = tp.CreatePostData(postDataString);

        return new SuggestProductUpdateRequest(url, postDataString);
    }

    /// <summary>
    /// Deal with our response - if valid goes back to main menu
    /// if not displays appropriate error message to user
    /// </summary>
    /// <param name="request">web response from the server</param>
    protected override void HandleResponse(UnityWebRequest request)
    {
        // Must run first, so that status holds this reply's code.
        this.CompleteRequest(request);
        switch(status)
        {
            case 200:
            case 201:
            case 202:
                Menu.DisplayErrorMessage(LocalizationManager.GetTranslation("Menus/Product DB/Update suggestion received"), LocalizationManager.GetTranslation("ConfirmBox/Received"));
                Globals.sessionManager.LogAction("submitted product update request", "");
                break;
            case 406:
            case 412:
                // The error body is parsed as a list, and only its first message is logged and
                // shown.
                var error = JsonUtility.FromJson<ProductDatabaseRequestErrorResponseDto>(request.downloadHandler.text);
                Debug.Log($"Update suggestion failed {error.errors[0]}");
                Menu.DisplayErrorMessage($"Update suggestion failed! {error.errors[0]}", "Error");
                break;
            default:
                Debug.LogError($"{nameof(SimWebRequest)}: Unintended fallthrough to default handler");
                DefaultHandler(request);
                break;
        }
    }
}
