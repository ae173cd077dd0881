/*
 * Marker attribute carrying no data, allowed on fields, properties, classes and structs.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class DisableInInspectorAttribute : PropertyAttribute
{
  public DisableInInspectorAttribute()
  {
  }
}
