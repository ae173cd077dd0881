/*
 * Where a [Cached] field's component is looked for besides its own GameObject.
 */
namespace Galnefen.Attributes {
	public enum CacheMode { IncludeChildren, IncludeParents }
}
