/*
 * An empty component: it holds no fields and runs no code.
 */
using UnityEngine;
using UnityEngine.UI;


namespace EvleNor
{
    public class FileBrowserLoader : MonoBehaviour {


    }
}
