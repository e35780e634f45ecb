/*
 * Wraps a single PointOctreeNode root of fixed size and forwards every call to it, so Add rejects
 * points outside the starting cube instead of growing the tree.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Base.Utils
{
  public class PointOctree<T> where T : IEquatable<T>
  {
    PointOctreeNode<T> _rootNode;

    public int TotalCount => _rootNode.TotalCount;

    public PointOctree(Vector3 position, float octreeCubeSide) 
    { 
      _rootNode = new PointOctreeNode<T>(position, octreeCubeSide);
    }

    public bool Add(T data, Vector3 position)
    {
      return _rootNode.Add(data, position);
    }

    public void Remove(T data)
    {
      _rootNode.Remove(data);
    }

    public void Clear()
    {
      _rootNode.RemoveAllData();
    }

    public IEnumerable<T> GetAllData()
    {
      return _rootNode.GetAllData();
    }

    public void GetNear(Vector3 point, float maxDistance, List<T> results)
    {
      // The query is a cube of side 2 × maxDistance, so matches in its corners can lie up to √3 ×
      // maxDistance away.
      GetNear(new Bounds(point, Vector3.one * maxDistance * 2.0f), results);
    }

    public void GetNear(Bounds bounds, List<T> results)
    {
      _rootNode.GetNear(bounds, results);
    }
  }
}
