/*
 * Inspector attribute storing a source field name and one target value, both as strings.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class ShowIfStringAttribute : PropertyAttribute
{

  public string targetValue;
  public string ConditionalSourceField = "";

  public ShowIfStringAttribute(string conditionalSourceField, string targetValue)
  {
    this.ConditionalSourceField = conditionalSourceField;
    this.targetValue = targetValue;
  }
}
