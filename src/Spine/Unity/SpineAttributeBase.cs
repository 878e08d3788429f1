/*
 * Defines inspector attributes for Spine fields: an abstract base holding options shared by field
 * attributes, and a separate attribute that keeps an atlas asset field string.
 */
using System;
using UnityEngine;
using Spine;

namespace Spine.Unity {

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class SpineAttributeBase : PropertyAttribute {
		public string dataField = string.Empty;
		public string startsWith = string.Empty;
		public bool includeNone = true;
		public bool fallbackToTextField;
	}

	public class SpineAtlasRegion : PropertyAttribute {
		public string atlasAssetField;
		public SpineAtlasRegion (string atlasAssetField = "") {
			this.atlasAssetField = atlasAssetField;
		}
	}
}
