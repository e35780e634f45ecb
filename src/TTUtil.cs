/*
 * Static helpers that place tooltip popups next to UI widgets and keep them on screen, plus small
 * utilities for finding widgets, setting their text and cloning them. PopupUpdatePosition measures
 * the target and the popup in world space through GetWidgetSize and centers the popup on one side
 * of the target. It then pulls the popup back inside the root canvas, found by GetRootCanvas,
 * using ClipToBounds.
 */
using UnityEngine;

public static class TTUtil
{
    /// <summary>
    /// Treats both positions as centers and checks the four sides in turn (low x, high x, low y,
    /// high y), returning the offset that moves the object back inside. For example, an area of
    /// size 100 at 0 and an object of size 20 at x 45 give a threshold of 40 and an overshoot of 5,
    /// so delta x is -5 and the right edge ends at 50.
    /// </summary>
    public static Vector3 ClipToBounds(Vector2 objPos, Vector2 objSize, Vector2 clipAreaPos, Vector2 clipAreaSize)
    {
        var halfSize = objSize * .5f;
        var halfBounds = clipAreaSize * .5f;

        var objPosMinusOrigin = objPos - clipAreaPos;
        Vector3 deltaPos = Vector3.zero;

        int[] dims = new int[] { 0, 0, 1, 1 };
        float[] inv = new float[] { -1.0f, 1.0f, -1.0f, 1.0f };

        for (int i = 0; i < 4; ++i)
        {
            var dim = dims[i];
            var invert = inv[i];

            float pos = invert * objPosMinusOrigin[dim];
            float threshold = halfBounds[dim] - halfSize[dim];

            if (pos > threshold)
            {
                var diff = pos - threshold;
                deltaPos[dim] -= invert * diff;
            }
        }

        return deltaPos;
    }
	
    /// <summary>
    /// On each axis the low side is checked first, and the high side only if the low side passes;
    /// the result is the gap minus the padding, so a gap of 5 with padding 10 gives -5.
    /// </summary>
    public static Vector3 ClipToBoundsExperimental(RectTransform innerTransform, RectTransform outerLimits, float padding)
    {
        var innerBounds = Base.UnityUtil.GetRectBounds(innerTransform);
        var outerBounds = Base.UnityUtil.GetRectBounds(outerLimits);
        var deltaPos = Vector3.zero;

        if (innerBounds.min.x - outerBounds.min.x < padding)
        {
            deltaPos.x = innerBounds.min.x - outerBounds.min.x - padding;
        }
        else if (outerBounds.max.x - innerBounds.max.x < padding)
        {
            deltaPos.x = outerBounds.max.x - innerBounds.max.x - padding;
        }

        if (innerBounds.min.y - outerBounds.min.y < padding)
        {
            deltaPos.y = innerBounds.min.y - outerBounds.min.y - padding;
        }
        else if (outerBounds.max.y - innerBounds.max.y < padding)
        {
            deltaPos.y = outerBounds.max.y - innerBounds.max.y - padding;
        }
        
        return deltaPos;
    }
	

	
    public static Vector2 GetWidgetSize(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return GetWidgetSize(corners);
    }

    public static Vector2 GetWidgetSize(GameObject go)
    {
        return GetWidgetSize(go.transform as RectTransform);
    }

    /// <summary>
    /// GetWorldCorners gives bottom-left, top-left, top-right, bottom-right, so corners[2] minus
    /// corners[0] is the width and height in world space.
    /// </summary>
    public static Vector2 GetWidgetSize(Vector3[] corners)
    {
        return corners[2] - corners[0];
    }

