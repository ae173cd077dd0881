/*
 * Game design and helper jobs: the deck, resources with their max behaviours and views, meshes
 * built from outlines, hash keys, 3D paths, and the example game's spinning cube.
 */
using System.Collections.Generic;
using Galnefen.Examples;
using Galnefen.GameDesign.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Galnefen.Tests
{
    /// <summary>
    /// Each test starts from the state the HostTest constructor sets up: a reset engine, its own
    /// temporary data folder, a fresh keyboard and mouse, and lists that collect logged exceptions
    /// and errors.
    /// </summary>
    public class GameDesignTests : HostTest
    {
        [Fact]
        public void DeckDrawsInOrderAndReshufflesAtTheEnd()
        {
            var deck = new VoDeck<string>();
            deck.AddRange(new List<string> { "a", "b", "c" });
            // The first pass hands the cards out in the order AddRange put them in.
            Assert.Equal(new[] { "a", "b", "c" }, new[] { deck.Draw(), deck.Draw(), deck.Draw() });
            // After the third card the deck is empty, so the next draws come from a reshuffle.
            // Sorting before the comparison checks that the same three cards come back, whatever
            // their new order.
            var second = new List<string> { deck.Draw(), deck.Draw(), deck.Draw() };
            second.Sort();
            Assert.Equal(new[] { "a", "b", "c" }, second);

            // Until now draws left the count at 3. With removeDraws set, the drawn card leaves the
            // deck, so the count falls to 2.
            deck.removeDraws = true;
            deck.Draw();
            Assert.Equal(2, deck.count);
        }

        [Fact]
        public void CardsAddedToTopAreDrawnNextAndPuttingBackSkipsNothing()
        {
            var deck = new VoDeck<string>();
            deck.AddRange(new List<string> { "a", "b", "c" });
            Assert.Equal("a", deck.Draw());
            // After "a" is drawn, "x" is placed ahead of "b" and "c". It comes out next, and "b"
            // follows, so the card pushed onto the top hides nothing.
            deck.AddToTop("x");
            Assert.Equal("x", deck.Draw());
            Assert.Equal("b", deck.Draw());

            // "c" is the only card left, so "a" goes behind it and comes out after "c".
            deck.PutBackAtBottom("a");
            Assert.Equal("c", deck.Draw());
            Assert.Equal("a", deck.Draw());
        }

        [Fact]
        public void GainAndLoseStopAtTheLimitsAndRaiseTheirEvents()
        {
            // Traced: Gain(3) goes 0→3 and raises "first". Gain(4) would reach 7, stops at 5 and
            // raises "max", then "pushed max". Gain() at 5 returns false and raises "pushed max"
            // again. Lose(9) stops at 0 with "zero" and "pushed zero". Lose() at 0 returns false
            // and raises "pushed zero".
            var gold = new Resource(0, 5);
            var events = new List<string>();
            gold.onFirstGain += r => events.Add("first");
            gold.onBecomeMax += r => events.Add("max");
            gold.onPushedMax += r => events.Add("pushed max");
            gold.onBecomeZero += r => events.Add("zero");
            gold.onPushedZero += r => events.Add("pushed zero");

            Assert.True(gold.Gain(3));
            Assert.True(gold.Gain(4));
            Assert.Equal(5, gold.amount);
            Assert.False(gold.Gain());
            Assert.True(gold.Lose(9));
            Assert.Equal(0, gold.amount);
            Assert.False(gold.Lose());
            Assert.Equal(new[] { "first", "max", "pushed max", "pushed max", "zero", "pushed zero", "pushed zero" }, events);
        }

        [Fact]
        public void MaxBehavioursKeepFillOrGainTheDifference()
        {
            var health = new Resource(4, 10);
            // Raising the max from 10 to 12 leaves the amount at 4. Lowering it to 3 cuts the
            // amount down to the new max.
            health.SetMax(12);
            Assert.Equal(4, health.amount);
            health.SetMax(3);
            Assert.Equal(3, health.amount);
            // GainDifference adds the 5 the max grew by: max 3→8, amount 3→8.
            health.GainMax(5, ResourceMaxBehaviour.GainDifference);
            Assert.Equal(8, health.amount);
            // FillToMax sets the amount to the new max: max 8→6, amount 6, so isAtMax holds.
            health.LoseMax(2, ResourceMaxBehaviour.FillToMax);
            Assert.Equal(6, health.amount);
            Assert.True(health.isAtMax);
            // A max of -1 removes the limit and keeps the amount.
            health.SetMax(-1);
            Assert.Equal(6, health.amount);
        }

        [Fact]
        public void BarAndLabelAnimateToTheResourcesNewAmount()
        {
            // Built as a scene holds them, with the fields the inspector fills.
            ResourceBarView bar = new GameObject("Bar", typeof(RectTransform)).AddComponent<ResourceBarView>();
            // The bar's own RectTransform serves as the percent bar. An empty colorTargets array
            // means there are no images to tint.
            bar.percentBar = (RectTransform)bar.transform;
            bar.colorTargets = new UnityEngine.UI.Image[0];
            bar.label = new GameObject("Label").AddComponent<ResourceLabelView>();
            bar.label.label = bar.label.gameObject.AddComponent<TextMeshPro>();
            // The expected texts show how the placeholders are filled: {value} is the amount,
            // {max} the limit and {remaining} their difference. Only the value gets a thousands
            // comma ("1,500" but "2000").
            bar.label.format = "{value}/{max} ({remaining} left)";
            bar.label.addCommas = true;
            bar.label.animationType = ResourceLabelView.AnimationType.Speed;
            var gold = new Resource(500, 2000);
            bar.SetResource(gold);
            // 500 of 2000 is 0.25. Right after SetResource the text already shows the amount, with
            // no count-up.
            Assert.Equal(0.25f, bar.percent);
            Assert.Equal("500/2000 (1500 left)", bar.label.label.text);

            // 500 + 1000 = 1500 of 2000, so the target is 0.75. After 15 frames the bar and label
            // are still on their way there.
            gold.Gain(1000);
            RunFrames(15);
            Assert.True(bar.label.isAnimating);
            Assert.InRange(bar.percent, 0.26f, 0.74f);
            // Another 60 frames finish the animation, so the percent rests at 0.75 and the text
            // shows the new figures.
            RunFrames(60);
            Assert.Equal(0.75f, bar.percent, 3);
            Assert.False(bar.label.isAnimating);
            Assert.Equal("1,500/2000 (500 left)", bar.label.label.text);

            // Cleared halfway through a count-up, the label stops counting.
            gold.Gain(400);
            RunFrames(5);
            Assert.True(bar.label.isAnimating);
            // This is cleared while the 1500→1900 count-up is still running. The label must stop,
            // and no exception may be logged while it does.
            bar.ClearResource();
            RunFrames(30);
            Assert.False(bar.label.isAnimating);
            Assert.Empty(exceptions);

            // Given a resource while disabled, the bar listens once it is enabled, and not after it is disabled again.
            bar.gameObject.SetActive(false);
            bar.SetResource(gold);
            bar.gameObject.SetActive(true);
            bar.gameObject.SetActive(false);
            // The bar was disabled again, so this change reaches no listener on the bar. The test
            // checks only that no error is logged.
            gold.Lose(100);
            Assert.Empty(errors);
        }

        [Fact]
        public void AnAutoActivatedLabelHidesAtZeroAndShowsAgain()
        {
            // The single argument is the starting amount. No max is given.
            var ammo = new Resource(2);
            ResourceLabelView counter = new GameObject("Ammo").AddComponent<ResourceLabelView>();
            counter.label = counter.gameObject.AddComponent<TextMeshPro>();
            counter.format = "{value}";
            counter.autoActivate = true;
            counter.SetResource(ammo);
            // autoActivate hides the object once the amount reaches zero. The next gain shows it
            // again with the new text.
            ammo.Lose(2);
            Assert.False(counter.gameObject.activeSelf);
            ammo.Gain(3);
            Assert.True(counter.gameObject.activeSelf);
            Assert.Equal("3", counter.label.text);
        }

        [Fact]
        public void HashVectorsWithinAThousandthAreOneKey()
        {
            var cells = new Dictionary<HashVector, string> { [new HashVector(new Vector2(1.5f, 2f))] = "a" };
            // 1.5004 is within a thousandth of 1.5, so it finds the stored key. 1.502 is outside,
            // so it does not.
            Assert.True(cells.ContainsKey(new HashVector(new Vector2(1.5004f, 2f))));
            Assert.False(cells.ContainsKey(new HashVector(new Vector2(1.502f, 2f))));
            // The same vector with the extra argument 10 is a different key.
            Assert.False(cells.ContainsKey(new HashVector(new Vector2(1.5f, 2f), 10)));
            // Equals also accepts a plain Vector2 and compares it with the key's own value.
            Assert.True(new HashVector(new Vector2(1.5f, 2f)).Equals(new Vector2(1.5f, 2f)));
            // Every cell of a 500 by 500 grid is its own key, even where two cells' hash codes collide.
            var grid = new HashSet<HashVector>();
            for (int x = 0; x < 500; x++)
                for (int y = 0; y < 500; y++)
                    grid.Add(new HashVector(new Vector2(x, y)));
            // 500 × 500 = 250000, so no two cells were merged.
            Assert.Equal(250000, grid.Count);
        }

        [Fact]
        public void PathsAreWalkedByLengthAndCurvesMeasured()
        {
            var path = new List<Vector3> { Vector3.zero, new Vector3(1, 0, 0), new Vector3(3, 0, 0) };
            // The segments are 1 and 2 long, 3 in all. Half is 1.5 along, which falls on the
            // second segment at x = 1.5.
            Assert.Equal(new Vector3(1.5f, 0, 0), VoHelp3D.LerpPath(path, 0.5f));
            Assert.Equal(path[2], VoHelp3D.LerpPath(path, 1f));

            // Large enough that the length is measured by splitting, not taken from the control points.
            var curve = new List<Vector3> { Vector3.zero, new Vector3(0, 200, 0), new Vector3(200, 200, 0), new Vector3(200, 0, 0), new Vector3(200, -200, 0), new Vector3(400, -200, 0), new Vector3(400, 0, 0) };
            // Seven points make two cubic segments that share curve[3]. With 100 steps per segment
            // plus the first point, that gives 201 points. Points 100 and 200 land on the
            // segments' end anchors.
            List<Vector3> polyline = VoHelp3D.GetBezierPath(curve, 100);
            Assert.Equal(201, polyline.Count);
            Assert.Equal(curve[0], polyline[0]);
            Assert.Equal(curve[3], polyline[100]);
            Assert.Equal(curve[6], polyline[200]);
            // The cubic at t = 0.5 is (P0 + 3·P1 + 3·P2 + P3) / 8: x = (0 + 0 + 600 + 200) / 8 =
            // 100 and y = (0 + 600 + 600 + 0) / 8 = 150.
            Assert.Equal(new Vector3(100, 150, 0), VoHelp3D.EvalBezier(0.5f, curve[0], curve[1], curve[2], curve[3]));
            float walked = 0;
            for (int i = 1; i < polyline.Count; i++) walked += (polyline[i] - polyline[i - 1]).magnitude;
            // The measured length must be within 2% of the polyline's summed segment lengths.
            Assert.InRange(VoHelp3D.GetBezierLength(curve.ToArray()), walked * 0.98f, walked * 1.02f);
        }

        [Fact]
        public void AConcaveOutlineBecomesAMeshCoveringItsArea()
        {
            // An L of three unit squares.
            var outline = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
            MeshGenerator generator = MeshGenerator.CreateGenerator(new GameObject("Shape"), outline, null);
            Mesh mesh = generator.meshFilter.sharedMesh;
            // A simple polygon with 6 corners splits into 6 − 2 = 4 triangles, which is 12
            // indices.
            Assert.Equal(12, mesh.triangles.Length);
            float area = 0;
            for (int i = 0; i < mesh.triangles.Length; i += 3)
            {
                Vector3 a = mesh.vertices[mesh.triangles[i]], b = mesh.vertices[mesh.triangles[i + 1]], c = mesh.vertices[mesh.triangles[i + 2]];
                // Half the absolute cross product of two edges is each triangle's area. The sum
                // must match the L's three unit squares, so no triangle lies outside it or
                // overlaps another.
                area += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2f;
            }
            Assert.Equal(3f, area, 3);

            // Only (0,0) and (2,0) remain. The test expects Generate to see the shortened list,
            // report failure and leave the filter without a mesh.
            outline.RemoveRange(2, 4);
            Assert.False(generator.Generate());
            Assert.Null(generator.meshFilter.sharedMesh);
        }

        [Fact]
        public void TheGameCubeSpinsOnRightClickAndStopsOnAction2()
        {
            BootToMainMenu();
            Click("NewGame");
            Assert.True(RunUntil(() => Object.FindObjectOfType<Rotato>() != null));
            Transform cube = Object.FindObjectOfType<Rotato>().transform;
            // The dot product of the cube's up vector before and after one frame is near 1 when it
            // barely turned. It drops as the cube spins.
            float Turn()
            {
                Vector3 up = cube.up;
                RunFrames(1);
                return Vector3.Dot(up, cube.up);
            }
            Assert.True(Turn() > 0.999f);
            Mouse mouse = Mouse.current;
            // A right click near the top-right corner, 2 px in from each edge, is the spot the
            // input tests show reaching the game's click handlers.
            InputSystem.Set(mouse.position, new Vector2(Screen.width - 2, Screen.height - 2));
            InputSystem.Press(mouse.rightButton);
            RunFrames(1);
            InputSystem.Release(mouse.rightButton);
            Assert.True(Turn() < 0.99f);
            // Press runs a frame with "e" down and another after release, and then the cube holds
            // still again.
            Press("e");
            Assert.True(Turn() > 0.999f);
        }
    }
}
