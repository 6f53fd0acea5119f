// Stands in for the Unity engine: art and data assets (sprites, textures, materials, text assets). Nothing is drawn.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels, from the normalized pivot given to Create.</summary>
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), name = texture?.name ?? "" };
        }
    }

    public class Material : Object
    {
        internal Material() { }
        public Material(Material source) { name = source.name; }
    }

    /// <summary>A text file from a Resources folder.</summary>
    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text ?? ""; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public class RuntimeAnimatorController : Object { }
}
