/*
 * Holds the response list given by SetResponses. Each open has the populator build forms from that
 * list, so SetResponses must come first.
 */
using System.Collections.Generic;

namespace EvleNor
{
    public class EditResponsesMenu : EditScenarioMenu
    {
        private List<Response> responses;

        public ResponsesPopulator populator;

        public void SetResponses(List<Response> r) {
            responses = r;
        }


        public override void open(bool playSound=true) {
            base.open(playSound);
            populator.Populate(responses);
        }
    }
}
