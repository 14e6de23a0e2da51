// Stand-in for UnityEngine, the game's engine: colours, textures and render textures whose pixels
// are held in memory, Graphics.Blit as a plain copy, and MonoBehaviour's SendMessage.
using System.Reflection;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// This has no channels here; Unity's Color32 holds r, g, b and a as bytes.
    /// </summary>
    public struct Color32 { }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class MonoBehaviour
    {
        // Unity calls a message such as Awake or Start, public or not.
        public void SendMessage(string methodName)
        {
            // A missing method throws here; Unity only logs that the message had no receiver.
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class Texture
    {
        public int width, height;
        internal Color[] pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        public void SetPixels(Color[] colors) { colors.CopyTo(pixels, 0); }

        // Uploads the pixels to the graphics card in Unity; here they are already where they are read.
        public void Apply() { }

        // Copies the rectangle of the active render texture to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = active.pixels[((int)source.y + y) * active.width + (int)source.x + x];
        }
    }

    public enum RenderTextureFormat { ARGBFloat }

    public enum RenderTextureReadWrite { Linear }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { source.pixels.CopyTo(dest.pixels, 0); }
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer
    {
        public Material material = new Material();
    }
}
