using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{   
    /**** 
    * Clears/deselects all child star sprites by applying the unselectedStarSprite to all the star objects
    * 
    */
    public class ClearRatingStars : MonoBehaviour
    {
        public Sprite unselectedStarSprite;

        private void OnEnable()
        {
            for (int i = 0; i < this.transform.childCount; i++)
            {
                // Every direct child must have an Image, or this throws.
                transform.GetChild(i).gameObject.GetComponent<Image>().sprite = unselectedStarSprite;

            }
        }
    }
}
