/*
 * Marker property attribute with no data and no usage restriction of its own.
 */
using UnityEngine;

public class UnityLayerAttribute: PropertyAttribute
{

}
