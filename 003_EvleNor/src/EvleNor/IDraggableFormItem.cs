/*
 * Declares the contract for form items that can be moved onto other form items.
 */
using UnityEngine;

namespace EvleNor{
    public interface IDraggableFormItem{
        void MoveTo(IDraggableFormItem f);
    }
}
