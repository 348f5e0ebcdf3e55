// Stand-in for the engine's plain values (UnityEngine): Color, Color32, Vector2, Texture, Texture2D.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        private static byte ToByte(float v) => (byte)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);
    }

    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    [Serializable]
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; }

        public virtual int height { get; }
    }

    /// <summary>A picture kept as pixels; (0, 0) is the bottom-left corner, coordinates repeat outside it.</summary>
    public class Texture2D : Texture
    {
        /// <summary>
        /// Pixels are held as float Colors, so GetPixel returns exactly what SetPixel stored;
        /// Unity's Texture2D(width, height) is RGBA32, which rounds each channel to steps of 1/255.
        /// </summary>
        private readonly Color[] pixels;
        private readonly int w;
        private readonly int h;

        public Texture2D(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        public override int width => w;

        public override int height => h;

        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];

        /// <summary>Uploads the pixels to the graphics card in the engine; here they are already in place.</summary>
        public void Apply()
        {
        }

        private int Index(int x, int y) => (((y % h) + h) % h * w) + (((x % w) + w) % w);
    }
}
