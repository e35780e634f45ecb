// Stand-in of the Unity engine's PhysicMaterial: a named surface asset that keeps its friction and bounce.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }

        public PhysicMaterial(string name)
        {
            this.name = name;
        }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
    }
}
