/*
 * A base component that uses reflection to read a public field or property, by name, from a script
 * found by type name on a source transform. Start resolves the script through OnManagerLoaded,
 * which falls back to the main menu object when no source is set. SearchMembers finds the member
 * on its first successful call, caches it, and returns its current value on each call. Subclasses
 * call SearchMembers and convert the returned object.
 */
using UnityEngine;
using System;
using System.Reflection;
using UnityEngine.UI;

namespace EvleNor
{
    public class ReflectionValueGrabber : MonoBehaviour
    {
        // Reads a field or property from a script on the source transform.
        public Transform sourceTransform;
        public string scriptName;
        protected MonoBehaviour sourceScript;
        public string nameOfProperty;
        protected MemberInfo foundMember = null;

        protected virtual void Start()
        {
            OnManagerLoaded();
        }

        /// <summary>
        /// This is public so it can be called again once the menu object exists. With neither a
        /// source nor a menu object, it only logs and leaves sourceScript unset.
        /// </summary>
        public virtual void OnManagerLoaded()
        {
            if (sourceTransform == null)
            {
                if (Globals.MenuGameObject != null)
                {
                    sourceTransform = Globals.MenuGameObject.transform;
                    Debug.LogError(gameObject.name + "::ReflectionValueGrabber:OnManagerLoaded::No source transform set, assumed main menu.");
                }
                else { Debug.Log(gameObject.name + "::ReflectionValueGrabber::OnManagerLoaded::No manager exists yet, will try again when it's loaded."); }
            }
            if(sourceTransform != null) { FindScript(); }
        }

        /// <summary>
        /// Only fields and properties can be read; if the name matched a method, this throws
        /// NotSupportedException. For static members, forObject is ignored.
        /// </summary>
        public static object GetValue(MemberInfo memberInfo, object forObject)
        {
            switch (memberInfo.MemberType)
            {
                case MemberTypes.Field:
                    return ((FieldInfo)memberInfo).GetValue(forObject);
                case MemberTypes.Property:
                    return ((PropertyInfo)memberInfo).GetValue(forObject, null);
                default:
                    throw new NotSupportedException("ReflectionValueGrabber::GetValue::Unsupported member type " + memberInfo.MemberType);
            }
        }

        public void FindScript()
        {
            if (sourceTransform == null)
            {
                Debug.LogError("ReflectionValueGrabber::FindScript::Source transform not set on " + name);
                return;
            }
            // GetComponent(string) matches by type name, and the cast gives null for a component
            // that is not a MonoBehaviour.
            sourceScript = sourceTransform.gameObject.GetComponent(scriptName) as MonoBehaviour;
            if (sourceScript == null) { Debug.LogError("ReflectionValueGrabber::FindScript::Couldn't find " + scriptName + " on " + sourceTransform.name);
                return;
            }
        }

        public object SearchMembers()
        {
            if (sourceScript != null)
            {
                // The search runs only while nothing is cached, so a name that matches nothing
                // returns null and repeats the search on every call.
                if (foundMember == null)
                {
                    // FlattenHierarchy makes public static members of base classes visible
                    // alongside the instance members.
                    MemberInfo[] members = sourceScript.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                    foreach (MemberInfo member in members)
                    {
                        if (member.Name == nameOfProperty)
                        {
                            foundMember = member;
                            return GetValue(member, sourceScript);
                        }
                    }
                }
                else
                {
                    // The cached member is read against the current script each time, so the value
                    // reflects the script's state at the moment of the call.
                    return GetValue(foundMember, sourceScript);
                }
            }
            else { Debug.LogError("ReflectionValueGrabber::SearchMembers::" + gameObject.name + " couldn't find source script!"); }
            return null;
        }
    }
}
