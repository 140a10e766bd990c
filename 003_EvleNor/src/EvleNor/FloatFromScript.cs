/*
 * Each time the object is enabled, reads a float member through the inherited reflection lookup
 * and writes it to the scrollbar, the slider, or both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class FloatFromScript : ReflectionValueGrabber
    {

        public Scrollbar uiInput;
        public Slider uiSlider;

        void OnEnable()
        {
            sourceScript = sourceTransform.gameObject.GetComponent(scriptName) as MonoBehaviour;

            var temp = SearchMembers();
            float val = 0f;
            // The unboxing cast needs the member to be exactly a float; a null result keeps the
            // default of 0.
            if (temp != null) { val = (float)temp; }

            if (uiInput != null) { uiInput.value = val; }
            if (uiSlider != null) { uiSlider.value = val; }
            else { Debug.Log("TextFromScript::OnEnable::No Scrollbar or Slider set."); }
        }
    }
}
