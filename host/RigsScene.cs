// The Gameplay scene's player rigs (prefabs the game instantiates, built inactive outside the
// scene): PlayerRig builds what every rig has around its own player, note renderer and neck; the six-fret and
// drums rigs add their necks here, the five-fret rig in GameplayScene.cs.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The six-fret rig: GHLPlayer, GHLNoteRenderer (six-fret note template, the scene's sustains), GHLNeckController
	/// with three black-and-white strikers, five head and three flame animators.</summary>
	static GameObject SixFretPlayer()
	{
		// Every child object's path starts with this name, so it has to match the name that
		// PlayerRig gives the rig object.
		const string root = "Six Fret Player";
		// Three lanes, with the first lane at x −0.75. PlayerRig hands both values to the note
		// renderer as laneCount and firstNoteXPos.
		var rig = PlayerRig(root, typeof(GHLPlayer), typeof(GHLNoteRenderer), typeof(GHLNeckController), 3, -0.75f);
		var neck = rig.GetComponent<GHLNeckController>();
		neck.FretAnimators = Enumerable.Range(0, 3).Select(i =>
		{
			var fret = Make(root + "/Neck/Fret " + (i + 1), typeof(GHLFret_Animator)).GetComponent<GHLFret_Animator>();
			// Lane is the fret's zero-based index, 0 to 2.
			fret.Lane = i;
			fret.transform.localPosition = new Vector3(i * 0.75f - 0.75f, 0f, 0f);
			fret.NormalSprite = new Sprite("six fret");
			fret.PressedSprite = new Sprite("six fret pressed");
			fret.BlackRenderer = Renderer(root + "/Neck/Fret " + (i + 1) + "/Black", "six fret");
			// The black and white strikers share the "six fret" sprite. Only the white one is
			// moved, 0.2 down, on the next line.
			fret.WhiteRenderer = Renderer(root + "/Neck/Fret " + (i + 1) + "/White", "six fret");
			fret.WhiteRenderer.transform.localPosition = new Vector3(0f, -0.2f, 0f);
			// The cast makes the Select yield BaseFretAnimator, so ToArray builds the array type
			// that FretAnimators holds.
			return (BaseFretAnimator)fret;
		}).ToArray();
		// Five head animators with no frame name and a frame count of 0, so no frame sprites are
		// asked for.
		neck.HeadAnimators = Animators(root + "/Neck/Head", null, 0, 5);
		// Three flame animators, each with three frames from the "hit flame" pattern.
		neck.SpriteAnimators = Animators(root + "/Neck/Flame", "hit flame", 3, 3);

		// The note template's renderer gets no sprite here. Head points at that same renderer, and
		// NoteDisplay picks among the sprites set below.
		var note = Renderer("Six Fret Note", null).gameObject.AddComponent<NoteDisplay>();
		note.Head = note.GetComponent<SpriteRenderer>();
		note.StrumSprite = new Sprite("six fret note");
		note.HopoSprite = new Sprite("six fret hopo");
		// Tap and alternate tap notes use one shared sprite.
		note.TapSprite = note.AltTapSprite = new Sprite("six fret tap");
		note.OpenSprite = new Sprite("six fret open");
		note.SixFret = true;
		// The template is kept inactive, so the object itself never shows. The note renderer only
		// receives it as noteTemplate.
		note.gameObject.SetActive(false);
		var notes = rig.GetComponent<GHLNoteRenderer>();
		notes.noteTemplate = note.gameObject;
		// Six sprites from the "sustain {0}" pattern are assigned to the renderer's Sustains by
		// name, through Set.
		Set(notes, "Sustains", Sprites("sustain {0}", 6));
		rig.SetActive(false);
		return rig;
	}

	/// <summary>The drums rig: DrumsPlayer, DrumsNoteRenderer (drum note template), DrumsNeckController with four pads and their
	/// head, flame (and kick), release, accent and accent hit animators, note and accent particles, and the kick's open hit.</summary>
	static GameObject DrumKitPlayer()
	{
		const string root = "Drums Player";
		// Four lanes, with the first at x −0.75, the same first-lane x as the six-fret rig.
		var rig = PlayerRig(root, typeof(DrumsPlayer), typeof(DrumsNoteRenderer), typeof(DrumsNeckController), 4, -0.75f);
		var neck = rig.GetComponent<DrumsNeckController>();
		neck.FretAnimators = Enumerable.Range(0, 4).Select(i =>
		{
			// Each pad gets lane i and two sprite names, its normal and hit sprites. Pad 1 uses
			// "pad 1" and "pad 1 hit".
			var pad = Fret<DrumsFretAnimator>(root + "/Neck/Pad " + (i + 1), i, "pad " + (i + 1), "pad " + (i + 1) + " hit");
			// Pads sit at x = i × 0.5 − 0.75, which gives −0.75, −0.25, 0.25 and 0.75. Four pads
			// span the same −0.75 to 0.75 as the three six-fret frets.
			pad.transform.localPosition = new Vector3(i * 0.5f - 0.75f, 0f, 0f);
			return (BaseFretAnimator)pad;
		}).ToArray();
		neck.HeadAnimators = Animators(root + "/Neck/Head", null, 0, 4);
		// Five flame animators, one more than the four pads, each with three "hit flame" frames.
		neck.SpriteAnimators = Animators(root + "/Neck/Flame", "hit flame", 3, 5);
		// Release animators get no frame sprites, like the head animators.
		neck.ReleaseAnimators = Animators(root + "/Neck/Release", null, 0, 4);
		// Accent and accent-hit animators, one per pad, each with two frames.
		neck.AccentAnimators = Animators(root + "/Neck/Accent", "accent", 2, 4);
		neck.AccentHitAnimators = Animators(root + "/Neck/Accent Hit", "accent hit", 2, 4);
		// One note particle system and one accent particle system per pad, named 1 to 4.
		Set(neck, "noteParticles", Enumerable.Range(1, 4).Select(i => Make(root + "/Neck/Note Particles " + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray());
		Set(neck, "accentParticles", Enumerable.Range(1, 4).Select(i => Make(root + "/Neck/Accent Particles " + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray());
		var kick = Make(root + "/Neck/Kick Hit", typeof(OpenHitAnimator)).GetComponent<OpenHitAnimator>();
		// Animators returns an array, so [0] takes the single two-frame "kick hit" animator built
		// for the flash.
		kick.Flash = Animators(root + "/Neck/Kick Hit/Flash", "kick hit", 2, 1)[0];
		Set(neck, "openHitAnimator", kick);

		// Unlike the six-fret note, this template has its own "drum note" sprite, and Head is the
		// only NoteDisplay field set.
		var note = Renderer("Drum Note", "drum note").gameObject.AddComponent<NoteDisplay>();
		note.Head = note.GetComponent<SpriteRenderer>();
		note.gameObject.SetActive(false);
		rig.GetComponent<DrumsNoteRenderer>().noteTemplate = note.gameObject;
		rig.SetActive(false);
		return rig;
	}

	/// <summary>What every player rig has: camera, highway, sidebars, star power glow, hit window,
	/// the player wired to its note renderer and neck, and the overlay (combo, rock meter, star power bar, full combo,
	/// solo, countdown, name, accuracy).</summary>
	static GameObject PlayerRig(string root, Type playerType, Type rendererType, Type neckType, int lanes, float firstLaneX)
	{
		// A single object carries the camera, player, renderer, neck and the shared highway
		// components. Every GetComponent below looks on this object only.
		var rig = Make(root, typeof(Camera), playerType, rendererType, neckType, typeof(TrackFadeManager),
			typeof(BeatRenderer), typeof(BrutalFader), typeof(HighwayScroll), typeof(CameraShake));
		// This finds the playerType component only if that type derives from BasePlayer. Otherwise
		// it gives null, and the next line throws.
		var player = rig.GetComponent<BasePlayer>();
		player.camera = rig.GetComponent<Camera>();
		player.Highway = rig.GetComponent<HighwayScroll>();
		player.CameraShaker = rig.GetComponent<CameraShake>();
		player.Fader = rig.GetComponent<BrutalFader>();
		player.highwayObjects = new[] { Renderer(root + "/Highway", "highway").gameObject, Renderer(root + "/Highway Lines", "highway lines").gameObject };
		// The Brutal fader dims the sprite renderers of both highway objects.
		player.Fader.Targets = player.highwayObjects.Select(h => h.GetComponent<SpriteRenderer>()).ToArray();
		Set(player, "trackSidebarLeft", Sidebar(root + "/Sidebar Left"));
		Set(player, "trackSidebarRight", Sidebar(root + "/Sidebar Right"));
		var spGlow = Renderer(root + "/Star Power Glow", "star power neck").gameObject.AddComponent<SpNeckRenderer>();
		spGlow.Glow = spGlow.GetComponent<SpriteRenderer>();
		// The glow starts hidden. SpNeckRenderer.Show turns it back on.
		spGlow.Glow.enabled = false;
		Set(player, "spNeckRenderer", spGlow);
		// The hit window's sprite starts disabled.
		Renderer(root + "/Hit Window", "hit window").gameObject.AddComponent<VisibleHitWindow>().GetComponent<SpriteRenderer>().enabled = false;
		Make(root + "/PlayerOverlays/Versus");

		var neck = (BaseNeckController)rig.GetComponent(neckType);
		Set(player, "neckController", neck);
		// The neck toggles only the highway lines, not the highway itself.
		neck.ToggleObjects = new[] { player.highwayObjects[1] };
		var notes = (BaseNoteRenderer)rig.GetComponent(rendererType);
		Set(notes, "basePlayer", player);
		// The lane count is passed as a float.
		Set(notes, "laneCount", (float)lanes);
		Set(notes, "firstNoteXPos", firstLaneX);
		notes.windowStart = -1f;
		notes.windowEnd = 14f;
		// Both track heights are 0.5.
		notes.firstTrackHeight = notes.secondTrackHeight = 0.5f;
		Set(player, "noteRenderer", notes);

		string overlay = root + "/Overlay";
		var combo = Make(overlay + "/Combo", typeof(ComboColor)).GetComponent<ComboColor>();
		combo.Ring = Renderer(overlay + "/Combo/Multiplier", "x1");
		// Sprites x1 to x8 at indexes 0 to 7. ComboColor.LateUpdate reads index ScoreMultiplier −
		// 1, so the multiplier must stay within 1 to 8. For example, multiplier 4 shows "x4" at
		// index 3.
		combo.MultiplierSprites = Enumerable.Range(1, 8).Select(i => new Sprite("x" + i)).ToArray();
		combo.Player = player;
		// The streak counter has four digits.
		combo.Counter = Digits(overlay + "/Combo/Streak", 4);
		player.comboCounter = combo;
		var health = Make(overlay + "/Rock Meter", typeof(HealthContainer)).GetComponent<HealthContainer>();
		health.Needle = Renderer(overlay + "/Rock Meter/Needle", "rock meter needle").transform;
		Set(player, "healthContainer", health);
		var spBar = Make(overlay + "/Star Power Bar", typeof(SPBar)).GetComponent<SPBar>();
		spBar.FillRenderer = Renderer(overlay + "/Star Power Bar/Fill", "star power fill");
		spBar.Fill = spBar.FillRenderer.transform;
		// The bar starts empty and in its inactive colour: a fill scale of 0 on x.
		spBar.SetValue(0f, false);
		Set(player, "spBar", spBar);
		Set(player, "FCIndicator", Make(overlay + "/Full Combo"));
		Renderer(overlay + "/Full Combo/Icon", "full combo").gameObject.AddComponent<DesaturateSprite>();
		// The solo counter, countdown, name and accuracy are UI objects with RectTransforms,
		// unlike the sprite-based combo, rock meter and star power bar.
		var solo = Make(overlay + "/Solo", typeof(RectTransform), typeof(SoloCounter)).GetComponent<SoloCounter>();
		Set(solo, "textObject", Make(overlay + "/Solo/Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
		var soloBox = Make(overlay + "/Solo/Box", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		soloBox.sprite = new Sprite("solo box");
		Set(solo, "Solo_HUD", soloBox);
		player.SoloStats = solo;
		var countdown = Make(overlay + "/Countdown", typeof(RectTransform), typeof(Countdown)).GetComponent<Countdown>();
		Set(countdown, "fill", UiImage(overlay + "/Countdown/Fill", "countdown fill"));
		Set(countdown, "timerImage", UiImage(overlay + "/Countdown/Timer", "countdown"));
		Set(countdown, "timerText", Text(overlay + "/Countdown/Text"));
		Set(countdown, "player", player);
		player.CountdownTimer = countdown;
		player.PlayerNameLabel = Text(overlay + "/Name");
		// The name label starts hidden.
		player.PlayerNameLabel.gameObject.SetActive(false);
		player.AccuracyDisplay = Make(overlay + "/Accuracy", typeof(RectTransform));
		player.AccuracyText = Text(overlay + "/Accuracy/Text");
		return rig;
	}

	/// <summary>Sprite animators named path 1 … path N, with the given number of frames.</summary>
	static Animator[] Animators(string path, string frames, int frameCount, int count)
	{
		// Objects are named path 1 to path N, for example "Drums Player/Neck/Flame 5".
		return Enumerable.Range(1, count).Select(i =>
		{
			var animator = Renderer(path + " " + i, null).gameObject.AddComponent<Animator>();
			animator.Renderer = animator.GetComponent<SpriteRenderer>();
			// The frame pattern is the frame name plus " {0}". With a null name and a count of 0,
			// no frames are asked for.
			animator.Frames = Sprites(frames + " {0}", frameCount);
			return animator;
		}).ToArray();
	}
}
