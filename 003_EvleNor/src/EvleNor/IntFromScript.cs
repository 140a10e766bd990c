/*
 * Each time the object is enabled, reads an int member through the inherited reflection lookup and
 * writes it to the scrollbar, the slider, or both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class IntFromScript : ReflectionValueGrabber
    {

        public Scrollbar uiInput;
        public Slider uiSlider;

        void OnEnable()
        {
            sourceScript = sourceTransform.gameObject.GetComponent(scriptName) as MonoBehaviour;

            var temp = SearchMembers();
            int val = 0;
            // The unboxing cast needs the member to be exactly an int; a null result keeps the
            // default of 0.
            if (temp != null) { val = (int)temp; }

            if (uiInput != null) { uiInput.value = val; }
            if (uiSlider != null) { uiSlider.value = val; }
            else { Debug.Log("TextFromScript::OnEnable::No Scrollbar or Slider set."); }
        }
    }
}
