/*
 * Stores points with attached data in a recursive cube tree. A node keeps points in its own list
 * until it fills, then splits into eight half-size children and pushes its points down. Add and
 * Remove keep a TotalCount for each node, and Remove folds children back when few points remain.
 * At any time a node holds points either in its own list or in its children, so GetNear and
 * GetAllData check the list first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Base.Utils
{
  public class PointOctreeNode<T> where T : IEquatable<T>
  {
    private const int _maxObjects = 8;
    private const int _maxDepth = 8;
    /// <summary>
    /// Bounds are enlarged by 1% so that points on a shared face fall inside both neighbouring
    /// cubes.
    /// </summary>
    private const float _boundsExpand = 1.01f;

    private List<TreeObject> _objects = new List<TreeObject>();
    private List<PointOctreeNode<T>> _children = new List<PointOctreeNode<T>>();
    private Vector3 _position;
    private int _depth;
    private Bounds _bounds;

    public int TotalCount { get; private set; }
    
    public PointOctreeNode(Vector3 position, float cubeSide, int depth = 0)
    {
      _position = position;
      _depth = depth;
      _bounds = new Bounds(position, Vector3.one * cubeSide * _boundsExpand);
    }

    public bool Add(T data, Vector3 position)
    {
      if (!_bounds.Contains(position)) return false;
      if (_children.Count == 0)
      {
        // The list grows to nine points before the tenth add triggers a split; deeper than
        // _maxDepth, a leaf grows without limit.
        if (_objects.Count <= _maxObjects || (_depth > _maxDepth)) 
        {
          _objects.Add(new TreeObject { Data = data, Position = position });
        }
        else
        {
          Split();
          _objects.Add(new TreeObject { Data = data, Position = position });
          // The new point is added before redistributing so that all ten go down together; each
          // child counts its own share.
          for (int i = 0, len = _objects.Count; i < len; ++i)
          {
            var obj = _objects[i];
            _children[GetChildIndex(obj.Position)].Add(obj.Data, obj.Position);
          }
          _objects.Clear();
        }
      }
      else
      {
        _children[GetChildIndex(position)].Add(data, position);
      }
      TotalCount++;
      return true;
    }

    public bool Remove(T data)
    {
      if (_children.Count > 0)
      {
        for (int i = 0, len = _children.Count; i < len; ++i)
        {
          if (_children[i].Remove(data))
          {
            // Tested before the decrement, so children are folded in once at most seven points
            // remain: a count of 8 drops to 7.
            if (TotalCount <= _maxObjects) Merge();
            TotalCount--;
            return true;
          }
        }
      }
      else
      {
        for (int i = 0, len = _objects.Count; i < len; ++i)
        {
          var obj = _objects[i];
          // Uses T.Equals and stops at the first match, so only one of several duplicate entries
          // is removed per call.
          if (obj.Data.Equals(data))
          {
            _objects.Remove(obj);
            TotalCount--;
            return true;
          }
        }
      }
      return false;
    }

    public void RemoveAllData()
    {
      _objects.Clear();
      foreach (var child in _children) child.RemoveAllData();
      TotalCount = 0;
    }

    public IEnumerable<T> GetAllData()
    {
      if (_objects.Count > 0)
      {
        return _objects.Select(o => o.Data);
      }
      return _children.SelectMany(c => c.GetAllData());
    }
    
    public void GetNear(Bounds bounds, List<T> results)
    {
      int count = _objects.Count;
      if (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          var obj = _objects[i];
          if (bounds.Contains(obj.Position)) results.Add(obj.Data);
        }
      }
      else
      {
        for (int i = 0, len = _children.Count; i < len; ++i)
        {
          _children[i].GetNear(bounds, results);
        }
      }
    }

    private int GetChildIndex(Vector3 position)
    {
      int index = 0;
      // Each axis below the centre sets one bit, matching Split's order: x and z below give 4 + 1
      // = 5, the (-x, +x, -x) child.
      if (position.x < _position.x) index += 4;
      if (position.y < _position.y) index += 2;
      if (position.z < _position.z) index += 1;
      return index;
    }

    private void Merge()
    {
      foreach (var child in _children) _objects.AddList(child._objects);
      _children.Clear();
    }

    private void Split()
    {
      // q is half this node's enlarged side, and each child centre sits q/2 from the centre on
      // every axis.
      float q = _bounds.size.x / 2.0f;
      float x = q / 2.0f;
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(+x, +x, +x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(+x, +x, -x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(+x, -x, +x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(+x, -x, -x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(-x, +x, +x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(-x, +x, -x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(-x, -x, +x), q, _depth + 1));
      _children.Add(new PointOctreeNode<T>(_position + new Vector3(-x, -x, -x), q, _depth + 1));
    }

    private class TreeObject
    {
      public T       Data;
      public Vector3 Position;
    }
  }
}
