/*
 * Two console commands act on the node graph of the current level's first TiledNav builder. One
 * writes every node and then every link to a platform record. The other reads the record back and
 * looks up a matching node or link in the live graph for each saved one. Both run as coroutines
 * started on the game TimeSource's timing, with each yield waiting on a platform or serializer
 * call. The record name's extension is passed to the serializer as the format.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Platforms;
using Base.Serialization;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    public static class NavConsoleCommands
    {
        /// <summary>
        /// Path.GetExtension of this name is the format string given to Serializer.Write and
        /// Serializer.Read.
        /// </summary>
        private static readonly string SaveName = "tiles.jtil";

        /// <summary>
        /// Nodes and links are merged into one object sequence, so a single serializer call writes
        /// both. GetLinks keeps only links whose two ends lie inside the graph's box.
        /// </summary>
        public static IEnumerable<object> GetContents(NodeGraph graph)
        {
            var aabb = graph.AABB;
            return graph.GetNodes(aabb).Cast<object>().Concat(graph.GetLinks(aabb));
        }


        public static IEnumerator<NextUpdate> SaveContents(NodeGraph graph)
        {
            var serializationCmp = GameUtl.GameComponent<SerializationComponent>();
            var platformCmp = serializationCmp.GetComponent<PlatformComponent>();
            var pdata = platformCmp.Platform.GetPlatformData();
            var deleted = new ByRef<bool>();
            // The existing record is deleted before writing, so the write starts from an empty
            // record.
            yield return Timing.Current.Call(pdata.DeleteRecord(SaveName, deleted));
            var written = new ByRef<bool>();
            var res = new ByRef<bool>();
            yield return Timing.Current.Call(pdata.WithRecord(SaveName, PlatformData.OpenMode.Write,
                (stream) =>
                {
                    var objs = GetContents(graph);
                    return serializationCmp.Serializer.Write(objs, Path.GetExtension(SaveName), stream, false, written,
                        new TimeSlice(1000000));
                }, res));
        }

        private static void CompareNodes(System.Collections.Generic.List<GraphNode> nodes1, System.Collections.Generic.List<GraphNode> nodes2)
        {
            for (var i = 0; i < nodes1.Count; i++)
            {
                var node1 = nodes1[i];
                // A node matches when Utl.Equals reports its Center equal to the saved node's
                // Center.
                var node2 = nodes2.FirstOrDefault(n => Utl.Equals(n.Center, node1.Center));
            }
        }

        private static void CompareLinks(System.Collections.Generic.List<NodeLink> links1, System.Collections.Generic.List<NodeLink> links2)
        {
            for (var i = 0; i < links1.Count; i++)
            {
                var link1 = links1[i];
                // A link matches only when both end positions, the bidirectional flag and the
                // areas all agree.
                var link2 = links2.FirstOrDefault(l => Utl.Equals(l.SourcePos, link1.SourcePos) && Utl.Equals(l.TargetPos, link1.TargetPos) && l.Bidirectional == link1.Bidirectional && l.Areas == link1.Areas);
            }
        }

        public static IEnumerator<NextUpdate> CheckSavedContents(NodeGraph graph)
        {
            var serializationCmp = GameUtl.GameComponent<SerializationComponent>();
            var platformCmp = serializationCmp.GetComponent<PlatformComponent>();
            var pdata = platformCmp.Platform.GetPlatformData();
            var objects = new ByRef<System.Collections.Generic.IEnumerable<object>>();
            var res = new ByRef<bool>();
            yield return Timing.Current.Call(pdata.WithRecord(SaveName, PlatformData.OpenMode.Read,
                (stream) => serializationCmp.Serializer.Read(objects, new TimeSlice(100000), Path.GetExtension(SaveName), stream, false), res));
            // The loaded objects are materialised once, so both OfType filters work on the same
            // list.
            var loaded = objects.Value.ToList();
            var nodes = loaded.OfType<GraphNode>().ToList();
            var links = loaded.OfType<NodeLink>().ToList();
            var graphNodes = graph.GetNodes(graph.AABB).ToList();
            var graphLinks = graph.GetLinks(graph.AABB).ToList();
            // The loaded lists come first, so each saved item is looked up among the live ones and
            // not the reverse.
            CompareNodes(nodes, graphNodes);
            CompareLinks(links, graphLinks);
        }


        [ConsoleCommand(Command = "save_nav_data", Description = "Save navigation data to a file")]
        public static void SaveNavData(IConsole console)
        {
            var levelCmp = GameUtl.CurrentLevel();
            var mapNav = levelCmp.GetComponent<TiledNav>();
            // Only the first node builder's graph is used.
            var graph = mapNav.NodeBuilders[0].NodeGraph;

            // The coroutine is only started here, so the command returns before the save finishes.
            GameUtl.GameComponent<TimeSource>().Timing.Start(SaveContents(graph));
        }

        [ConsoleCommand(Command = "compare_nav_data", Description = "Compare save navigation data to current data")]
        public static void CompareNavData(IConsole console)
        {
            var levelCmp = GameUtl.CurrentLevel();
            var mapNav = levelCmp.GetComponent<TiledNav>();
            var graph = mapNav.NodeBuilders[0].NodeGraph;

            GameUtl.GameComponent<TimeSource>().Timing.Start(CheckSavedContents(graph));
        }
    }

}
