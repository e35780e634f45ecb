/*
 * Draws the scan history as points on a mesh by passing the newest entries to its material through
 * a property block. Toggle switches between Show and Hide. Show rebuilds the point data from the
 * level's scanner history each time it runs, and Hide only deactivates the object.
 */
using System.Collections.Generic;
using System.Linq;

using Base.Core;

using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels;

public class GeoscapeScannerHistoryPreview : MonoBehaviour
{
    bool _toggledOn = false;
    private MeshRenderer _renderer;

    private const short ARRAY_SIZE = 256;
    private bool _initiated;
    private MaterialPropertyBlock _propertyBlock;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        _renderer = GetComponent<MeshRenderer>();

        _propertyBlock = new MaterialPropertyBlock();

        // Unity fixes a property block's array length at its first assignment. Setting the full
        // 256-slot array up front lets every later, shorter list fit.
        Vector4[] points = new Vector4[ARRAY_SIZE];
        _propertyBlock.SetVectorArray("_Points", points);

        _renderer.SetPropertyBlock(_propertyBlock);

        _initiated = true;
    }

    public void Toggle()
    {
        // Awake runs only once the object is active, so an inactive preview is set up here
        // instead.
        if (!_initiated)
        {
            Init();
        }

        if (_toggledOn)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

        this._toggledOn = true;

        gameObject.SetActive(true);

        List<Vector4> points = new List<Vector4>(ARRAY_SIZE);

        // Keeps only the newest 256 entries; with 300 logged, 44 are skipped. Each point holds the
        // site's UV in x and y and the scan range in w.
        foreach (var x in level.GeoscapeScannerHistory.HistoryData.Skip(System.Math.Max(0, level.GeoscapeScannerHistory.HistoryData.Count() - ARRAY_SIZE)))
        {
            Vector2 uv = MistRendererSystem.CoordsToUV(x.Site);
            points.Add(new Vector4(uv.x, uv.y, 0, x.Range));
        }

        // Set the appropriate properties on the block
        if (points.Count > 0)
        {
            _propertyBlock.SetVectorArray("_Points", points);
        }
        // The length is set even when there are no points, so with 0 the shader ignores whatever
        // points the block still holds.
        _propertyBlock.SetInt("_Points_Length", points.Count);

        _renderer.SetPropertyBlock(_propertyBlock);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        this._toggledOn = false;
    }
}
