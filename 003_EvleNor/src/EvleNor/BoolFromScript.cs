/*
 * When enabled, uses the inherited reflection helpers to find a script and read a member's value,
 * then sets the Toggle to it; a null result shows as unchecked.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvleNor
{
    public class BoolFromScript : ReflectionValueGrabber
    {
        public Toggle uiInput;

        void OnEnable()
        {
            FindScript();

            System.Object r = SearchMembers();
            bool b = false;
            if(r != null)
            {
                // The unboxing cast throws InvalidCastException if the member's value is not a
                // bool.
                b = (bool)r;
            }

            if(uiInput != null)
            {
                uiInput.isOn = b;
            }else
            {
                Debug.Log("BoolFromScript::OnEnable::No Toggle set.");
            }
        }

    }
    
}
