using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZALVATIA;

namespace Game.Tests
{
    /// <summary>
    /// The engine layer (ZALVATIA) on its own: a graph run by a GraphController frame by frame, and the event bus.
    /// In the game's collection, as they run frames of the one engine.
    /// </summary>
    [Collection("Game")]
    public class EngineTests : IDisposable
    {
        private readonly Dictionary<string, int> heard = new Dictionary<string, int>();
        private readonly List<KeyValuePair<string, EventSet.EventDelegate>> listeners = new List<KeyValuePair<string, EventSet.EventDelegate>>();
        private readonly float timeScale = Time.timeScale;

        public EngineTests()
        {
            Time.timeScale = 1f;
        }

        public void Dispose()
        {
            foreach (var listener in listeners)
            {
                EventManager.RemoveListener(listener.Key, listener.Value);
            }
            Time.timeScale = timeScale;
        }

        private void Listen(string eventID)
        {
            heard[eventID] = 0;
            EventSet.EventDelegate count = (source, args) => heard[eventID]++;
            listeners.Add(new KeyValuePair<string, EventSet.EventDelegate>(eventID, count));
            EventManager.AddListener(eventID, count);
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.Step(0.1f);
            }
        }

        // ---- graph scripting ------------------------------------------------------------------------------------

        // OnEnable -> For Loop 1..3, its body a Branch on index > 1 broadcasting "above"; when done Yield 0.25 s and
        // broadcast "later". Update -> Yield 0.25 s -> broadcast "tick". Node types by their short names.
        private const string FlowGraph = @"{ ""objects"": [], ""variables"": [], ""groups"": [], ""nodes"": [
            { ""id"": 1, ""t"": ""GraphNodeEventOnEnable"", ""d"": [], ""c"": [ { ""oC"": ""EX"", ""tID"": 2, ""tC"": ""EX"" } ] },
            { ""id"": 2, ""t"": ""GraphNodeFlowForLoop"", ""d"": [ { ""iC"": ""SI"", ""v"": ""1"" }, { ""iC"": ""EI"", ""v"": ""3"" } ],
              ""c"": [ { ""oC"": ""EXL"", ""tID"": 3, ""tC"": ""EX"" }, { ""oC"": ""EXC"", ""tID"": 6, ""tC"": ""EX"" }, { ""oC"": ""CI"", ""tID"": 4, ""tC"": ""INA"" } ] },
            { ""id"": 3, ""t"": ""GraphNodeFlowBranch"", ""d"": [], ""c"": [ { ""oC"": ""EXT"", ""tID"": 5, ""tC"": ""EX"" } ] },
            { ""id"": 4, ""t"": ""GraphNodeComparisonGTInt"", ""d"": [ { ""iC"": ""INB"", ""v"": ""1"" } ], ""c"": [ { ""oC"": ""OUTA"", ""tID"": 3, ""tC"": ""CON"" } ] },
            { ""id"": 5, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.above"" } ], ""c"": [] },
            { ""id"": 6, ""t"": ""GraphNodeFlowYield"", ""d"": [ { ""iC"": ""TM"", ""v"": ""0.25"" } ], ""c"": [ { ""oC"": ""EX"", ""tID"": 7, ""tC"": ""EX"" } ] },
            { ""id"": 7, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.later"" } ], ""c"": [] },
            { ""id"": 8, ""t"": ""GraphNodeEventUpdate"", ""d"": [], ""c"": [ { ""oC"": ""EX"", ""tID"": 9, ""tC"": ""EX"" } ] },
            { ""id"": 9, ""t"": ""GraphNodeFlowYield"", ""d"": [ { ""iC"": ""TM"", ""v"": ""0.25"" } ], ""c"": [ { ""oC"": ""EX"", ""tID"": 10, ""tC"": ""EX"" } ] },
            { ""id"": 10, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.tick"" } ], ""c"": [] } ] }";

        [Fact]
        public void GraphBranchesLoopsAndYieldsAcrossFrames()
        {
            Listen("engine.above");
            Listen("engine.later");
            Listen("engine.tick");
            Graph graph = GraphJSON.ConstructGraphFromJSON(FlowGraph);
            Assert.Equal(10, graph.Nodes.Count);
            var holder = new GameObject("EngineTestGraph");
            try
            {
                holder.AddComponent<GraphController>().SetGraph(graph);

                Frames(1);
                Assert.Equal(2, heard["engine.above"]);         // indexes 2 and 3 of 1..3
                Assert.Equal(0, heard["engine.later"]);
                Frames(2);
                Assert.Equal(0, heard["engine.later"]);         // 0.3 s: the yield still waits
                Frames(1);
                Assert.Equal(1, heard["engine.later"]);
                Assert.Equal(1, heard["engine.tick"]);
                Frames(4);
                Assert.Equal(2, heard["engine.tick"]);          // the yield waits again each time it is entered

                holder.SetActive(false);
                holder.SetActive(true);
                Frames(1);
                Assert.Equal(4, heard["engine.above"]);         // the loop starts over from its start index
            }
            finally
            {
                UnityEngine.Object.Destroy(holder);
                Frames(1);
            }
        }

        // ---- the event bus ---------------------------------------------------------------------------------------

        private sealed class Purchased : EventBase
        {
            public Purchased() : base("engine.purchased")
            {
            }
        }

        [Fact]
        public void EventBusReachesEachListenerUntilRemoved()
        {
            var holder = new GameObject("EngineTestSource");
            MonoBehaviour source = holder.AddComponent<GraphController>();
            var got = new List<string>();
            EventSet.EventDelegate first = (from, args) => got.Add("first " + (from == source) + " " + (args as EventBase)?.eventID);
            EventSet.EventDelegate second = (from, args) => got.Add("second");
            EventManager.AddListener("engine.purchased", first);
            EventManager.AddListener("engine.purchased", second);
            try
            {
                new Purchased().BroadcastFrom(source);
                Assert.Equal(new[] { "first True engine.purchased", "second" }, got);

                EventManager.RemoveListener("engine.purchased", first);
                new Purchased().Broadcast();
                new Purchased().BroadcastFromTo(source, new EventSet());       // another set: none of these listeners
                Assert.Equal(new[] { "first True engine.purchased", "second", "second" }, got);

                EventManager.RemoveListener("engine.purchased", second);
                new Purchased().Broadcast();                                    // nobody left: nothing happens
                Assert.Equal(3, got.Count);
            }
            finally
            {
                EventManager.RemoveListener("engine.purchased", first);
                EventManager.RemoveListener("engine.purchased", second);
                UnityEngine.Object.Destroy(holder);
            }
        }
    }
}
