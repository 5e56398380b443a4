/*
 * Twelve asset kinds: five texture variants, plus effects, models, sounds, levels, level
 * manifests, songs and fonts.
 */
namespace Blocks.Assets
{
	public enum AssetType
	{
		TEXTURE_RENDER_TARGET,
		TEXTURE_ANIMATED,
		TEXTURE_ATLAS,
		TEXTURE_CUBE,
		TEXTURE,
		EFFECT,
		MODEL,
		SOUND,
		LEVEL,
		LEVEL_MANIFEST,
		SONG,
		FONT
	}
}
