// Stand-in for the Unity engine API (renderers, materials, meshes, textures, text, particles, GL, GUI),
// written from the game's calls. Nothing is drawn; the values the game sets are kept to be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material _sharedMaterial;
        private bool _instanced;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>The material shared with other renderers.</summary>
        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; _instanced = false; }
        }

        /// <summary>This renderer's own copy of the shared material, made on first access.</summary>
        public Material material
        {
            get
            {
                if (!_instanced)
                {
                    _sharedMaterial = _sharedMaterial != null ? new Material(_sharedMaterial) : new Material();
                    _instanced = true;
                }
                return _sharedMaterial;
            }
            set { _sharedMaterial = value; _instanced = true; }
        }

        /// <summary>World-space box around the object's text or mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var text = GetComponent<TextMesh>();
                var filter = GetComponent<MeshFilter>();
                Vector3[] points = text != null ? text.LocalCorners()
                    : filter != null && filter.mesh != null && filter.mesh.vertices != null ? filter.mesh.vertices
                    : new Vector3[0];
                if (points.Length == 0)
                    return new Bounds(transform.position, Vector3.zero);
                var box = new Bounds(transform.TransformPoint(points[0]), Vector3.zero);
                foreach (var point in points)
                    box.Encapsulate(transform.TransformPoint(point));
                return box;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
        }

        /// <summary>The "_Color" property.</summary>
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>An unset colour reads as clear black.</summary>
        public Color GetColor(string propertyName)
        {
            Color color;
            return _colors.TryGetValue(propertyName, out color) ? color : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string propertyName, Color color)
        {
            _colors[propertyName] = color;
        }

        /// <summary>Nothing reads a float or texture back, so they are not kept.</summary>
        public void SetFloat(string propertyName, float value)
        {
        }

        public void SetTexture(string propertyName, Texture texture)
        {
        }
    }

    public class Shader : Object
    {
        internal Shader()
        {
        }
    }

    public class Texture : Object
    {
        internal Texture()
        {
        }
    }

    public sealed class Texture2D : Texture
    {
        internal Texture2D()
        {
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices;
        private Vector2[] _uv;
        private int[] _triangles;

        public Mesh()
        {
        }

        public Vector3[] vertices { get { return _vertices; } set { _vertices = value; } }

        public Vector2[] uv { get { return _uv; } set { _uv = value; } }

        public int[] triangles { get { return _triangles; } set { _triangles = value; } }

        /// <summary>Normals only shade the drawing, which the stand-in does not do.</summary>
        public void RecalculateNormals()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh mesh { get { return _mesh; } set { _mesh = value; } }
    }

    public sealed class Projector : Behaviour
    {
        private Material _material;

        public Material material { get { return _material; } set { _material = value; } }
    }

    /// <summary>Text laid out in the object's XY plane.</summary>
    public sealed class TextMesh : Component
    {
        // No font is loaded: each line is characterSize high and each character half as wide.
        private const float CharacterWidth = 0.5f;

        private string _text = "";
        private float _characterSize = 1f;
        private TextAnchor _anchor;

        public string text { get { return _text; } set { _text = value; } }

        public float characterSize { get { return _characterSize; } set { _characterSize = value; } }

        public TextAnchor anchor { get { return _anchor; } set { _anchor = value; } }

        /// <summary>Corners of the laid-out text in local space; the anchor (upper/middle/lower by left/center/right) sits at the origin.</summary>
        internal Vector3[] LocalCorners()
        {
            string[] lines = (_text ?? "").Split('\n');
            int longest = 0;
            foreach (var line in lines)
                longest = Math.Max(longest, line.Length);
            float width = longest * CharacterWidth * _characterSize, height = lines.Length * _characterSize;
            float left = -width * ((int)_anchor % 3) * 0.5f, top = height * ((int)_anchor / 3) * 0.5f;
            return new[]
            {
                new Vector3(left, top, 0f), new Vector3(left + width, top, 0f),
                new Vector3(left, top - height, 0f), new Vector3(left + width, top - height, 0f),
            };
        }
    }

    public sealed class ParticleSystem : Component
    {
        private bool _enableEmission = true;
        private Color _startColor = new Color(1f, 1f, 1f, 1f);
        private bool _isPlaying;

        public bool enableEmission { get { return _enableEmission; } set { _enableEmission = value; } }

        public Color startColor { get { return _startColor; } set { _startColor = value; } }

        public bool isPlaying { get { return _isPlaying; } }

        public void Play()
        {
            _isPlaying = true;
        }

        public void Stop()
        {
            _isPlaying = false;
        }

        /// <summary>Removes the live particles; the stand-in emits none.</summary>
        public void Clear()
        {
        }
    }

    public sealed class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
        }
    }

    /// <summary>Immediate-mode GUI: the colour is kept, labels are not drawn.</summary>
    public class GUI
    {
        private static Color _color = new Color(1f, 1f, 1f, 1f);

        public static Color color { get { return _color; } set { _color = value; } }

        public static void Label(Rect position, string text)
        {
        }
    }
}
