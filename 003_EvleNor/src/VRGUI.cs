/*
 * Declares an empty abstract MonoBehaviour type with no members.
 */
using UnityEngine;

public abstract class VRGUI : MonoBehaviour
{
}