    public static void PopupUpdatePosition(GameObject popup, GameObject objToSnapTo, GameObject boundsObj=null, int axisIdx = 0)
    {

        // Forces the layout to rebuild now so that the sizes measured below match the popup's
        // current contents.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(popup.transform as RectTransform);

        Vector3[] inCorners = new Vector3[4];
        (objToSnapTo.transform as RectTransform).GetWorldCorners(inCorners);

        // Indexed by axisIdx in the same order as UITooltip.Position: right, left, right, left,
        // down, up.
        Vector2[] axes = new Vector2[]
        {
            new Vector2(1, 0), new Vector2(-1, 0),
            new Vector2(1, 0), new Vector2(-1, 0),
            new Vector2( 0, -1), new Vector2( 0,  1)
        };
        
        if(boundsObj == null)
        {
            boundsObj = popup;
        }

        var boundsObjSize = GetWidgetSize(boundsObj);

        var boundsObjHalfSize = boundsObjSize * .5f;
        var inObjHalfSize = TTUtil.GetWidgetSize(inCorners) * .5f;
       
        // how far the center of the tooltip object should be from the object that we snap to
        Vector2[] axisOffsets = new Vector2[]
        {
           new Vector2(0, inObjHalfSize.y - boundsObjHalfSize.y),
           new Vector2(0, inObjHalfSize.y - boundsObjHalfSize.y),
           Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero
        };

        var axis = axes[axisIdx];

        Vector2 origin = inCorners[0];

        // The target's center plus the axis times both half sizes puts the popup's edge flush
        // against the target, and the first two offsets also line up the tops. For a 100x40 target
        // at (0,0), a 60x20 popup and RightTop: (50,20)+(0,10)+(50,0)+(30,0) gives (130,30).
        Vector3 anchoredPos = origin + 
            inObjHalfSize + 
            axisOffsets[axisIdx] +
            Vector2.Scale(inObjHalfSize, axis) +
            Vector2.Scale(boundsObjHalfSize, axis);  // Position to the center of the ToolTip
        
        var rootCanvas = GetRootCanvas(popup);
        var deltaPos = TTUtil.ClipToBounds(anchoredPos, boundsObjSize, rootCanvas.transform.position, GetWidgetSize(rootCanvas));
        anchoredPos += deltaPos;

        popup.transform.position = anchoredPos;
    }

    public static GameObject GetRootCanvas(GameObject go)
    {
        GameObject rootCanvas = null;
        // The result is overwritten on the way up, so the outermost ancestor with a Canvas wins;
        // the method returns null if there is none.
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Canvas>() != null)
                rootCanvas = t.gameObject;
        }
        return rootCanvas;
    }

    public static GameObject GetObject(GameObject parent, string objectName)
    {
        var target = parent.transform.Find(objectName);
        if (target == null)
            return null;
        return target.gameObject;
    }

    public static GameObject FindCanvasInScene()
    {
        // try several options
        var canvasGO = GameObject.Find("UI Root Canvas");
        // GameObject.Find returns only active objects, so an inactive canvas falls through to the
        // next name.
        if (canvasGO == null)
        {
            canvasGO = GameObject.Find("Canvas");
            if (canvasGO == null)
                canvasGO = GameObject.Find("EquipmentRoot");
            if (canvasGO == null)
                canvasGO = GameObject.Find("RealmsRoot");
        }
        return canvasGO;
     }

    public static void SetWidgetText(GameObject widget, string text)
    {
        // Writes to the first Text found on the widget or its children, shown or still hidden.
        UnityEngine.UI.Text t =  widget.GetComponentInChildren<UnityEngine.UI.Text>(true);
        t.text = text;
    }

    public static GameObject CloneWidget(GameObject widget, string newName=null, GameObject makeChildOf=null)
    {
        var clone = GameObject.Instantiate(widget, Vector3.zero, Quaternion.identity);
        if (makeChildOf == null)
        {
            clone.transform.SetParent(widget.transform.parent);
            clone.transform.localPosition = widget.transform.localPosition;
        }
        else
        {
            clone.transform.SetParent(makeChildOf.transform);
            clone.transform.position = widget.transform.position;
        }
        // SetParent keeps world scale by default, which can leave a local scale other than 1 under
        // a scaled canvas; this line resets it.
        clone.transform.localScale = new Vector3(1, 1, 1);
        // Rename the clone to temp value, so that one object update does not overwrite another one
        if(newName == null)
        {
            // A widget named Tip at frame 120 gets the name _Tip_120.
            newName = "_" + widget.name + "_" + Time.frameCount;
        }
        clone.name = newName;
        return clone;
    }
}
