/*
 * Game design and helper jobs: the deck, resources with their max behaviours, and meshes built
 * from outlines.
 */
using System.Collections.Generic;
using Galnefen.GameDesign.Resources;
using UnityEngine;
using Xunit;

namespace Galnefen.Tests
{
    public class GameDesignTests : HostTest
    {
        [Fact]
        public void DeckDrawsInOrderAndReshufflesAtTheEnd()
        {
            var deck = new VoDeck<string>();
            deck.AddRange(new List<string> { "a", "b", "c" });
            Assert.Equal(new[] { "a", "b", "c" }, new[] { deck.Draw(), deck.Draw(), deck.Draw() });
            var second = new List<string> { deck.Draw(), deck.Draw(), deck.Draw() };
            second.Sort();
            Assert.Equal(new[] { "a", "b", "c" }, second);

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
            deck.AddToTop("x");
            Assert.Equal("x", deck.Draw());
            Assert.Equal("b", deck.Draw());

            deck.PutBackAtBottom("a");
            Assert.Equal("c", deck.Draw());
            Assert.Equal("a", deck.Draw());
        }

        [Fact]
        public void GainAndLoseStopAtTheLimitsAndRaiseTheirEvents()
        {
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
            health.SetMax(12);
            Assert.Equal(4, health.amount);
            health.SetMax(3);
            Assert.Equal(3, health.amount);
            health.GainMax(5, ResourceMaxBehaviour.GainDifference);
            Assert.Equal(8, health.amount);
            health.LoseMax(2, ResourceMaxBehaviour.FillToMax);
            Assert.Equal(6, health.amount);
            Assert.True(health.isAtMax);
        }

        [Fact]
        public void AConcaveOutlineBecomesAMeshCoveringItsArea()
        {
            // An L of three unit squares.
            var outline = new List<Vector2> { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
            MeshGenerator generator = MeshGenerator.CreateGenerator(new GameObject("Shape"), outline, null);
            Mesh mesh = generator.meshFilter.sharedMesh;
            Assert.Equal(12, mesh.triangles.Length);
            float area = 0;
            for (int i = 0; i < mesh.triangles.Length; i += 3)
            {
                Vector3 a = mesh.vertices[mesh.triangles[i]], b = mesh.vertices[mesh.triangles[i + 1]], c = mesh.vertices[mesh.triangles[i + 2]];
                area += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2f;
            }
            Assert.Equal(3f, area, 3);

            outline.RemoveRange(2, 4);
            Assert.False(generator.Generate());
            Assert.Null(generator.meshFilter.sharedMesh);
        }
    }
}
