// Stand-in for the game engine's textures and sprites: pixels kept in memory, with real PNG
// encoding and decoding. Pixel (0, 0) is the bottom-left one, as in the engine; PNG rows run top down.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps its pixels as one bottom-up Color array. ImageConversion's decoder fills it
    /// through Resize and then SetPixels, the encoder reads it back with GetPixels, and ReadPixels
    /// copies into it from the array of RenderTexture.active, which is created on first use.
    /// </summary>
    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
    }

    public sealed class Texture2D : Texture
    {
        private int w, h;
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public override int width => w;
        public override int height => h;

        internal void Resize(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("A texture's size must be positive.");
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        /// <summary>Coordinates outside the texture wrap around (the engine's default wrap mode, Repeat).</summary>
        public Color GetPixel(int x, int y) => pixels[((y % h) + h) % h * w + ((x % w) + w) % w];

        /// <summary>Row by row from the bottom; the array holds exactly width * height colours.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException($"SetPixels needs {pixels.Length} colours for a {w}x{h} texture.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        /// <summary>Nothing to upload: the pixels are already what GetPixel reads.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Copies the source rectangle of RenderTexture.active (origin bottom-left) to (destX, destY);
        /// parts outside either texture are skipped.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            // With no active RenderTexture the engine reads from the screen instead; this stub has
            // no screen, so it only logs an error and leaves the texture unchanged.
            if (active == null)
            {
                Debug.LogError("ReadPixels: no RenderTexture is active.");
                return;
            }
            Color[] from = active.Pixels;
            int sx0 = (int)source.x, sy0 = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int y = 0; y < sh; y++)
            {
                for (int x = 0; x < sw; x++)
                {
                    int sx = sx0 + x, sy = sy0 + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= active.width || sy >= active.height) continue;
                    SetPixel(dx, dy, from[sy * active.width + sx]);
                }
            }
        }
    }

    /// <summary>A render target: its pixels are what Camera.Render fills.</summary>
    public class RenderTexture : Texture
    {
        private readonly int w, h;
        private Color[] pixels;

        /// <summary>
        /// depth is ignored and no depth buffer is kept, unlike the engine's RenderTexture, which
        /// allocates a depth buffer of that many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
        }

        public override int width => w;
        public override int height => h;

        public static RenderTexture active { get; set; }

        internal Color[] Pixels => pixels ??= new Color[w * h];

        internal void Fill(Color color) => Array.Fill(Pixels, color);
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// rect and pivot are ignored and the texture is not kept: the sprite holds only the
        /// texture's name. The engine's Sprite exposes its texture, rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture?.name };
    }

    /// <summary>PNG encoding and decoding, as extension methods on Texture2D as in the engine.</summary>
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>An 8-bit RGBA, non-interlaced PNG of the texture.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            Color[] pixels = tex.GetPixels();
            var raw = new byte[h * (1 + w * 4)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    Color c = pixels[y * w + x];
                    raw[o++] = ToByte(c.r);
                    raw[o++] = ToByte(c.g);
                    raw[o++] = ToByte(c.b);
                    raw[o++] = ToByte(c.a);
                }
            }

            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, leaveOpen: true)) z.Write(raw, 0, raw.Length);

            var header = new byte[13];
            WriteUInt(header, 0, (uint)w);
            WriteUInt(header, 4, (uint)h);
            header[8] = 8; // bit depth
            header[9] = 6; // colour type: RGBA
            // compression, filter method and interlace: 0

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Replaces the texture's size and pixels with the PNG's. Reads 8-bit non-interlaced PNGs of
        /// colour type RGB, RGBA, grey or grey+alpha, with any of the five row filters; returns false
        /// (texture unchanged) for anything else or for damaged data.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // JPEG data gives false here, whereas the engine's LoadImage also decodes JPEG as well
            // as PNG.
            try
            {
                return Decode(tex, data);
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is EndOfStreamException)
            {
                return false;
            }
        }

        private static bool Decode(Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < Signature.Length) return false;
            for (int i = 0; i < Signature.Length; i++) if (data[i] != Signature[i]) return false;

            int w = 0, h = 0, channels = 0;
            var idat = new MemoryStream();
            bool ended = false;
            for (int pos = Signature.Length; pos + 12 <= data.Length && !ended;)
            {
                int length = (int)ReadUInt(data, pos);
                if (length < 0 || pos + 12 + length > data.Length) return false;
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (Crc(data, pos + 4, length + 4) != ReadUInt(data, pos + 8 + length)) return false;
                int body = pos + 8;
                switch (type)
                {
                    case "IHDR":
                        w = (int)ReadUInt(data, body);
                        h = (int)ReadUInt(data, body + 4);
                        byte depth = data[body + 8], colorType = data[body + 9], interlace = data[body + 12];
                        channels = colorType switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
                        if (depth != 8 || interlace != 0 || channels == 0 || w <= 0 || h <= 0) return false;
                        break;
                    case "IDAT":
                        idat.Write(data, body, length);
                        break;
                    case "IEND":
                        ended = true;
                        break;
                }
                pos += 12 + length;
            }
            if (channels == 0 || !ended) return false;

            int stride = w * channels;
            var raw = new byte[h * (1 + stride)];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.ReadExactly(raw, 0, raw.Length);

            var rows = new byte[h * stride];
            for (int y = 0; y < h; y++)
            {
                byte filter = raw[y * (1 + stride)];
                int src = y * (1 + stride) + 1, dst = y * stride, up = dst - stride;
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? rows[dst + i - channels] : 0;
                    int b = y > 0 ? rows[up + i] : 0;
                    int c = y > 0 && i >= channels ? rows[up + i - channels] : 0;
                    int predictor = filter switch
                    {
                        0 => 0,
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => Paeth(a, b, c),
                        _ => throw new InvalidDataException("Unknown PNG row filter."),
                    };
                    rows[dst + i] = (byte)(raw[src + i] + predictor);
                }
            }

            var pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int p = y * stride + x * channels;
                    float v0 = rows[p] / 255f;
                    pixels[(h - 1 - y) * w + x] = channels switch
                    {
                        1 => new Color(v0, v0, v0, 1f),
                        2 => new Color(v0, v0, v0, rows[p + 1] / 255f),
                        3 => new Color(v0, rows[p + 1] / 255f, rows[p + 2] / 255f, 1f),
                        _ => new Color(v0, rows[p + 1] / 255f, rows[p + 2] / 255f, rows[p + 3] / 255f),
                    };
                }
            }
            tex.Resize(w, h);
            tex.SetPixels(pixels);
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var chunk = new byte[12 + body.Length];
            WriteUInt(chunk, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            Array.Copy(body, 0, chunk, 8, body.Length);
            WriteUInt(chunk, 8 + body.Length, Crc(chunk, 4, body.Length + 4));
            s.Write(chunk, 0, chunk.Length);
        }

        private static void WriteUInt(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint ReadUInt(byte[] b, int at) =>
            (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

        private static readonly uint[] CrcTable = MakeCrcTable();

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>The CRC-32 that PNG chunks carry, over a chunk's type and data.</summary>
        private static uint Crc(byte[] b, int start, int length)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = start; i < start + length; i++) c = CrcTable[(c ^ b[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }
}
