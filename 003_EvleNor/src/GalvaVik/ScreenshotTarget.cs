/*
 * Holds, for one capture resolution, a render texture to draw into and a CPU-side texture to read
 * pixels back into; both are created on first access, and Clear drops them so the next access
 * builds them again.
 */
using UnityEngine;

namespace GalvaVik
{
    public class ScreenshotTarget
    {
        private readonly int width;
        private readonly int height;
        private readonly Rect rect;
        private RenderTexture renderTexture;
        private Texture2D texture2D;

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public RenderTexture RenderTexture
        {
            get
            {
                if(renderTexture == null)
                {
                    // The 24-bit depth buffer lets cameras render with depth testing into this
                    // texture.
                    renderTexture = new RenderTexture(width, height, 24);
                }
                return renderTexture;
            }
        }
        public Texture2D Texture2D
        {
            get
            {
                if (texture2D == null)
                {
                    // RGB24 without mipmaps, so raw data is 3 bytes per pixel.
                    texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);
                }
                return texture2D;
            }
        }
        public Rect Rect { get { return rect; } }
        
        public ScreenshotTarget(int width, int height)
        {
            this.width = width;
            this.height = height;

            // Covers the whole texture and serves as the ReadPixels source region.
            this.rect = new Rect(0, 0, width, height);
        }

        public void Clear()
        {
            // Only the render texture is destroyed here; the Texture2D reference is just dropped.
            UnityEngine.Object.Destroy(renderTexture);
            renderTexture = null;
            texture2D = null;
        }
    }
}
