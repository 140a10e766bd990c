/*
 * Spins this UI element clockwise on screen around its z axis at speed degrees per second.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SpriteSpin : MonoBehaviour
{
    public float speed = 330f;
    private RectTransform rectTransform;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        Quaternion rot = rectTransform.rotation;
        // Scaled by frame time: at 330 degrees per second and 60 frames per second, z drops 5.5
        // degrees per frame.
        rot = Quaternion.Euler(rot.eulerAngles.x, rot.eulerAngles.y, rot.eulerAngles.z - Time.deltaTime * speed);
        rectTransform.rotation = rot;
    }
}
