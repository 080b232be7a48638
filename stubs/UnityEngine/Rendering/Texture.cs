// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): sizes and pixels kept in memory.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected Texture() { }

        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => m_Pixels[PixelIndex(x, y)] = color;

        public Color GetPixel(int x, int y) => m_Pixels[PixelIndex(x, y)];

        /// <summary>Uploads the pixels to the GPU in Unity; nothing to upload here.</summary>
        public void Apply() { }

        // Coordinates outside the texture are clamped to its edge.
        private int PixelIndex(int x, int y) => Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Unity hands out a pooled texture; here a new one of the asked size.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }
}
