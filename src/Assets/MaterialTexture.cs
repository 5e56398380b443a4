/*
 * Holds the texture source bound to one effect parameter of a material and picks what to hand out
 * by texture type: a single or cube texture, one frame of an animated array chosen from the stored
 * times, or the contents of a render target. Callers set the texture, array or target and feed
 * time through the setters before reading Texture.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Assets
{
	public class MaterialTexture
	{
		private Texture[] TextureObject;
		public RenderTarget2D RenderTarget;

		public string AssetName;
		public string EffectAttributeName;
		public MaterialTextureType TextureType;
	
		private float CurrentTime;
		private float AnimationTime;

		public MaterialTexture(string assetName, string effectAttributeName, MaterialTextureType textureType)
		{
			AssetName = assetName;
			EffectAttributeName = effectAttributeName;
			TextureType = textureType;
			// One slot so SetTexture works before any array is given; SetTextureArray replaces
			// this whole array.
			TextureObject = new Texture[1];
			RenderTarget = null;
			CurrentTime = 0;
			AnimationTime = 1;
		}

		public void SetTexture(Texture texture)
		{
			TextureObject[0] = texture;
		}

		public void SetTextureArray(Texture[] textures)
		{
			TextureObject = textures;
		}

		public void SetRenderTarget(RenderTarget2D rt)
		{
			RenderTarget = rt;
		}

		public void SetCurrentTime(float time)
		{
			CurrentTime = time;
		}

		public void SetAnimationTime(float time)
		{
			AnimationTime = time;
		}

		public Texture Texture
		{
			get
			{
				if (TextureType == MaterialTextureType.TEXTURE || TextureType == MaterialTextureType.TEXTURE_CUBE)
				{
					return TextureObject[0];
				}
				else if (TextureType == MaterialTextureType.TEXTURE_ANIMATION)
				{
					// Example: AnimationTime 2, CurrentTime 5 and 4 frames give 5 % 2 = 1, 1 / 2 *
					// 4 = 2, so frame 2; the check below caps an index that rounding pushes up to
					// Length.
					int index = (int) (CurrentTime % AnimationTime / AnimationTime * TextureObject.Length);
					if (index >= TextureObject.Length)
						index = TextureObject.Length - 1;

					return TextureObject[index];
				}
				else if (TextureType == MaterialTextureType.TEXTURE_RENDER_TARGET)
				{
					return RenderTarget.GetTexture();
				}

				return null;
			}
		}
	}
}
