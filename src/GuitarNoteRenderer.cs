using StrikeCore;
using System;
using UnityEngine;

public class GuitarNoteRenderer : BaseNoteRenderer
{
	public float MaxSpeedScale;

	protected GameObject[] SustainObjects;

	protected GameObject[] OpenSustainObjects;

	protected SpriteRenderer[] SustainBodyRenderers;

	protected SpriteRenderer[] SustainCapRenderers;

	protected SpriteRenderer[] OpenSustainBodyRenderers;

	protected SpriteRenderer[] OpenSustainCapRenderers;

	[SerializeField]
	protected Sprite[] Sustains;

	protected float SustainBorderRatio;

	protected float SustainPixelRatio;

	private Vector4 openBodyUvRect;

	private Vector4 openTailUvRect;

	protected Vector4 TailUvRect;

	protected MaterialPropertyBlock PropertyBlock;

	protected bool IsGamepadMode;

	private int activeNoteCount;

	private int activeSustainCount;

	private int activeOpenSustainCount;

	private int noteIndex;

	private int noteCount;

	protected int MaxSustainCount = 250;

	protected int MaxOpenSustainCount = 50;

	protected int SustainPropertiesId = Shader.PropertyToID("_uSustainProperties");

	protected int UvPropertiesId = Shader.PropertyToID("_uUVProperties");

	protected int TailLengthId = Shader.PropertyToID("_TailLength");

