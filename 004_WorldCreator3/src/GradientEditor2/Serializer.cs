using WorldCreator3.Util;

namespace GradientEditor2;

/// <summary>
/// The localized terms of the gradient editor.
/// </summary>
internal static class Serializer
{
	public static string Term_Browse => Localization.Get(nameof(Term_Browse));
}
