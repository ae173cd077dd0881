/*
 * Declares a static list of text records, each with text, size, position and colour, beside
 * DrawText.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextGizmo
{
  public static List<TextData> data;

  public static void DrawText(string text, Vector3 position, int size = 16)
  {
  }

  public class TextData
  {
    public string text;
    public int size;
    public Vector3 position;
    public Color color;
  }
}