	protected override void Update()
	{
		if (basePlayer.Notes == null)
		{
			return;
		}
		for (int i = 0; i < 6; i++)
		{
			ControllerLights.ChangeNotifier.FretLightLevels[i] = Mathf.Min(1f, Mathf.MoveTowards(ControllerLights.ChangeNotifier.FretLightLevels[i], 1f, Time.deltaTime * 20f));
		}
		scrollOffset += Time.deltaTime * (float)((StrikeCore.NumericGameSetting<int>)basePlayer.Input.Profile.noteSpeed).CurrentValue * ((!gameManager.IsPaused) ? 1f : 0f);
		UpdateVisibleBounds();
		noteIndex = noteCursor;
		activeNoteCount = 0;
		activeSustainCount = 0;
		activeOpenSustainCount = 0;
		noteCount = basePlayer.Notes.Count;
		while (!IsNotePoolFull())
		{
			Note note = basePlayer.Notes[noteIndex];
			if (note.Time - gameManager.TimeInGreenNotes >= timeScale)
			{
				break;
			}
			if (noteIndex == noteCursor && note.Time + note.Length < visibleStart)
			{
				noteCursor++;
				noteIndex = noteCursor;
				continue;
			}
			else
			{
				if (note.WasHit && !note.IsReleased)
				{
					noteIndex++;
					continue;
				}
				if (!note.WasHit)
				{
					float zPosition = ColorConverter.GetTimeInGreenNotes(note.Time, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
					if (!note.IsSlave)
					{
						PositionOpenFlagNotes(note, zPosition);
					}
					if (note.Length > 0f)
					{
						PositionOpenSustainNotes(note, zPosition);
					}
				}
			}
			noteIndex++;
		}
		if (notes != null)
		{
			Note[] array = notes.ToArray();
			foreach (Note sustainNote in array)
			{
				DrawSustain(sustainNote, new Vector3(0f, 0f, timeOffset + 0.09f));
			}
		}
		BaseNoteRenderer.HideUnusedNotes(noteObjects, activeNoteCount);
		BaseNoteRenderer.HideUnusedNotes(SustainObjects, activeSustainCount);
		BaseNoteRenderer.HideUnusedNotes(OpenSustainObjects, activeOpenSustainCount);
	}

	protected override void CreateNotePool()
	{
		base.CreateNotePool();
		CreateSustainPool();
		ApplyAltTaps();
	}

	protected override Color GetNoteColor(ushort fret)
	{
		switch (fret)
		{
		case 1:
			return SharedMask.GuitarNoteGreen;
		case 2:
			return SharedMask.GuitarNoteRed;
		case 4:
			return SharedMask.GuitarNoteYellow;
		case 8:
			return SharedMask.GuitarNoteBlue;
		case 16:
			return SharedMask.GuitarNoteOrange;
		case 64:
			return SharedMask.GuitarNoteOpen;
		default:
			return Color.white;
		}
	}

	private bool IsOpenSustainPoolFull()
	{
		if (activeOpenSustainCount < MaxOpenSustainCount)
		{
			return noteIndex >= noteCount;
		}
		return true;
	}

	protected override int GetLane(ushort fret)
	{
		switch (fret)
		{
		case 1:
			return 0;
		case 2:
			return 1;
		case 4:
			return 2;
		case 8:
			return 3;
		case 16:
			return 4;
		case 64:
			return 6;
		default:
			return -1;
		}
	}

	protected void DrawSustain(Note note, Vector3 position)
	{
		float num = ((!gameManager.IsPaused) ? note.Length : (note.EndTime - (float)gameManager.TimeInGreenNotes)) * noteSpeed;
		ColorConverter.NoteCursor enumerator = ColorConverter.FromMask(note.FretMask).GetCursor();
		while (enumerator.MoveNext())
		{
			byte lane = (byte)enumerator.Index;
			bool flag = (note.FretMask & 0x40) != 0;
			SpriteRenderer spriteRenderer;
			SpriteRenderer spriteRenderer2;
			if (flag)
			{
				GameObject gameObject = OpenSustainObjects[activeOpenSustainCount];
				gameObject.SetActive(!modChartActive);
				spriteRenderer = OpenSustainBodyRenderers[activeOpenSustainCount];
				spriteRenderer2 = OpenSustainCapRenderers[activeOpenSustainCount];
				spriteRenderer2.enabled = true;
				position.x = 0f;
				gameObject.transform.localPosition = position;
				spriteRenderer.sprite = Sustains[4];
				if (basePlayer.IsStarPowerEnabled)
				{
					spriteRenderer2.color = SharedMask.GuitarSustainSpActive;
					spriteRenderer.color = SharedMask.GuitarSustainSpActive;
				}
				else if (note.IsHopo() && (basePlayer as BaseGuitarPlayer).StringChangeTimer > 0f)
				{
					Color color = ((!basePlayer.IsStarPowerEnabled) ? SharedMask.GuitarSustainSpPhrase : SharedMask.GuitarSustainSpPhraseActive);
					spriteRenderer2.color = color;
					spriteRenderer.color = color;
				}
				else
				{
					spriteRenderer2.color = SharedMask.GuitarSustainOpen;
					spriteRenderer.color = SharedMask.GuitarSustainOpen;
				}
				activeOpenSustainCount++;
			}
			else
			{
				GameObject gameObject2 = SustainObjects[activeSustainCount];
				gameObject2.SetActive(!modChartActive);
				spriteRenderer = SustainBodyRenderers[activeSustainCount];
				spriteRenderer2 = SustainCapRenderers[activeSustainCount];
				spriteRenderer2.enabled = true;
				position.x = firstNoteXPos + laneSpacing * (float)lane;
				gameObject2.transform.localPosition = position;
				spriteRenderer.sprite = Sustains[3];
				if (basePlayer.IsStarPowerEnabled)
				{
					spriteRenderer.color = SharedMask.GuitarSustainSpActive;
				}
				else if (note.IsHopo() && (basePlayer as BaseGuitarPlayer).StringChangeTimer > 0f)
				{
					spriteRenderer.color = ((!basePlayer.IsStarPowerEnabled) ? SharedMask.GuitarSustainSpPhrase : SharedMask.GuitarSustainSpPhraseActive);
				}
				else
				{
					spriteRenderer.color = SharedMask.GuitarSustainColors[lane];
				}
				spriteRenderer2.color = spriteRenderer.color;
				activeSustainCount++;
			}
			int channel = ChannelMapper.GetStarPowerSideForNumber((!flag) ? lane : 5, basePlayer.Input.starPowerType);
			float num2 = (basePlayer as BaseGuitarPlayer).StrumAxis;
			if (IsGamepadMode)
			{
				num2 = Mathf.Abs(num2);
			}
			ControllerLights.ChangeNotifier.ChangeMaterialByID(channel, num2);
			SpriteRenderer spriteRenderer4;
			Vector4 vector4;
			if (flag)
			{
				spriteRenderer4 = OpenSustainCapRenderers[activeOpenSustainCount - 1];
				vector4 = openTailUvRect;
			}
			else
			{
				spriteRenderer4 = SustainCapRenderers[activeSustainCount - 1];
				vector4 = TailUvRect;
			}
			Vector4 vector = new Vector4(channel, num, scrollOffset, (ControllerLights.ChangeNotifier.redSideRow + ControllerLights.ChangeNotifier.redFlippedSideRow) / 1024f);
			spriteRenderer4.GetPropertyBlock(PropertyBlock);
			PropertyBlock.SetVector(SustainPropertiesId, vector);
			PropertyBlock.SetVector(UvPropertiesId, vector4);
			spriteRenderer4.SetPropertyBlock(PropertyBlock);
			if (flag)
			{
				spriteRenderer4 = OpenSustainBodyRenderers[activeOpenSustainCount - 1];
				spriteRenderer4.GetPropertyBlock(PropertyBlock);
				PropertyBlock.SetVector(SustainPropertiesId, vector);
				PropertyBlock.SetVector(UvPropertiesId, openBodyUvRect);
				spriteRenderer4.SetPropertyBlock(PropertyBlock);
				continue;
			}
			spriteRenderer4 = SustainBodyRenderers[activeSustainCount - 1];
			spriteRenderer4.GetPropertyBlock(PropertyBlock);
			PropertyBlock.SetFloat(TailLengthId, num);
			spriteRenderer4.SetPropertyBlock(PropertyBlock);
		}
	}

	private bool IsSustainPoolFull()
	{
		if (activeSustainCount < MaxSustainCount)
		{
			return noteIndex >= noteCount;
		}
		return true;
	}

	protected void PositionOpenSustainNotes(Note note, float zPosition)
	{
		float num = note.Length * noteSpeed;
		ColorConverter.NoteCursor enumerator = ColorConverter.FromMask(note.FretMask).GetCursor();
		while (enumerator.MoveNext())
		{
			byte lane = (byte)enumerator.Index;
			float num2 = num + Mathf.Min(0f, zPosition - -0.7f);
			if (note.FretMask == 64)
			{
				if (IsOpenSustainPoolFull())
				{
					break;
				}
				GameObject gameObject = OpenSustainObjects[activeOpenSustainCount];
				SpriteRenderer spriteRenderer = OpenSustainBodyRenderers[activeOpenSustainCount];
				OpenSustainCapRenderers[activeOpenSustainCount].enabled = false;
				gameObject.SetActive(!modChartActive);
				gameObject.transform.localPosition = new Vector3(0f, 0f, Mathf.Max(zPosition, -0.7f));
				if (note.IsReleased)
				{
					spriteRenderer.color = Color.gray;
				}
				else if (basePlayer.IsStarPowerEnabled)
				{
					spriteRenderer.color = SharedMask.GuitarSustainSpActive;
				}
				else
				{
					spriteRenderer.color = SharedMask.GuitarSustainOpen;
				}
				spriteRenderer.sprite = Sustains[4];
				spriteRenderer.GetPropertyBlock(PropertyBlock);
				PropertyBlock.SetVector(SustainPropertiesId, new Vector4(1f, num2, scrollOffset, (ControllerLights.ChangeNotifier.redSideRow + ControllerLights.ChangeNotifier.redFlippedSideRow) / 1024f));
				PropertyBlock.SetVector(UvPropertiesId, openBodyUvRect);
				spriteRenderer.SetPropertyBlock(PropertyBlock);
				activeOpenSustainCount++;
				continue;
			}
			if (IsSustainPoolFull())
			{
				break;
			}
			GameObject gameObject2 = SustainObjects[activeSustainCount];
			SpriteRenderer spriteRenderer2 = SustainBodyRenderers[activeSustainCount];
			spriteRenderer2.enabled = true;
			SustainCapRenderers[activeSustainCount].enabled = false;
			gameObject2.SetActive(!modChartActive);
			gameObject2.transform.localPosition = new Vector3(firstNoteXPos + laneSpacing * (float)lane, 0f, Mathf.Max(zPosition, -0.7f));
			if (note.IsReleased)
			{
				spriteRenderer2.color = Color.white;
				spriteRenderer2.sprite = Sustains[2];
			}
			else
			{
				if (basePlayer.IsStarPowerEnabled)
				{
					spriteRenderer2.color = SharedMask.GuitarSustainSpActive;
				}
				else
				{
					spriteRenderer2.color = SharedMask.GuitarSustainColors[lane];
				}
				spriteRenderer2.sprite = ((!note.IsExtendedSustain) ? Sustains[0] : Sustains[1]);
			}
			spriteRenderer2.GetPropertyBlock(PropertyBlock);
			PropertyBlock.SetFloat(TailLengthId, num2);
			spriteRenderer2.SetPropertyBlock(PropertyBlock);
			activeSustainCount++;
		}
	}

	private bool IsNotePoolFull()
	{
		if (activeNoteCount < NotePoolSize)
		{
			return noteIndex >= noteCount;
		}
		return true;
	}

	private void CreateSustainPool()
	{
		float getFloatPercent = GameOptions.noteSize.GetFloatPercent;
		Vector2 vector = new Vector2(0.13f * getFloatPercent, 100.2f);
		Vector2 vector2 = new Vector2(0.3f * getFloatPercent, 101.2f);
		Vector2 vector3 = new Vector2(0.9f * getFloatPercent, 100.2f);
		Vector2 vector4 = new Vector2(0.85f * getFloatPercent, 100.2f);
		SustainObjects = new GameObject[MaxSustainCount];
		GameObject original = UnityEngine.Resources.Load("Prefabs/Gameplay/Notes/Sustain") as GameObject;
		SustainBodyRenderers = new SpriteRenderer[MaxSustainCount];
		SustainCapRenderers = new SpriteRenderer[MaxSustainCount];
		for (int i = 0; i < SustainObjects.Length; i++)
		{
			SustainObjects[i] = UnityEngine.Object.Instantiate(original, Vector3.zero, original.transform.rotation);
			SustainObjects[i].SetActive(value: false);
			SustainObjects[i].transform.parent = base.transform;
			SpriteRenderer[] componentsInChildren = SustainObjects[i].GetComponentsInChildren<SpriteRenderer>();
			SustainBodyRenderers[i] = componentsInChildren[0];
			SustainBodyRenderers[i].sortingOrder = -1000;
			SustainBodyRenderers[i].size = vector;
			SustainCapRenderers[i] = componentsInChildren[1];
			SustainCapRenderers[i].sortingOrder = -999;
			SustainCapRenderers[i].size = vector2;
		}
		OpenSustainObjects = new GameObject[MaxOpenSustainCount];
		GameObject original2 = UnityEngine.Resources.Load("Prefabs/Gameplay/Notes/Open_Sustain") as GameObject;
		OpenSustainBodyRenderers = new SpriteRenderer[MaxOpenSustainCount];
		OpenSustainCapRenderers = new SpriteRenderer[MaxOpenSustainCount];
		for (int j = 0; j < OpenSustainObjects.Length; j++)
		{
			OpenSustainObjects[j] = UnityEngine.Object.Instantiate(original2, Vector3.zero, original2.transform.rotation);
			OpenSustainObjects[j].SetActive(value: false);
			OpenSustainObjects[j].transform.parent = base.transform;
			SpriteRenderer[] componentsInChildren2 = OpenSustainObjects[j].GetComponentsInChildren<SpriteRenderer>();
			OpenSustainBodyRenderers[j] = componentsInChildren2[0];
			OpenSustainBodyRenderers[j].sortingOrder = -1000;
			OpenSustainBodyRenderers[j].size = vector3;
			OpenSustainCapRenderers[j] = componentsInChildren2[1];
			OpenSustainCapRenderers[j].sortingOrder = -999;
			OpenSustainCapRenderers[j].size = vector4;
		}
	}

	protected override void Start()
	{
		IsGamepadMode = basePlayer.Input.Profile.IsGamepadMode();
		SustainBorderRatio = Sustains[0].border[3] / 2f / Sustains[0].rect.height;
		SustainPixelRatio = 1f / (Sustains[0].rect.height / Sustains[0].pixelsPerUnit);
		PropertyBlock = new MaterialPropertyBlock();
		Vector2[] uv = Sustains[5].uv;
		openTailUvRect = new Vector4(uv[0].x, uv[0].y, uv[3].x, uv[3].y);
		Vector2[] uv2 = Sustains[4].uv;
		openBodyUvRect = new Vector4(uv2[0].x, uv2[0].y, uv2[3].x, uv2[3].y);
		Vector2[] uv3 = Sustains[3].uv;
		TailUvRect = new Vector4(uv3[0].x, uv3[0].y, uv3[3].x, uv3[3].y);
		base.Start();
	}

	private void ApplyAltTaps()
	{
		if (!basePlayer.Input.Profile.IsGHLController)
		{
			for (int i = 0; i < noteRenderers.Length; i++)
			{
				noteRenderers[i].altTaps = basePlayer.Input.Profile.altTaps;
			}
		}
	}

	protected void PositionOpenFlagNotes(Note note, float zPosition)
	{
		Vector3 a = default(Vector3);
		ColorConverter.NoteCursor enumerator = ColorConverter.FromMask(note.FretMask).GetCursor();
		while (enumerator.MoveNext())
		{
			byte lane = (byte)enumerator.Index;
			if (IsNotePoolFull())
			{
				break;
			}
			bool flag = note.FretMask == 64;
			noteObjects[activeNoteCount].SetActive(!modChartActive);
			if (BaseMenu.upsideDown && UnityEngine.Random.Range(0, 33) == 23)
			{
				a.x = firstNoteXPos + laneSpacing * UnityEngine.Random.Range(0, 5);
				a.y = 0f;
				a.z = UnityEngine.Random.Range(windowStart, windowEnd);
			}
			else
			{
				a.x = (flag ? 0f : (firstNoteXPos + laneSpacing * (float)lane));
				a.y = 0f;
				a.z = zPosition;
			}
			noteRenderers[activeNoteCount].SetPositions(a, lane, note, basePlayer.IsStarPowerEnabled, false);
			activeNoteCount++;
		}
	}
}
