// Stand-in of the Unity engine's UnityEngine.Rendering.CompareFunction: a depth or stencil test.
namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled,
        Never,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always
    }
}
