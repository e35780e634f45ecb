/*
 * Loop-aware animation annotation: it matches a search only when the base rules pass, the search
 * is also a loop annotation, and the search asks for All or exactly the same loop part.
 */
using Base.Core;
using Base.Defs;
using Base.UI.MessageBox;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Base.Entities.Animations;

public enum AnimLoopPart
{
    [Index(":*")] All = 0,

    [Index(":S")] LoopStart = 1 << 0,
    [Index(":L")] LoopLoop = 1 << 1,
    [Index(":E")] LoopEnd = 1 << 2,
}

[CreateAssetMenu(fileName = "AnimLoopAnnotationDef", menuName = "Defs/Entities/Animations/AnimLoopAnnotation")]
public class AnimLoopAnnotationDef : AnimAnnotationDef
{
    public AnimLoopPart LoopPart = AnimLoopPart.All;

    public override bool Matches(AnimAnnotationDef search)
    {
        if (!base.Matches(search))
        {
            return false;
        }
        if (search is not AnimLoopAnnotationDef loopSearch)
        {
            return false;
        }
        // All is 0, so it acts as a wildcard only on the search side.
        return loopSearch.LoopPart == AnimLoopPart.All || loopSearch.LoopPart == this.LoopPart;
    }
}
