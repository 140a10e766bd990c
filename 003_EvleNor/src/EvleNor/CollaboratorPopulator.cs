/*
 * Builds one row per collaborator from a static collaborator list. Each row shows the username and
 * has a delete button that sends a delete request for that entry and removes the row. The list is
 * set from outside through the static field, and Populate must be called again to show a changed
 * list.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvleNor
{
    public class CollaboratorPopulator : MenuPopulator
    {
        public GameObject collaboratorItemPrefab;

        public static CollaboratorPopulator instance;
        public static CollaboratorsListRequest.CollaboratorListDto collaboratorList;

        void Awake()
        {
            instance = this;
        }

        public void Populate()
        {
            ClearTransform();
            if (collaboratorList != null)
            {
                foreach (var item in collaboratorList.collaboratorItems)
                {
                    var newGO = Instantiate(collaboratorItemPrefab, transform, false);
                    SetChildText(newGO, "Username", item.usr_name_user);
                    var deleteButton = newGO.transform.Find("DeleteButton").GetComponent<Button>();
                    // The foreach variable is captured fresh on each pass, so each button deletes
                    // only its own entry; the row is destroyed in the same handler whatever the
                    // request's outcome.
                    deleteButton.onClick.AddListener(delegate
                    {
                        WebserverManager.RunWebRequest(CollaboratorDeleteRequest.Create(Globals.webserverManager.ApiCallBaseUrl, item.ssed_id));
                        Destroy(newGO);
                    });
                }
            }
        }
    }
}
