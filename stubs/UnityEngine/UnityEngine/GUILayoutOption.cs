// Stand-in of the Unity engine's GUILayoutOption: a size rule of an immediate-mode GUI element; kept, nothing is laid out.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string rule, object value)
        {
            Rule = rule;
            Value = value;
        }

        internal string Rule { get; }

        internal object Value { get; }
    }
}
