/*
 * Attribute that attaches one text label to the code element it marks.
 */
using System;
namespace Attributes
{
	internal class Tag : Attribute
	{
		public readonly string Label;

		public Tag(string label)
		{
			this.Label = label;
		}
	}
}
