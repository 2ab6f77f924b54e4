// Stand-in for the Unity engine (UnityEngine.dll): what the skier cluster reaches on game objects and transforms
// (a game object's legacy animation, finding a child transform by path, the rigid body's collision switch and the
// skinned mesh's bone quality).
namespace UnityEngine
{
    public partial class GameObject
    {
        public Animation animation { get { return GetComponent<Animation>(); } }
    }

    public partial class Transform
    {
        /// <summary>The child by name, or by a path of names separated by '/'; null when there is none.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                for (int i = 0; i < current.childCount && next == null; i++)
                {
                    if (current.GetChild(i).name == part) next = current.GetChild(i);
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }
    }

    public partial class Rigidbody
    {
        public bool detectCollisions { get; set; } = true;
    }

    public enum SkinQuality
    {
        Auto,
        Bone1,
        Bone2,
        Bone4
    }

    public partial class SkinnedMeshRenderer
    {
        public SkinQuality quality { get; set; }
    }
}
