// Stand-in for the engine's textures and immediate-mode GUI: nothing is rendered. Each frame's draws are
// recorded (texture name or text, with its rect) for the host to print and click on; text fields keep a
// focus and take typed text from the host. Textures hold RGBA pixels and encode to / decode from PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        // Missing art is a blank placeholder of this size.
        public const int PLACEHOLDER_SIZE = 64;

        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal override Object Copy()
        {
            Texture2D copy = (Texture2D)base.Copy();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            // Takes an array of any length, unlike Unity, which rejects one smaller than the
            // texture; a short array here fails only later, when EncodeToPNG indexes past its end.
            pixels = (Color[])colors.Clone();
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }

        /// <summary>
        /// Does nothing, as SetPixels has already stored the pixels; Unity's Apply uploads the
        /// changed pixels to the graphics card.
        /// </summary>
        public void Apply()
        {
        }

        // RGBA, 8 bits a channel, no filtering; rows from the top.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float channel in new[] { c.r, c.g, c.b, c.a })
                        raw.WriteByte((byte)Math.Round(Math.Clamp(channel, 0f, 1f) * 255));
                }
            }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                raw.WriteTo(zlib);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads a PNG: its size always; its pixels when it is 8-bit RGBA or RGB, not interlaced.
        internal static Texture2D FromPNG(byte[] data)
        {
            if (data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return null;
            Texture2D texture = new Texture2D(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
            int depth = data[24], colorType = data[25], interlace = data[28];
            int channels = colorType == 6 ? 4 : colorType == 2 ? 3 : 0;
            if (depth != 8 || channels == 0 || interlace != 0)
                return texture;
            MemoryStream idat = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = ReadBigEndian(data, at);
                if (Encoding.ASCII.GetString(data, at + 4, 4) == "IDAT")
                    idat.Write(data, at + 8, length);
                at += length + 12;
            }
            idat.Position = 0;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(idat, CompressionMode.Decompress))
                zlib.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int stride = texture.width * channels;
            byte[] previous = new byte[stride];
            for (int row = 0; row < texture.height; row++)
            {
                int filter = bytes[row * (stride + 1)];
                byte[] line = new byte[stride];
                Array.Copy(bytes, row * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= channels ? line[i - channels] : 0;
                    int up = previous[i];
                    int upLeft = i >= channels ? previous[i - channels] : 0;
                    int p = left + up - upLeft;
                    int paeth = Math.Abs(p - left) <= Math.Abs(p - up) && Math.Abs(p - left) <= Math.Abs(p - upLeft)
                        ? left : Math.Abs(p - up) <= Math.Abs(p - upLeft) ? up : upLeft;
                    int predictor = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2 : filter == 4 ? paeth : 0;
                    line[i] = (byte)(line[i] + predictor);
                }
                for (int x = 0; x < texture.width; x++)
                {
                    int i = x * channels;
                    texture.pixels[(texture.height - 1 - row) * texture.width + x] = new Color(line[i] / 255f,
                        line[i + 1] / 255f, line[i + 2] / 255f, channels == 4 ? line[i + 3] / 255f : 1f);
                }
                previous = line;
            }
            return texture;
        }

        static void WriteChunk(Stream png, string type, byte[] body)
        {
            byte[] chunk = new byte[body.Length + 12];
            WriteBigEndian(chunk, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            body.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < body.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(chunk, body.Length + 8, (int)~crc);
            png.Write(chunk);
        }

        static void WriteBigEndian(byte[] buffer, int at, int value)
        {
            buffer[at] = (byte)(value >> 24);
            buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8);
            buffer[at + 3] = (byte)value;
        }

        static int ReadBigEndian(byte[] buffer, int at)
        {
            return buffer[at] << 24 | buffer[at + 1] << 16 | buffer[at + 2] << 8 | buffer[at + 3];
        }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();

        // No font is rendered: a wide (CJK) character is as wide as the font size, others 0.6 of it.
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : 14;
            float w = content.text.Sum(c => c > 0x2E80 ? size : size * 0.6f);
            return new Vector2(w, size * 1.25f);
        }
    }

    public class GUISkin
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style;
            if (!styles.TryGetValue(styleName, out style))
                styles[styleName] = style = new GUIStyle { fontSize = 14 };
            return style;
        }
    }

    // One thing a frame drew: a texture (Text holds its name), a label, a box or a text field.
    public sealed class GuiDraw
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public bool Focused;
    }

    public static class GUI
    {
        static List<GuiDraw> drawing = new List<GuiDraw>();
        static int fieldIndex;
        static int focusedField = -1;
        static string typed;

        public static GUISkin skin { get; private set; } = new GUISkin();

        public static Color color { get; set; } = Color.white;

        // What the last complete frame drew, in order.
        public static IReadOnlyList<GuiDraw> LastFrame { get; private set; } = new List<GuiDraw>();

        internal static void Reset()
        {
            drawing = new List<GuiDraw>();
            LastFrame = drawing;
            focusedField = -1;
            typed = null;
            skin = new GUISkin();
        }

        internal static void BeginFrame()
        {
            drawing = new List<GuiDraw>();
            fieldIndex = 0;
        }

        internal static void EndFrame()
        {
            LastFrame = drawing;
        }

        // The host's side: a click focuses the text field under it (by its place in the last frame).
        public static void ClickAt(Vector2 point)
        {
            List<GuiDraw> fields = LastFrame.Where(d => d.Kind == "textfield" || d.Kind == "password").ToList();
            int hit = fields.FindLastIndex(d => d.Rect.Contains(point));
            if (hit >= 0)
                focusedField = hit;
        }

        // The host's side: text typed into the focused field (replacing what it held), taken in when
        // the field is next drawn.
        public static void Type(string text)
        {
            typed = text;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            drawing.Add(new GuiDraw { Kind = "texture", Rect = position, Text = image.name });
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            // texCoords is ignored and the whole texture is recorded by name, whereas Unity draws
            // only the part of the texture that texCoords selects.
            DrawTexture(position, image);
        }

        /// <summary>
        /// The style is ignored here, as in Box: only kind, rect and text are recorded, while Unity
        /// draws the text with the style's font size, color and alignment.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            drawing.Add(new GuiDraw { Kind = "label", Rect = position, Text = text });
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            drawing.Add(new GuiDraw { Kind = "box", Rect = position, Text = text });
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            return Field("textfield", position, text, maxLength);
        }

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style)
        {
            // maskChar is ignored and the plain password is recorded as the draw's text, whereas
            // Unity shows one maskChar for each character.
            return Field("password", position, password, maxLength);
        }

        static string Field(string kind, Rect position, string text, int maxLength)
        {
            bool focused = fieldIndex++ == focusedField;
            if (focused && typed != null)
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                typed = null;
            }
            drawing.Add(new GuiDraw { Kind = kind, Rect = position, Text = text, Focused = focused });
            return text;
        }
    }
}
