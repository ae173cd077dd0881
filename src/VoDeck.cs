/*
 * Card-style deck that hands out items in a shuffled order. Add writes each item once to items and
 * randomness times to deck; Draw reads deck at index and reshuffles when it runs off the end.
 * Remove and PutBackAtBottom edit deck in place and adjust index to keep it aligned with the next
 * undrawn card.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoDeck<T>
{

  /// <summary>
  /// Copies per Add: with randomness 3, Add(x, 2) puts two x in items and six in deck.
  /// </summary>
  private int randomness = 1;
  private List<T> items;
  private List<T> deck;
  public bool removeDraws { get; set; }
  /// <summary>
  /// Position of the next card in deck.
  /// </summary>
  private int index;
  public int count { get { return deck.Count; } }

  public VoDeck(int randomness = 1)
  {
    this.randomness = randomness;
    items = new List<T>();
    deck = new List<T>();
  }

  public T Draw()
  {
    // An empty deck yields default(T), which is null for reference types.
    if (deck.Count == 0) return default(T);

    T item = deck[index];
    index++;

    if (removeDraws)
    {
      // Removes the first matching copy; if it sits before index, Remove steps index back so the
      // next card is not skipped.
      Remove(item);
    }

    // On reaching the end the deck is reshuffled and drawing restarts at the first card.
    if (index >= deck.Count)
    {
      Shuffle();
      index = 0;
    }

    return item;
  }

  public void Add(T item, int amnt = 1)
  {
    for (int i = 0; i < amnt; i++)
    {
      items.Add(item);
      for (int j = 0; j < randomness; j++)
        deck.Add(item);
    }
  }

  public void AddRange(List<T> items)
  {
    foreach (T item in items)
    {
      Add(item, 1);
    }
  }

  public void AddToTop(T item, int amnt = 1)
  {
    for (int i = 0; i < amnt; i++)
    {
      items.Insert(0, item);
      deck.Insert(index, item);
    }
  }

  public void Remove(T item)
  {
    // Removes one copy from each list; with randomness above 1, other copies stay in deck.
    int index = deck.IndexOf(item);
    if (index == -1) return;
    items.Remove(item);
    deck.Remove(item);
    if (index < this.index)
    {
      this.index--;
    }
  }

  public void Shuffle()
  {
    int n = deck.Count;
    if (n == 0) return;
    while (n-- > 0)
    {
      // Swaps each slot, from last to first, with a random slot at or before it, then restarts at
      // the first card.
      int k = Random.Range(0, n + 1);
      T tmp = deck[n];
      deck[n] = deck[k];
      deck[k] = tmp;
    }
    index = 0;
  }

  public void PutBackAtBottom(T item)
  {
    // If the item is absent, nothing is removed and it is still appended. Like Remove, a card
    // taken from before index steps index back.
    int at = deck.IndexOf(item);
    if (at != -1)
    {
      deck.RemoveAt(at);
      if (at < index) index--;
    }
    deck.Add(item);
  }

  public bool HasItem(T item)
  {
    return deck.Contains(item);
  }
}
