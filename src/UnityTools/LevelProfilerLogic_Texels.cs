/*
 * Process does no work on the objects. It returns an entry with only a short name marked as
 * skipped, leaving Data and DisplayValue at their defaults. The nested Point, Side and Triangle
 * types store a triangle's corners and per-edge UV and world lengths, and compute its perimeters
 * and areas.
 */
using UnityEngine;
using UnityTools.LevelDesign;

namespace UnityTools
{
  public class LevelProfilerLogic_Texels : ILevelProfilerLogic
  {
    public InformationEntry Process( GameObject[] allObjects )
    {
      return new InformationEntry()
      {
        ShortName = "(SKIPPED) Texel Ratio Per Renderer"
      };
    }

    private class Point
    {
      public int ID;

      public Vector2 UVCoords = Vector2.zero;
      public Vector3 VertPosition = Vector3.zero;
    }

    /// <summary>
    /// Holds one edge's UV length and world length; the parameterless constructor leaves both at
    /// zero.
    /// </summary>
    private class Side
    {
      public readonly float UVLength;
      public readonly float ScaledWorldLength;

      public Side() { }
      public Side( float uvLength, float scaledWorldLength )
      {
        UVLength = uvLength;
        ScaledWorldLength = scaledWorldLength;
      }
    }

    private class Triangle
    {
      public Texture RelatedTexture;

      public Point[] Points = new Point[ 3 ];
      public Side[] Sides = new Side[ 3 ];

      /// <summary>
      /// The three Sides entries start null and must all be assigned before any perimeter or area
      /// call, or it throws.
      /// </summary>
      public Triangle()
      {
        Points = new Point[ 3 ] { new Point(), new Point(), new Point() };
        Sides = new Side[ 3 ];
      }

      public float UVPerimeter()
      {
        var outPerim = 0.0f;

        foreach ( var side in Sides )
        {
          outPerim += side.UVLength;
        }

        return outPerim;
      }

      public float WorldPerimeter()
      {
        var outPerim = 0.0f;

        foreach ( var side in Sides )
        {
          outPerim += side.ScaledWorldLength;
        }

        return outPerim;
      }
      
      /// <summary>
      /// Uses Heron's formula with s as half the perimeter: area = sqrt(s(s-a)(s-b)(s-c)). For
      /// sides 3, 4, 5, s = 6 and the area is sqrt(6·3·2·1) = 6.
      /// </summary>
      public float FindUVArea()
      {
        float s = UVPerimeter() / 2;
        return ( float )Mathf.Sqrt( s * ( s - Sides[ 0 ].UVLength ) * ( s - Sides[ 1 ].UVLength ) * ( s - Sides[ 2 ].UVLength ) );
      }

      /// <summary>
      /// Same formula as FindUVArea, applied to the world lengths.
      /// </summary>
      public float FindWorldArea()
      {
        float s = WorldPerimeter() / 2;
        return ( float )Mathf.Sqrt( s * ( s - Sides[ 0 ].ScaledWorldLength ) * ( s - Sides[ 1 ].ScaledWorldLength ) * ( s - Sides[ 2 ].ScaledWorldLength ) );
      }

    }

  }
}
