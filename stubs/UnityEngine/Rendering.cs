// Stand-in for Unity's renderers, assets, audio, animator and canvas (UnityEngine). Nothing is
// drawn: each keeps the state that the scripts set and read. Art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private static readonly List<string> _sortingLayers = new List<string> { "Default" };

        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        [NonSerialized] private Material[] _materials;

        /// <summary>
        /// Layer names match without regard to case; a new name gets the next id.
        /// </summary>
        public string sortingLayerName
        {
            get { return _sortingLayers[sortingLayerID]; }
            set
            {
                var id = _sortingLayers.FindIndex(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase));
                if (id < 0)
                {
                    _sortingLayers.Add(value);
                    id = _sortingLayers.Count - 1;
                }
                sortingLayerID = id;
            }
        }

        /// <summary>
        /// Each renderer gets its own material instance on first use, as Unity's materials does.
        /// </summary>
        public Material[] materials => _materials ?? (_materials = new[] { new Material() });
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Texture2D : Object
    {
        public readonly int width;
        public readonly int height;
        /// <summary>
        /// No member writes these pixels, so each texture stays transparent black with every
        /// channel zero and EncodeToPNG gives a blank image, whereas Unity's texture can be filled
        /// with SetPixels.
        /// </summary>
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        /// <summary>
        /// A real PNG: 8-bit RGBA, rows from the top, zlib-compressed.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (var y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    var c = _pixels[y * width + x];
                    foreach (var v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255));
                }
            }
            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                raw.WriteTo(zlib);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteInt(byte[] buffer, int at, int value)
        {
            for (var i = 0; i < 4; i++) buffer[at + i] = (byte)(value >> (24 - 8 * i));
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 4];
            for (var i = 0; i < 4; i++) chunk[i] = (byte)type[i];
            data.CopyTo(chunk, 4);
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            png.Write(length);
            png.Write(chunk);
            uint crc = 0xffffffff;
            foreach (var b in chunk)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            var sum = new byte[4];
            WriteInt(sum, 0, (int)~crc);
            png.Write(sum);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // channels and stream are ignored and no sample data is kept, so only the name and
            // length can be read back, unlike Unity's clip.
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// Play counts plays; nothing is heard.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float pitch = 1;
        [NonSerialized] public int PlayCount;

        public void Play()
        {
            PlayCount++;
        }
    }

    /// <summary>
    /// Remembers its bool parameters and the last state played.
    /// </summary>
    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] public string PlayedState;

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;

        public void Play(string stateName)
        {
            PlayedState = stateName;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    /// <summary>
    /// Only two of Unity's many languages are declared, so these members do not carry Unity's
    /// numeric values.
    /// </summary>
    public enum SystemLanguage
    {
        English,
        Unknown
    }
}
