/*
 * Once at start, shrinks the attached camera's viewport when the window is narrower than 1.6 so
 * that the picture keeps that aspect ratio, centred vertically. Wider windows keep the full
 * viewport.
 */
using EvleNor;
using UnityEngine;

namespace EvleNor
{
    public class ForceAspectRatio : MonoBehaviour
    {
        void Start()
        {
            float target_aspect = 1.6f;

            float window_aspect = (float)Screen.width / (float)Screen.height;

            float scale_height = window_aspect / target_aspect;

            Camera cam = GetComponent<Camera>();

            if (window_aspect < 1.6f)
            {
                if (scale_height < 1f)
                {
                    Rect rect = cam.rect;

                    rect.width = 1f;
                    // For example, a 1280x1024 window has an aspect of 1.25, so scale_height is
                    // 1.25 / 1.6 ≈ 0.78 and the bands above and below each take (1 − 0.78) / 2 ≈
                    // 0.11 of the height.
                    rect.height = scale_height;
                    rect.x = 0f;
                    rect.y = (1f - scale_height) / 2f;

                    cam.rect = rect;

                }
                else
                {
                    float scale_width = 1f / scale_height;

                    Rect rect = cam.rect;

                    rect.width = scale_width;
                    rect.height = 1f;
                    rect.x = (1f - scale_width) / 2f;
                    rect.y = 0f;

                    cam.rect = rect;
                }
            }
        }
    }
}
