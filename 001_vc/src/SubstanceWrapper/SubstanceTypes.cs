namespace SubstanceWrapper
{
	/// <summary>
	/// Pixel format of an output. The low two bits give the channels (Format_L is also their mask), bit 16
	/// two bytes per channel, bit 64 four (float) and bit 32 sRGB; Module1.GetPixelSize reads them.
	/// </summary>
	public enum SubstanceFormat
	{
		Format_RAW = 0,
		Format_RGBx = 1,
		Format_RGB = 2,
		Format_L = 3,
		Default = Format_RAW,
		R8Unorm = Format_L,
		R8G8B8A8Srgb = Format_RAW | 32,
		A32Sfloat = Format_L | 64
	}

	/// <summary>What an output is meant for; the values are the engine's (SubstanceAir.ChannelUse).</summary>
	public enum SubstanceChannelUse
	{
		UNKNOWN,
		BASE_COLOR,
		NORMAL,
		ROUGHNESS,
		HEIGHT,
		AMBIENT_OCCLUSION
	}

	/// <summary>Order of the channels in a rendered output's bytes.</summary>
	public enum SubstanceChannelsOrder
	{
		RGBA,
		BGRA
	}

	/// <summary>The control an input asks for; None when it names none.</summary>
	public enum InputWidget
	{
		None,
		Slider,
		Checkbox,
		List,
		ColorPicker
	}
}
