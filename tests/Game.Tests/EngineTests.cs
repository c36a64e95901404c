/*
 * Tests the engine layer by stepping frames by hand. Each test builds a graph from JSON, scene
 * partitions, tag sets, event listeners or a mesh UI tree. It then runs PlayerLoop steps, 1/30 s
 * each by default, and checks counts, positions or rectangles. Listen wires the static
 * EventManager to the heard counters and records each delegate, so Dispose can take them off the
 * bus and restore the saved time scale. Objects that must outlive scene loads go through Kept;
 * each finally destroys them and steps one more frame so Unity has removed them before the next
 * test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZALVATIA;

namespace Game.Tests
{
    /// <summary>
    /// The engine layer (ZALVATIA) on its own: a graph run by a GraphController frame by frame (at its TimeModifier's
    /// pace), the event bus, TagSet, and the mesh UI framework driven by ZALVATIA.UIManager.
    /// In the game's collection, as they run frames of the one engine.
    /// </summary>
    [Collection("Game")]
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Broadcast counts per event ID, reset to zero by Listen and raised by the delegates it
        /// registers; the graph tests assert on these after stepping frames.
        /// </summary>
        private readonly Dictionary<string, int> heard = new Dictionary<string, int>();
        /// <summary>
        /// Every delegate Listen put on the static bus, paired with its event ID, because
        /// RemoveListener needs the same delegate instance to take it off again.
        /// </summary>
        private readonly List<KeyValuePair<string, EventSet.EventDelegate>> listeners = new List<KeyValuePair<string, EventSet.EventDelegate>>();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the time scale from
        /// before the constructor forces it to 1, and Dispose puts it back.
        /// </summary>
        private readonly float timeScale = Time.timeScale;

        public EngineTests()
        {
            // The yield timings asserted below are worked out in frames of 1/30 s at a scale of 1;
            // any other global scale would shift when the yields end.
            Time.timeScale = 1f;
        }

        public void Dispose()
        {
            // The bus is static and outlives this instance, so without this loop the counting
            // delegates would keep writing into a disposed test's dictionary on later broadcasts.
            foreach (var listener in listeners)
            {
                EventManager.RemoveListener(listener.Key, listener.Value);
            }
            Time.timeScale = timeScale;
        }

        private void Listen(string eventID)
        {
            // Setting the entry before any broadcast lets the asserts read zero for events never
            // heard, instead of failing on a missing key.
            heard[eventID] = 0;
            // The lambda captures eventID, so each delegate raises only its own counter.
            EventSet.EventDelegate count = (source, args) => heard[eventID]++;
            listeners.Add(new KeyValuePair<string, EventSet.EventDelegate>(eventID, count));
            EventManager.AddListener(eventID, count);
        }

        /// <summary>The object, kept through the scene loads of the game running beside the test.</summary>
        private static GameObject Kept(GameObject gameObject)
        {
            // Without this, a scene load by the game running alongside would destroy the holder
            // mid-test.
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            return gameObject;
        }

        private static void Frames(int count, float seconds = 1f / 30f)
        {
            for (int i = 0; i < count; i++)
            {
                // Each call advances the engine one frame of the given length; for example,
                // Frames(6) at the default 1/30 s covers 0.2 s.
                PlayerLoop.Step(seconds);
            }
        }

        // ---- graph scripting ------------------------------------------------------------------------------------

        // OnEnable -> For Loop 1..3, its body a Branch on index > 1 broadcasting "above"; when done Yield 0.25 s and
        // broadcast "later". Update -> Yield 0.25 s -> broadcast "tick". Node types by their short names. A variable
        // listed with its value, which the engine's serializer does not read.
        private const string FlowGraph = @"{ ""objects"": [], ""variables"": [ { ""n"": ""count"", ""v"": 3 } ], ""groups"": [], ""nodes"": [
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

        /// <summary>
        /// One graph covers branching, looping and yields in both the OnEnable and Update event
        /// paths.
        /// </summary>
        [Fact]
        public void GraphBranchesLoopsAndYieldsAcrossFrames()
        {
            // The counters must exist before the graph is set, since OnEnable fires as soon as the
            // controller runs and may broadcast in the first frame.
            Listen("engine.above");
            Listen("engine.later");
            Listen("engine.tick");
            Graph graph = GraphJSON.ConstructGraphFromJSON(FlowGraph);
            // All ten entries of the JSON become nodes; the variable entry does not count among
            // them.
            Assert.Equal(10, graph.Nodes.Count);
            var holder = Kept(new GameObject("EngineTestGraph"));
            try
            {
                // SetGraph hands the parsed graph to the controller that runs it each frame on
                // this holder.
                holder.AddComponent<GraphController>().SetGraph(graph);

                // The loop runs its three iterations within the first frame; the comparison node
                // feeds index > 1 into the branch, so only indexes 2 and 3 broadcast.
                Frames(1);
                Assert.Equal(2, heard["engine.above"]);         // indexes 2 and 3 of 1..3
                // Six frames in all, 0.2 s, is less than the 0.25 s yield after the loop finishes.
                Frames(5);
                Assert.Equal(0, heard["engine.later"]);         // 0.2 s: the yield still waits
                // Twelve frames, 0.4 s, is past the 0.25 s yield, so "later" has fired exactly
                // once.
                Frames(6);
                Assert.Equal(1, heard["engine.later"]);
                // Thirty-one frames come to about 1.03 s; an Update yield of 0.25 s that restarts
                // each time it is entered fires 3 or 4 times in that span, depending on where
                // frame edges fall.
                Frames(19);
                Assert.InRange(heard["engine.tick"], 3, 4);     // about 1 s: the yield waits each time it is entered
            }
            finally
            {
                // Unity destroys at the end of a frame, so the step that follows makes the removal
                // real before the next test.
                UnityEngine.Object.Destroy(holder);
                Frames(1);
            }
        }

        /// <summary>
        /// A Switch node picks the output named after its value: EX2 for 2, with DEF as the
        /// fallback.
        /// </summary>
        [Fact]
        public void GraphSwitchTakesTheCaseOfItsValue()
        {
            // Both counters are registered so the test can show that the default branch stays
            // silent.
            Listen("engine.two");
            Listen("engine.default");
            var holder = Kept(new GameObject("EngineTestSwitchGraph"));
            try
            {
                // OnEnable -> Switch on 2: case 2 broadcasts "two", the default "default"
                holder.AddComponent<GraphController>().SetGraph(GraphJSON.ConstructGraphFromJSON(@"{ ""objects"": [], ""variables"": [], ""groups"": [], ""nodes"": [
                    { ""id"": 1, ""t"": ""GraphNodeEventOnEnable"", ""d"": [], ""c"": [ { ""oC"": ""EX"", ""tID"": 2, ""tC"": ""EX"" } ] },
                    { ""id"": 2, ""t"": ""GraphNodeFlowSwitchInt"", ""d"": [ { ""iC"": ""SWT"", ""v"": ""2"" } ],
                      ""c"": [ { ""oC"": ""EX2"", ""tID"": 3, ""tC"": ""EX"" }, { ""oC"": ""DEF"", ""tID"": 4, ""tC"": ""EX"" } ] },
                    { ""id"": 3, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.two"" } ], ""c"": [] },
                    { ""id"": 4, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.default"" } ], ""c"": [] } ] }"));
                // OnEnable runs in the first frame, so one step is enough for the switch to
                // broadcast.
                Frames(1);
                Assert.Equal(1, heard["engine.two"]);
                Assert.Equal(0, heard["engine.default"]);
            }
            finally
            {
                UnityEngine.Object.Destroy(holder);
                Frames(1);
            }
        }

        /// <summary>
        /// Checks that the yield time "0.25" reads as a quarter second even while a culture with
        /// comma decimals is current during parsing.
        /// </summary>
        [Fact]
        public void GraphReadsItsNumbersAlikeUnderACommaCulture()
        {
            Listen("engine.later");
            var holder = Kept(new GameObject("EngineTestCultureGraph"));
            // The current culture is saved so that both the try and the finally can restore it.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // OnEnable -> Yield 0.25 s -> broadcast "later", read where a comma separates decimals
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                // Parsing happens under de-DE; a culture-sensitive parse of "0.25" there would not
                // give a quarter second.
                Graph graph = GraphJSON.ConstructGraphFromJSON(@"{ ""objects"": [], ""variables"": [], ""groups"": [], ""nodes"": [
                    { ""id"": 1, ""t"": ""GraphNodeEventOnEnable"", ""d"": [], ""c"": [ { ""oC"": ""EX"", ""tID"": 2, ""tC"": ""EX"" } ] },
                    { ""id"": 2, ""t"": ""GraphNodeFlowYield"", ""d"": [ { ""iC"": ""TM"", ""v"": ""0.25"" } ], ""c"": [ { ""oC"": ""EX"", ""tID"": 3, ""tC"": ""EX"" } ] },
                    { ""id"": 3, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.later"" } ], ""c"": [] } ] }");
                // The culture is restored at once, so only parsing runs under de-DE and the frames
                // below run as usual.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                holder.AddComponent<GraphController>().SetGraph(graph);
                // Five frames are about 0.167 s, short of the 0.25 s yield.
                Frames(5);
                Assert.Equal(0, heard["engine.later"]);
                // Eleven frames are about 0.367 s, so the yield has ended once.
                Frames(6);
                Assert.Equal(1, heard["engine.later"]);         // after 0.25 s, not 25 s
            }
            finally
            {
                // The culture is restored again here in case parsing threw before the restore
                // inside the try.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                UnityEngine.Object.Destroy(holder);
                Frames(1);
            }
        }

        /// <summary>
        /// A TimeModifier with a scale of 2 on the graph's object should make its yields pass at
        /// double speed.
        /// </summary>
        [Fact]
        public void TimeModifierScalesTheGraphsTime()
        {
            Listen("engine.later");
            var holder = Kept(new GameObject("EngineTestFastGraph"));
            // The modifier goes on the same object as the GraphController that is added after it.
            holder.AddComponent<TimeModifier>().TimeScale = 2f;         // under the TimeManager's root modifier
            try
            {
                // OnEnable -> Yield 0.25 s -> broadcast "later": at twice the speed, about 0.125 s of frames
                holder.AddComponent<GraphController>().SetGraph(GraphJSON.ConstructGraphFromJSON(@"{ ""objects"": [], ""variables"": [], ""groups"": [], ""nodes"": [
                    { ""id"": 1, ""t"": ""GraphNodeEventOnEnable"", ""d"": [], ""c"": [ { ""oC"": ""EX"", ""tID"": 2, ""tC"": ""EX"" } ] },
                    { ""id"": 2, ""t"": ""GraphNodeFlowYield"", ""d"": [ { ""iC"": ""TM"", ""v"": ""0.25"" } ], ""c"": [ { ""oC"": ""EX"", ""tID"": 3, ""tC"": ""EX"" } ] },
                    { ""id"": 3, ""t"": ""GraphNodeEventBroadcast"", ""d"": [ { ""iC"": ""EV"", ""v"": ""engine.later"" } ], ""c"": [] } ] }"));
                // Four frames, about 0.133 s of real time, and the event has still not fired.
                Frames(4);
                Assert.Equal(0, heard["engine.later"]);
                // Seven frames are about 0.233 s of real time, under the 0.25 s yield, so only the
                // doubled scale lets it end by now.
                Frames(3);                                      // 0.23 s: unscaled, the yield would still wait
                Assert.Equal(1, heard["engine.later"]);
            }
            finally
            {
                UnityEngine.Object.Destroy(holder);
                Frames(1);
            }
        }

        // ---- scene partitions ---------------------------------------------------------------------------------

        [Fact]
        public void FlushEmptiesOnlyThePartitionsThatDoNotPersist()
        {
            // These objects are not passed through Kept; placing them in partitions is what
            // decides whether they survive a flush.
            var kept = new GameObject("EngineTestKept");
            var skin = new GameObject("EngineTestSkin");
            // The overload taking a GameObject is used here, and the one taking a Transform for
            // the skin, so both entry points are exercised.
            ZALVATIA.SceneManager.AddToPartition(kept, PartitionID.Persistent);
            ZALVATIA.SceneManager.AddToPartition(skin.transform, PartitionID.Skins);   // the hidden partition
            try
            {
                // FindInPartitions finds the object by name across partitions.
                Assert.Same(kept, ZALVATIA.SceneManager.FindInPartitions("EngineTestKept"));
                // The Skins partition root is inactive, which hides whatever is placed in it.
                Assert.False(ZALVATIA.SceneManager.GetPartition(PartitionID.Skins).activeSelf);

                // The flush destroys the contents of the partitions that do not persist, so the
                // skin goes and the persistent object stays.
                ZALVATIA.SceneManager.FlushPartitions();
                // The destruction only takes effect once a frame has run.
                Frames(1);
                // Unity's overloaded == reports a destroyed object as null, which is how the test
                // sees that the skin is gone.
                Assert.True(skin == null);
                Assert.True(kept != null);
            }
            finally
            {
                // Only the kept object needs destroying here; the flush has already removed the
                // skin.
                UnityEngine.Object.Destroy(kept);
                Frames(1);
            }
        }

        // ---- tags ---------------------------------------------------------------------------------------------

        [Fact]
        public void TagSetMatchesItsWhiteAndBlackLists()
        {
            // Tags are given space-separated, in any case.
            var flyingTroop = new TagSet("EngineTroop EngineFlying");
            // The second troop shares the troop tag but carries a ground tag where the first
            // carries a flying tag.
            var groundTroop = new TagSet("enginetroop engineground");
            // An empty string gives a set with no tags, used below as both an empty white list and
            // an empty black list.
            var none = new TagSet("");

            // Called as Match(white list, black list); the upper-case white tag still matches the
            // mixed-case tag of the set.
            Assert.True(flyingTroop.Match(new TagSet("ENGINETROOP"), none));                        // names are case-blind
            Assert.False(flyingTroop.Match(new TagSet("enginetroop"), new TagSet("engineflying"))); // the black list wins
            Assert.True(groundTroop.Match(new TagSet("enginetroop"), new TagSet("engineflying")));
            Assert.True(groundTroop.Match(none, none));                                             // no white list: anything
            // The overload with only a white list fails when that list is empty, unlike the
            // two-list call above with empty lists.
            Assert.False(groundTroop.Match(none));                                                  // nothing to match
            // ToString gives the tags lower-cased, in the order they were given, joined by single
            // spaces.
            Assert.Equal("enginetroop engineflying", flyingTroop.ToString());
        }

        // ---- the event bus ---------------------------------------------------------------------------------------

        private sealed class Purchased : EventBase
        {
            /// <summary>
            /// Every instance carries the event ID "engine.purchased", which the listeners in the
            /// bus test are keyed on.
            /// </summary>
            public Purchased() : base("engine.purchased")
            {
            }
        }

        /// <summary>
        /// Shows delivery order, the source passed along, removal of listeners, and that a separate
        /// EventSet has its own listeners.
        /// </summary>
        [Fact]
        public void EventBusReachesEachListenerUntilRemoved()
        {
            var holder = new GameObject("EngineTestSource");
            // Any MonoBehaviour can serve as the broadcast source; a GraphController is simply at
            // hand.
            MonoBehaviour source = holder.AddComponent<GraphController>();
            var got = new List<string>();
            // The first listener logs whether the sender is the source and the event ID read back
            // from the args, so one string checks both.
            EventSet.EventDelegate first = (from, args) => got.Add("first " + (from == source) + " " + (args as EventBase)?.eventID);
            EventSet.EventDelegate second = (from, args) => got.Add("second");
            // Listeners are called in the order they were added: first, then second.
            EventManager.AddListener("engine.purchased", first);
            EventManager.AddListener("engine.purchased", second);
            try
            {
                // BroadcastFrom passes the source through to each delegate's first parameter.
                new Purchased().BroadcastFrom(source);
                Assert.Equal(new[] { "first True engine.purchased", "second" }, got);

                EventManager.RemoveListener("engine.purchased", first);
                // With first removed, a plain Broadcast reaches only second.
                new Purchased().Broadcast();
                // A new EventSet has no listeners, so this broadcast adds nothing to the log.
                new Purchased().BroadcastFromTo(source, new EventSet());       // another set: none of these listeners
                Assert.Equal(new[] { "first True engine.purchased", "second", "second" }, got);

                // Once both are removed the bus has none left for this ID.
                EventManager.RemoveListener("engine.purchased", second);
                new Purchased().Broadcast();                                    // nobody left: nothing happens
                Assert.Equal(3, got.Count);
            }
            finally
            {
                // The removals are repeated here so the listeners do not stay on the static bus if
                // an assert fails earlier.
                EventManager.RemoveListener("engine.purchased", first);
                EventManager.RemoveListener("engine.purchased", second);
                UnityEngine.Object.Destroy(holder);
            }
        }

        // ---- the mesh UI framework ----------------------------------------------------------------------------

        private static T Add<T>(Transform parent, string name) where T : Component
        {
            // Each child gets its own GameObject so that lookups like Find("Top/Line2") can reach
            // it by name.
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// A UIRoot (1280 x 2275.6 at HD on the 1080 x 1920 screen: the 640 x 960 reference to the screen's aspect,
        /// twice over) seen by its own camera, holding a dock panel: a stack of two 30-high canvases at the top, a
        /// 100-wide canvas on the left, a 50-high button (with its collision plane) at the bottom, a grid filling the rest.
        /// </summary>
        private static UIRoot Laid(out UIDockPanel dock, out UIButton button)
        {
            // The root and its camera are separate kept objects, so tearing down means destroying
            // both.
            var root = Kept(new GameObject("EngineTestUI")).AddComponent<UIRoot>();
            root.CameraUI = Kept(new GameObject("EngineTestCamera")).AddComponent<Camera>();
            // The dock panel lays out its children in order: top, left and bottom claim edges from
            // what remains, and the last child fills the rest.
            dock = Add<UIDockPanel>(root.transform, "Dock");
            var top = Add<UIStackPanel>(dock.transform, "Top");
            top.Dock = UIDockPanel.DockType.Top;
            // Each line is 30 high, 60 at HD, so the stack is 120 high.
            Add<UICanvas>(top.transform, "Line1").Height = 30;
            Add<UICanvas>(top.transform, "Line2").Height = 30;
            var left = Add<UICanvas>(dock.transform, "Left");
            // A width of 100 becomes 200 at HD.
            left.Width = 100;
            left.Dock = UIDockPanel.DockType.Left;
            button = Add<UIButton>(dock.transform, "Button");
            // A height of 50 becomes 100 at HD.
            button.Height = 50;
            button.Dock = UIDockPanel.DockType.Bottom;
            // The collision plane lets taps hit-test against the button.
            button.gameObject.AddComponent<UICollisionPlane>();
            // Added last and given no dock side, the grid fills the space the other children
            // leave.
            Add<UIUniformGrid>(dock.transform, "Fill");
            // ForceUpdate measures and arranges the tree at once, so tests can read FinalRect
            // without stepping a frame.
            root.ForceUpdate();
            return root;
        }

        private static void Destroy(UIRoot root)
        {
            // The camera is on its own GameObject rather than under the root, so it needs its own
            // Destroy call.
            UnityEngine.Object.Destroy(root.CameraUI.gameObject);
            UnityEngine.Object.Destroy(root.gameObject);
            // The step lets Unity carry out both deferred destroys before the next test.
            Frames(1);
        }

        private static Rect Placed(UIDockPanel dock, string name)
        {
            // FinalRect is in root units with y measured down from the top; Find takes a path
            // relative to the dock.
            return dock.transform.Find(name).GetComponent<UIElement>().FinalRect;
        }

        [Fact]
        public void PanelTreeIsMeasuredAndArranged()
        {
            UIRoot root = Laid(out UIDockPanel dock, out UIButton button);
            try
            {
                // The root's height depends on the screen's aspect, so expected rectangles are
                // written in terms of it rather than as a fixed number.
                float height = root.RenderSize.height;
                Assert.Equal(1280f, root.RenderSize.width);
                // Top is docked first and spans the full 1280 width, with 120 = 2 × (30 + 30).
                Assert.Equal(new Rect(0, 0, 1280, 120), Placed(dock, "Top"));                 // sizes at HD: twice the given
                Assert.Equal(new Rect(0, 60, 1280, 60), dock.transform.Find("Top/Line2").GetComponent<UIElement>().FinalRect);
                // Left starts below Top at y 120 and runs to the bottom, since it is docked before
                // the button.
                Assert.Equal(new Rect(0, 120, 200, height - 120), Placed(dock, "Left"));
                // The button takes the bottom 100 of what is left right of Left: x 200, width 1280
                // − 200 = 1080.
                Assert.Equal(new Rect(200, height - 100, 1080, 100), Placed(dock, "Button"));
                // The grid gets the remainder: height − 120 above and 100 below, so height − 220.
                Assert.Equal(new Rect(200, 120, 1080, height - 220), Placed(dock, "Fill"));
            }
            finally
            {
                Destroy(root);
            }
        }

        [Fact]
        public void AlignmentChangedAfterLayoutMovesTheElement()
        {
            UIRoot root = Laid(out UIDockPanel dock, out UIButton button);
            try
            {
                var line = dock.transform.Find("Top/Line1").GetComponent<UIElement>();
                // Width 100 is 200 at HD, narrower than the 1280-wide stack, so alignment now
                // decides where the line sits.
                line.Width = 100;
                line.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
                root.ForceUpdate();
                Assert.Equal(0f, line.RenderOffset.x);
                line.HorizontalAlignment = UIElement.HorizontalAlignmentType.Right;
                // Changing only the alignment and laying out again must move the line, which this
                // assert checks.
                root.ForceUpdate();
                Assert.Equal(1080f, line.RenderOffset.x);                                      // 1280 - 200 at HD
            }
            finally
            {
                Destroy(root);
            }
        }

        [Fact]
        public void CanvasOffsetsScaleWithTheDefinitionFromEveryEdge()
        {
            UIRoot root = Laid(out UIDockPanel dock, out UIButton button);
            try
            {
                Transform left = dock.transform.Find("Left");
                var fromTopLeft = Add<UICanvas>(left, "TopLeft");
                var fromBottomRight = Add<UICanvas>(left, "BottomRight");
                // Both boxes get the same size and offsets; only the edges the offsets count from
                // differ.
                foreach (UICanvas box in new[] { fromTopLeft, fromBottomRight })
                {
                    box.Width = 20;
                    box.Height = 10;
                    box.OffsetX = 10;
                    box.OffsetY = 5;
                }
                fromBottomRight.HorizontalOffset = UIElement.OffsetType.Right;
                fromBottomRight.VerticalOffset = UIElement.OffsetType.Bottom;
                root.ForceUpdate();
                float height = Placed(dock, "Left").height;
                // Offsets 10 and 5 become 20 and 10 at HD; the size 20 × 10 becomes 40 × 20.
                Assert.Equal(new Rect(20, 10, 40, 20), fromTopLeft.FinalRect);                 // all twice the given at HD
                // From the right of Left's 200 width: 200 − 20 − 40 = 140; from its bottom: height
                // − 10 − 20.
                Assert.Equal(new Rect(140, height - 30, 40, 20), fromBottomRight.FinalRect);
            }
            finally
            {
                Destroy(root);
            }
        }

        [Fact]
        public void AutoGridMakesRoomForCellsShownLater()
        {
            UIRoot root = Laid(out UIDockPanel dock, out UIButton button);
            try
            {
                Transform grid = dock.transform.Find("Fill");
                var cells = new UICanvas[4];
                for (int i = 0; i < cells.Length; i++)
                {
                    cells[i] = Add<UICanvas>(grid, "Cell" + i);
                    // Only the first cell is visible to begin with; Collapsed cells take no grid
                    // slot.
                    cells[i].Visibility = i == 0 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
                }
                root.ForceUpdate();                             // one cell: a 1 x 1 grid
                for (int i = 1; i < cells.Length; i++)
                {
                    cells[i].Visibility = UIElement.VisibilityType.Visible;
                }
                // With four visible cells the grid has to grow to 2 × 2 instead of keeping the 1 ×
                // 1 size it had.
                root.ForceUpdate();                             // four cells: 2 x 2
                float height = Placed(dock, "Fill").height;
                // The fourth cell is bottom-right: half of the 1080-wide fill is 540 across, and
                // half its height down.
                Assert.Equal(new Rect(540, height / 2, 540, height / 2), cells[3].FinalRect);
            }
            finally
            {
                Destroy(root);
            }
        }

        [Fact]
        public void TapReachesTheControlUnderIt()
        {
            UIRoot root = Laid(out UIDockPanel dock, out UIButton button);
            var got = new List<string>();
            // The handlers log the event kind and the control's name, so the list shows both order
            // and target.
            button.onClickEvent += control => got.Add("click " + control.name);
            button.onReleaseEvent += control => got.Add("release " + control.name);
            try
            {
                // the screen's bottom strip (up to 100 of 2275.6 units: 84 pixels) right of the left canvas
                Input.Tap(new Vector2(700, 40));
                // Two steps are enough for the press to register as a click, with the button still
                // held.
                Frames(2);
                Assert.Equal(new[] { "click Button" }, got);
                Assert.True(button.Pressed);
                // The next frame releases it, adding the release entry.
                Frames(1);
                Assert.Equal(new[] { "click Button", "release Button" }, got);

                // The left canvas spans 200 of 1280 units, about 169 of 1080 pixels, so x 100
                // falls on it rather than on the button.
                Input.Tap(new Vector2(100, 40));                // the left canvas, over the button's row
                // At y 200 the tap is above the button's 84-pixel strip, on the grid.
                Input.Tap(new Vector2(700, 200));               // the grid above the button
                Frames(3);
                // Neither tap reaches the button, so the log still holds only its two entries.
                Assert.Equal(2, got.Count);
            }
            finally
            {
                Destroy(root);
            }
        }

        [Fact]
        public void JapaneseTextWrapsWithoutStartingALineOnAStop()
        {
            // a bitmap font whose every glyph is 20 wide (the missing-character glyph), as its asset holds it
            var style = ScriptableObject.CreateInstance<UIFontStyle>();
            // Every character falls back to glyph 9633, each 20 wide with a line height of 32, so
            // widths are easy to count.
            const string glyphs = @"{ ""lineHeight"": 32, ""characterInfo"": [ { ""charID"": 9633, ""advanceX"": 20, ""w"": 20, ""h"": 32 } ] }";
            // FromJsonOverwrite fills the style's serialized font fields, and the same glyph table
            // serves both SD and HD.
            JsonUtility.FromJsonOverwrite(@"{ ""font"": { ""type"": 0, ""missingCharacterID"": 9633, ""fontInfoSD"": " + glyphs + @", ""fontInfoHD"": " + glyphs + " } }", style);
            UIRoot root = Kept(new GameObject("EngineTestText")).AddComponent<UIRoot>();
            // A stack panel parent lets the text grow to as many lines as it needs.
            var text = Add<UITextBlock>(Add<UIStackPanel>(root.transform, "Stack").transform, "Text");
            text.FontStyle = style;
            text.Width = 50;                                    // 100 at HD: five glyphs a line
            LanguageManager languages = MonoSingletonAuto<LanguageManager>.Instance;
            // A supported entry is added so that SetLanguage("Japanese") can succeed.
            languages.LanguageDic["Japanese"] = new LanguageManager.LanguageInfo { isSupported = true };
            try
            {
                text.Text = "あいうえお。か";
                root.ForceUpdate();
                // Without the Japanese rules and with no spaces, nothing breaks: 7 × 20 = 140 wide
                // on one line of 32.
                Assert.Equal(new Vector2(140, 32), text.LastCharacterExtents);   // no spaces, no rule: one line

                Assert.True(languages.SetLanguage("Japanese"));
                text.Text = "あいうえおかき";
                root.ForceUpdate();
                // The Japanese rules wrap at the 100 width: five glyphs, then two, so the last one
                // ends at 40 on the second line, at 64.
                Assert.Equal(new Vector2(40, 64), text.LastCharacterExtents);    // five, then two
                text.Text = "あいうえお。か";
                root.ForceUpdate();
                // "。" cannot begin a line, so "お" moves down with it; line two is "お。か", ending at
                // 3 × 20 = 60.
                Assert.Equal(new Vector2(60, 64), text.LastCharacterExtents);    // "。" takes "お" down with it
            }
            finally
            {
                languages.LanguageDic["Japanese"].isSupported = false;
                languages.SetLanguage("Japanese");              // an unsupported language: back to the default
                // Removing the entry leaves the singleton's dictionary as this test found it.
                languages.LanguageDic.Remove("Japanese");
                UnityEngine.Object.Destroy(root.gameObject);
                Frames(1);
            }
        }

        [Fact]
        public void ImageFillCutsItsMeshToTheAmount()
        {
            UIRoot root = Kept(new GameObject("EngineTestImage")).AddComponent<UIRoot>();
            var image = Add<UIImage>(Add<UICanvas>(root.transform, "Canvas").transform, "Image");
            image.Type = UIImage.ImageType.Material;
            // The texture's 64 × 32 size sets the image's size, since no size is given for it.
            image.ImageMaterial = new Material(Shader.Find("ZALVATIA/GUI/Transparent")) { mainTexture = new Texture2D(64, 32) };
            image.fillType = UIElement.FillDirectionType.LeftToRight;
            // Half of a left-to-right fill keeps the left half of the quad.
            image.FillAmount = 0.5f;
            try
            {
                root.ForceUpdate();
                Assert.Equal(new Size(64, 32), image.RenderSize);              // the texture's size
                // The mesh is centred on the element: the full quad would run from −32 to 32
                // across and 16 to −16 down, and half fill cuts it at x 0. The vertices are
                // top-left, top-right, bottom-left, bottom-right.
                Assert.Equal(new[] { new Vector3(-32, 16, 0), new Vector3(0, 16, 0), new Vector3(-32, -16, 0), new Vector3(0, -16, 0) },
                    image.GetComponent<MeshFilter>().sharedMesh.vertices);  // its left half
            }
            finally
            {
                UnityEngine.Object.Destroy(root.gameObject);
                Frames(1);
            }
        }
    }
}
