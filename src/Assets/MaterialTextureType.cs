/*
 * Four texture kinds a material can name: plain, cube, animation or render target.
 */
namespace Blocks.Assets
{
	public enum MaterialTextureType
	{
		TEXTURE,
        TEXTURE_CUBE,
        TEXTURE_ANIMATION,
        TEXTURE_RENDER_TARGET
    }
}
