// Stand-in for the Unity engine (UnityEngine.dll): textures keep their name and size and draw nothing.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
