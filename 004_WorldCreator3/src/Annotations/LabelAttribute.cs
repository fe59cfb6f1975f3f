/*
 * Attribute that stores one text label, set once by its constructor.
 */
namespace Annotations {
	using System;

	internal class LabelAttribute : Attribute {
		public readonly string label;

		public LabelAttribute(string text) => label = text;
	}
}
