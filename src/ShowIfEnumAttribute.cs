/*
 * Inspector attribute storing a source field name and any number of target values as strings.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class ShowIfEnumAttribute : PropertyAttribute
{

  public string[] targetValues;
  public string ConditionalSourceField = "";

  /// <summary>
  /// With no values passed, params yields an empty array rather than null.
  /// </summary>
  public ShowIfEnumAttribute(string conditionalSourceField, params string[] targetValues)
  {
    this.ConditionalSourceField = conditionalSourceField;
    this.targetValues = targetValues;
  }
}
