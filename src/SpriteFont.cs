/*
 * Draws a clamped integer as digit sprites, with slot 0 holding the ones digit, and reassigns only
 * the slots whose cached index changed.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public class SpriteFont : MonoBehaviour
{
	public SpriteRenderer[] digitRenderers;
	public Sprite[] digitSprites;
	public int maxValue;

	StringBuilder str;
	public bool UseSpecialSymbols = false;
	int lastValue = -1;

	bool Translucency;
	int[] sprIndex;

	void Awake()
	{
		// Cached index for each slot: 0 to 9 for a digit, -1 for blank, -2 for the symbol.
		sprIndex = Enumerable.Repeat(9, digitRenderers.Length).ToArray();
	}

	void Start()
	{
		str = new StringBuilder(0, 20);
		Translucency = GlobalVariables.Instance.Translucency;
		SetNumericValue(0);
	}

	public void SetNumericValue(int value)
	{
		if (!isActiveAndEnabled)
			return;
		if (value > maxValue)
			value = maxValue;

		if (value == lastValue)
			return;

		lastValue = value;

		int remaining = value;
		// numerical string display for char sprites
		for (int i = 0; i < digitRenderers.Length; i++)
		{
			// Leading zeros are blanked, but slot 0 always draws, so a value of 0 still shows one
			// digit.
			if (remaining == 0 && i != 0)
			{
				if (sprIndex[i] != -1)
				{
					digitRenderers[i].sprite = null;
					sprIndex[i] = -1;
				}
				continue;
			}

			// Symbol slots consume no digit, so 1234 with symbols fills slots 0 to 4 with 4, 3, 2,
			// the symbol, then 1.
			if (UseSpecialSymbols && (i == 3 || i == 7))
			{
				if (sprIndex[i] != -2)
				{
					digitRenderers[i].sprite = digitSprites[10];
					sprIndex[i] = -2;
				}
				continue;
			}

			// Translucency randomises each digit, but the division still decides how many slots
			// show.
			int digit = Translucency ? UnityEngine.Random.Range(0, 10) : remaining % 10;
			remaining /= 10;

			if (sprIndex[i] != digit)
			{
				digitRenderers[i].sprite = digitSprites[digit];
				sprIndex[i] = digit;
			}
		}
	}
}
