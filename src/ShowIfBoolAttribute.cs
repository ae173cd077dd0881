/*
 * Inspector attribute storing the name of a source field, given as a string, and a HideInInspector
 * flag.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class ShowIfBoolAttribute : PropertyAttribute
{
  public bool HideInInspector;
  public string ConditionalSourceField = "";

  /// <summary>
  /// The one-argument form sets HideInInspector to true; the other form takes it explicitly.
  /// </summary>
  public ShowIfBoolAttribute(string conditionalSourceField)
  {
    this.ConditionalSourceField = conditionalSourceField;
    this.HideInInspector = true;
  }

  public ShowIfBoolAttribute(string conditionalSourceField, bool hideInInspector)
  {
    this.ConditionalSourceField = conditionalSourceField;
    this.HideInInspector = hideInInspector;
  }
}
