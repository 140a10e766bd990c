/*
 * Builds one ResponseForm per response and hands every form the same list, so their edits and
 * reorders land in it directly. The last child left by ClearTransform is taken as the add button
 * and moved back to the end after the forms. Adding a response creates it, appends it to the list
 * and to Response.allResponses, marks it preselected and rebuilds everything so its accordion
 * opens.
 */
namespace EvleNor
{
    using System.Collections.Generic;
    using EvleNor.Helpers;
    using UnityEngine;

    public class ResponsesPopulator : MenuPopulator
    {
        List<Response> responses = new List<Response>();
        public GameObject responseFormPrefab;

        /// <summary>
        /// Response whose accordion opens on the next rebuild; cleared once used, so later rebuilds
        /// open the first response instead.
        /// </summary>
        Response preselectedResponse;

        public void Populate (List<Response> responses) {
            this.responses = responses;

            ClearTransform(null, 1);

            Transform buttonTransform = transform.GetChild(transform.childCount - 1);

            foreach (Response r in responses) {
                GameObject go = Instantiate(responseFormPrefab, transform, false);
                ResponseForm rf = go.GetComponent<ResponseForm>();
                rf.SetupForm(responses, r);
                
                if (preselectedResponse == null &&  r == responses[0]) {
                    go.GetComponentInChildren<Accordion>().isOpen = true;
                }

                if (r == preselectedResponse) {
                    go.GetComponentInChildren<Accordion>().isOpen = true;
                    preselectedResponse = null;
                }
            }
            buttonTransform.SetAsLastSibling();
        }

        public void AddNewResponse() {
            AddNewResponse(null);
        }

        public void AddNewResponse(Conversationalist npc) {
            Response r = CreateNewResponse(gameObject, responses);

            

            if (npc != null) {
                Speech s = ScriptableObject.CreateInstance<Speech>();
                SpeechLine sl = ScriptableObject.CreateInstance<SpeechLine>();
                sl.speech = s;
                s.npcid = npc.npcID;
                // s.npcid is set first because GetNPC resolves the speaker from it; the line's
                // AnimationOverrider is then added as a component on that NPC's object.
                sl.animations = s.GetNPC().gameObject.AddComponent<AnimationOverrider>();
                s.speechLines.Add(sl);
                r.speeches.Add(s);
            }



            responses.Add(r);
            Response.allResponses.Add(r);

            preselectedResponse = r;
            Populate(responses);



        }

        /// <summary>
        /// The Response is a component added to go. The ID follows the last entry when it parses as
        /// an int: last "7" gives "8", last "intro" gives "unset ID", an empty list gives "1".
        /// Score and an empty dependency Expression are created so the form can read r.score and
        /// r.dependency.original at once.
        /// </summary>
        public static Response CreateNewResponse(GameObject go, List<Response> responses) {
            Response r = go.AddComponent<Response>();

            string id = "unset ID";
            if (responses.Count > 0) {
                Response previousResponse = responses[responses.Count - 1];
                int numId = -1;
                if (int.TryParse(previousResponse.id, out numId)) {
                    numId++;
                    id = numId.ToString();
                } else {
                    id = "unset ID";
                }
            } else {
                id = "1";
            }
            r.id = id;

            r.score = ScriptableObject.CreateInstance<Score>();
            r.dependency = ScriptableObject.CreateInstance<Expression>();
            r.dependency.CreateExpression("");

            return r;
        }

        public List<Response> GetResponses () {
            return responses;
        }
    }
}
