/*
 * Attribute for classes and fields that stores a CacheMode in a read-only field, defaulting to
 * IncludeChildren when the parameterless constructor is used or the mode argument is omitted.
 */
using System;
using UnityEngine;

namespace Galnefen.Attributes {
	/// <summary>
	/// Automatically caches a reference to a component when accessed on an active gameobject.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class CachedAttribute : PropertyAttribute {
		public readonly CacheMode mode;

		/// <summary>
		/// Automatically caches a reference to a component when accessed on an active gameobject.
		/// </summary>
		public CachedAttribute () {
			this.mode = CacheMode.IncludeChildren;
		}
		
		/// <summary>
		/// Automatically caches a reference to a component when accessed on an active gameobject.
		/// </summary>
		public CachedAttribute (CacheMode mode = CacheMode.IncludeChildren) {
			this.mode = mode;
		}
	}
}
