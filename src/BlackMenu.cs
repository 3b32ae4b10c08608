/*
 * Keeps a RawImage's material, texture and tint in step with the menu background option. Start
 * caches the RawImage and forces one refresh; FixedUpdate then polls the option each physics step
 * and rebuilds only when it differs from lastBackground. IsBlack reports whether the option
 * selects the plain black background.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class BlackMenu : MonoBehaviour
{
	private RawImage rawImage;

	/// <summary>
	/// Option value last applied; it starts at 0, so Start must force the first refresh or value 0
	/// would never be applied.
	/// </summary>
	private int lastBackground;

	public Material DefaultMaterial;

	public Material ZeroStateMaterial;

	public Texture2D StateTexture0;

	public Texture2D StateTexture1;

	public Texture2D StateTexture2;

	public Texture2D StateTexture3;

	public Texture2D StateTexture4;

	public Texture2D StateTexture5;

	public Texture2D StateTexture6;

	public Texture2D StateTexture7;

	public Texture2D StateTexture8;

	public Texture2D StateTexture9;

	public Texture2D StateTexture10;

	public Texture2D StateTexture11;

	public Texture2D StateTexture12;

	public Texture2D StateTexture13;

	private void Start()
	{
		rawImage = GetComponent<RawImage>();
		UpdateBackground(true);
	}

	private void FixedUpdate()
	{
		UpdateBackground(false);
	}

	public void UpdateBackground(bool force)
	{
		if (force || lastBackground != GameOptions.MenuBackground.CurrentValue)
		{
			// Defaults are set first so only case 0 keeps another material and only case 14 the
			// black tint; values outside 0–14 keep the previous texture.
			rawImage.material = DefaultMaterial;
			rawImage.color = Color.white;
			switch (GameOptions.MenuBackground.CurrentValue)
			{
			case 0:
				rawImage.material = ZeroStateMaterial;
				rawImage.texture = StateTexture0;
				break;
			case 1:
				rawImage.texture = StateTexture1;
				break;
			case 2:
				rawImage.texture = StateTexture2;
				break;
			case 3:
				rawImage.texture = StateTexture3;
				break;
			case 4:
				rawImage.texture = StateTexture4;
				break;
			case 5:
				rawImage.texture = StateTexture5;
				break;
			case 6:
				rawImage.texture = StateTexture6;
				break;
			case 7:
				rawImage.texture = StateTexture7;
				break;
			case 8:
				rawImage.texture = StateTexture8;
				break;
			case 9:
				rawImage.texture = StateTexture9;
				break;
			case 10:
				rawImage.texture = StateTexture10;
				break;
			case 11:
				rawImage.texture = StateTexture11;
				break;
			case 12:
				rawImage.texture = StateTexture12;
				break;
			case 13:
				rawImage.texture = StateTexture13;
				break;
			case 14:
				// No texture with a black tint draws a solid black image.
				rawImage.texture = null;
				rawImage.color = Color.black;
				break;
			}
			rawImage.GraphicUpdateComplete();
			// Recording the value stops FixedUpdate rebuilding every step.
			lastBackground = GameOptions.MenuBackground.CurrentValue;
		}
	}

	public static bool IsBlack()
	{
		return GameOptions.MenuBackground.CurrentValue == 14;
	}
}
