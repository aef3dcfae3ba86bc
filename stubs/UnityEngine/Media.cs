// Stand-in for the Unity engine's renderer and media: textures hold RGBA pixels (decoded with
// StbImageSharp, encoded to JPEG with StbImageWriteSharp), GL quads fill rectangles of the active
// render target, audio clips take their length from the file (TagLibSharp), AudioSource keeps a
// play position, and WWW fetches http(s) or file:// URLs on a background task.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        internal byte[] pixels = new byte[0];
        internal void Resize(int w, int h) { width = w; height = h; pixels = new byte[w * h * 4]; }
        internal void Fill(int x0, int y0, int x1, int y1, Color c)
        {
            byte[] rgba = { B(c.r), B(c.g), B(c.b), B(c.a) };
            for (int y = Math.Max(0, y0); y < Math.Min(height, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(width, x1); x++)
                    Buffer.BlockCopy(rgba, 0, pixels, (y * width + x) * 4, 4);
        }
        static byte B(float v) { return (byte)Math.Round(Math.Max(0, Math.Min(1, v)) * 255); }
        /// <summary>
        /// The index comes straight from x and y with no clamping or wrapping. Coordinates outside
        /// the texture read another row or throw, whereas Unity clamps or repeats them by the
        /// texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            int i = (y * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mipChain arguments are ignored. Pixels are always stored as four bytes
        /// per pixel, RGBA, in rows from bottom to top.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        internal static Texture2D White() { var t = new Texture2D(4, 4); t.Fill(0, 0, 4, 4, Color.white); t.name = "UnityWhite"; return t; }

        public bool LoadImage(byte[] data)
        {
            try
            {
                var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                // Unity's rows run bottom to top.
                Resize(img.Width, img.Height);
                int row = img.Width * 4;
                for (int y = 0; y < img.Height; y++) Buffer.BlockCopy(img.Data, y * row, pixels, (img.Height - 1 - y) * row, row);
                return true;
            }
            catch (Exception) { return false; }
        }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = Graphics.activeTarget;
            for (int y = 0; y < (int)source.height && y + destY < height; y++)
                for (int x = 0; x < (int)source.width && x + destX < width; x++)
                {
                    int d = ((y + destY) * width + x + destX) * 4;
                    int sx = x + (int)source.x, sy = y + (int)source.y;
                    if (src != null && sx < src.width && sy < src.height) Buffer.BlockCopy(src.pixels, (sy * src.width + sx) * 4, pixels, d, 4);
                    else { pixels[d] = pixels[d + 1] = pixels[d + 2] = 0; pixels[d + 3] = 255; }
                }
        }
        /// <summary>
        /// This does nothing here because pixels live only in the managed array. In Unity, Apply
        /// uploads pixel changes to the GPU, and pixel edits are not drawn until it is called.
        /// </summary>
        public void Apply() { }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            var flipped = new byte[pixels.Length];
            int row = width * 4;
            for (int y = 0; y < height; y++) Buffer.BlockCopy(pixels, y * row, flipped, (height - 1 - y) * row, row);
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(flipped, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored; only a colour buffer of width by height is allocated.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored, so the sprite always stands for the whole texture
            // and takes the texture's name.
            return new Sprite { texture = texture, name = texture == null ? "" : texture.name };
        }
    }

    public class Material : Object
    {
        internal Color color = Color.white;
        /// <summary>
        /// The texture is dropped. GL drawing here fills with the material's colour only, whereas
        /// Unity binds the texture to the named shader property.
        /// </summary>
        public void SetTexture(string property, Texture t) { }
        /// <summary>
        /// Only "_Color" is kept and any other property name is ignored. Unity sets whichever
        /// colour property of the shader is named.
        /// </summary>
        public void SetColor(string property, Color c) { if (property == "_Color") color = c; }
        public bool SetPass(int pass) { GL.material = this; return true; }
    }

    public static class Graphics
    {
        internal static Texture activeTarget;
        public static void SetRenderTarget(RenderTexture rt) { activeTarget = rt; }
    }

    public static class GL
    {
        public const int QUADS = 7;
        internal static Material material;
        static readonly System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
        /// <summary>
        /// The matrix calls are empty, and vertex coordinates are taken as already in the 0..1
        /// range of the target, as after LoadOrtho.
        /// </summary>
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            var t = Graphics.activeTarget;
            if (t != null && clearColor) t.Fill(0, 0, t.width, t.height, backgroundColor);
        }
        /// <summary>
        /// The mode is ignored, so every four vertices are treated as one quad.
        /// </summary>
        public static void Begin(int mode) { vertices.Clear(); }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { vertices.Add(new Vector3(x, y, z)); }
        /// <summary>
        /// Each group of four vertices fills the axis-aligned box around them, clamped to 0..1, in
        /// the material colour. For example, on a 100 by 50 target, x from 0.1 to 0.3 and y from
        /// 0.2 to 0.4 fill columns 10 to 29 and rows 10 to 19. Unity rasterises the actual,
        /// possibly textured, quad.
        /// </summary>
        public static void End()
        {
            var t = Graphics.activeTarget;
            for (int i = 0; t != null && i + 3 < vertices.Count; i += 4)
            {
                float minX = 1, minY = 1, maxX = 0, maxY = 0;
                for (int k = i; k < i + 4; k++)
                {
                    minX = Math.Min(minX, vertices[k].x); maxX = Math.Max(maxX, vertices[k].x);
                    minY = Math.Min(minY, vertices[k].y); maxY = Math.Max(maxY, vertices[k].y);
                }
                t.Fill((int)Math.Floor(minX * t.width), (int)Math.Floor(minY * t.height), (int)Math.Ceiling(maxX * t.width), (int)Math.Ceiling(maxY * t.height), material == null ? Color.white : material.color);
            }
            vertices.Clear();
        }
    }

    /// <summary>Reads a media file's length and picture size with TagLibSharp.</summary>
    internal static class MediaInfo
    {
        sealed class Bytes : TagLib.File.IFileAbstraction
        {
            readonly byte[] data;
            public Bytes(byte[] data) { this.data = data; }
            public string Name { get { return "media"; } }
            public Stream ReadStream { get { return new MemoryStream(data, false); } }
            public Stream WriteStream { get { return new MemoryStream(data, false); } }
            public void CloseStream(Stream stream) { stream.Dispose(); }
        }
        static string Mime(byte[] d)
        {
            if (d.Length > 12 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F') return "taglib/wav";
            if (d.Length > 8 && d[4] == 'f' && d[5] == 't' && d[6] == 'y' && d[7] == 'p') return "taglib/mp4";
            if (d.Length > 4 && d[0] == 'O' && d[1] == 'g' && d[2] == 'g') return "taglib/ogg";
            return "taglib/mp3";
        }
        /// <summary>Length in seconds, width and height; zeros when the bytes are no media file.</summary>
        internal static Tuple<double, int, int> Read(byte[] data)
        {
            try
            {
                using (var f = TagLib.File.Create(new Bytes(data), Mime(data), TagLib.ReadStyle.Average))
                    return Tuple.Create(f.Properties.Duration.TotalSeconds, f.Properties.VideoWidth, f.Properties.VideoHeight);
            }
            catch (Exception) { return Tuple.Create(0.0, 0, 0); }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public float time;
        bool playing;
        public bool isPlaying { get { return playing; } }
        public void Play() { if (clip != null) { if (time >= clip.length) time = 0; playing = true; } }
        public void Pause() { playing = false; }
        void Update()
        {
            if (!playing || clip == null) return;
            time = Math.Min(clip.length, time + Time.deltaTime);
            if (time >= clip.length) playing = false;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] data = new byte[0];
        string err;
        Texture2D tex;
        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file://")) { data = File.ReadAllBytes(url.Substring(7)); return; }
                    using (var resp = await http.GetAsync(url))
                    {
                        var body = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        else data = body;
                    }
                }
                catch (Exception e) { err = e.Message; }
            });
        }
        public bool isDone { get { return task.IsCompleted; } }
        public override bool keepWaiting { get { return !task.IsCompleted; } }
        public string error { get { return isDone ? err : null; } }
        public byte[] bytes { get { return isDone ? data : new byte[0]; } }
        public Texture2D texture
        {
            get
            {
                if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(bytes); }
                return tex;
            }
        }
        public AudioClip GetAudioClip() { return new AudioClip { length = (float)MediaInfo.Read(bytes).Item1, name = Path.GetFileNameWithoutExtension(url) }; }
        public void Dispose() { }
    }
}
