// The Gameplay scene (what Unity would load from its asset and prefabs): the Game Manager with the song's
// HUD, the results screen, and the prefabs that the game instantiates: the five-fret player rig, the note
// template and the sustains (Resources "Prefabs/Gameplay/Notes/Sustain" and "Open_Sustain").
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void GameplayScene()
	{
		Make("Fade", typeof(FadeBehaviour));
		var manager = Make("Game Manager", typeof(GameManager), typeof(ScoreManager), typeof(ScoreManager_Versus), typeof(StarProgress), typeof(SongProgress));
		var game = manager.GetComponent<GameManager>();
		game.Stats = manager.GetComponent<StarProgress>();

		var score = manager.GetComponent<ScoreManager>();
		score.scoreDisplay = Digits("HUD/Score", 7);
		score.streakDisplay = Digits("HUD/Streak", 4);
		score.IndicatorTransform = Make("HUD/Indicator").transform;
		var highScore = Make("HUD/High Score", typeof(HighScoreDisplay)).GetComponent<HighScoreDisplay>();
		highScore.Label = Text("HUD/High Score/Label");
		Set(score, "highScoreDisplay", highScore);
		score.starProgress = game.Stats;

		game.Stats.fillTransform = Make("HUD/Stars/Fill").transform;
		game.Stats.markerTransform = Make("HUD/Stars/Marker").transform;
		game.Stats.primaryRenderer = Renderer("HUD/Stars/Frame", null);
		game.Stats.secondaryRenderer = Renderer("HUD/Stars/Glow", null);
		game.Stats.frameSprites = Sprites("stars {0}", 9);
		Set(game.Stats, "starParticles", Make("HUD/Stars/Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>());

		var versus = Make("HUD/Versus", typeof(RectTransform), typeof(VersusHUD)).GetComponent<VersusHUD>();
		versus.needleImage = UiImage("HUD/Versus/Needle", "versus needle");
		versus.rotationScale = 60f;

		var progress = manager.GetComponent<SongProgress>();
		progress.fillTransform = Make("HUD/Song Progress/Fill").transform;
		progress.markerTransform = Make("HUD/Song Progress/Marker").transform;

		var results = Make("Canvas/Results", typeof(RectTransform), typeof(EndOfSong)).GetComponent<EndOfSong>();
		results.TitleText = Text("Canvas/Results/Title");
		results.StatsText = Text("Canvas/Results/Stats");
		OnlineGameplayScene();
		results.gameObject.SetActive(false);
		game.Results = results;
		game.Video = Make("Background Video", typeof(Image), typeof(UnityEngine.Video.VideoPlayer), typeof(MusicVideo)).GetComponent<MusicVideo>();

		game.FiveFretPrefab = FiveFretPlayer();
		game.FiveFretPrefab.GetComponent<GuitarNoteRenderer>().noteTemplate = NotePrefabs();
		PauseMenuScene(game);
		game.SixFretPrefab = SixFretPlayer();
		game.DrumsPrefab = DrumKitPlayer();
	}

	/// <summary>The five-fret player rig: the highway, the neck with its frets and effects, and the player's own overlay.</summary>
	static GameObject FiveFretPlayer()
	{
		const string root = "Five Fret Player";
		var rig = Make(root, typeof(Camera), typeof(GuitarPlayer), typeof(GuitarNoteRenderer), typeof(NeckController), typeof(TrackFadeManager),
			typeof(BeatRenderer), typeof(BrutalFader), typeof(HighwayScroll), typeof(CameraShake));
		var player = rig.GetComponent<GuitarPlayer>();
		player.camera = rig.GetComponent<Camera>();
		player.Highway = rig.GetComponent<HighwayScroll>();
		player.CameraShaker = rig.GetComponent<CameraShake>();
		player.Fader = rig.GetComponent<BrutalFader>();
		player.highwayObjects = new[] { Renderer(root + "/Highway", "highway").gameObject, Renderer(root + "/Highway Lines", "highway lines").gameObject };
		player.Fader.Targets = player.highwayObjects.Select(h => h.GetComponent<SpriteRenderer>()).ToArray();
		Set(player, "trackSidebarLeft", Sidebar(root + "/Sidebar Left"));
		Set(player, "trackSidebarRight", Sidebar(root + "/Sidebar Right"));
		var spGlow = Renderer(root + "/Star Power Glow", "star power neck").gameObject.AddComponent<SpNeckRenderer>();
		spGlow.Glow = spGlow.GetComponent<SpriteRenderer>();
		spGlow.Glow.enabled = false;
		Set(player, "spNeckRenderer", spGlow);
		Renderer(root + "/Hit Window", "hit window").gameObject.AddComponent<VisibleHitWindow>().GetComponent<SpriteRenderer>().enabled = false;
		Make(root + "/PlayerOverlays/Versus");

		var neck = rig.GetComponent<NeckController>();
		Set(player, "neckController", neck);
		neck.FretAnimators = Enumerable.Range(1, 5).Select(i => (BaseFretAnimator)Fret(root + "/Neck/Fret " + i, i - 1)).ToArray();
		neck.SpriteAnimators = Animators(root + "/Neck/Flame", "hit flame", 3);
		neck.HeadAnimators = Animators(root + "/Neck/Head", null, 0);
		neck.GlowAnimators = Animators(root + "/Neck/Sustain Glow", "sustain glow", 2);
		neck.FlashAnimators = Animators(root + "/Neck/Flash", null, 0);
		neck.ShadowAnimators = Animators(root + "/Neck/Shadow", null, 0);
		var openHit = Make(root + "/Neck/Open Hit", typeof(OpenHitAnimator)).GetComponent<OpenHitAnimator>();
		openHit.Flash = Animators(root + "/Neck/Open Hit/Flash", "open hit", 2)[0];
		Set(neck, "openHitAnimator", openHit);
		Set(neck, "noteParticles", Enumerable.Range(1, 5).Select(i => Make(root + "/Neck/Note Particles " + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray());
		Set(neck, "sustainParticles", Enumerable.Range(1, 5).Select(i => Make(root + "/Neck/Sustain Particles " + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray());
		neck.ToggleObjects = new[] { player.highwayObjects[1] };

		var notes = rig.GetComponent<GuitarNoteRenderer>();
		Set(notes, "basePlayer", player);
		Set(notes, "laneCount", 5f);
		Set(notes, "firstNoteXPos", -1f);
		notes.windowStart = -1f;
		notes.windowEnd = 14f;
		notes.firstTrackHeight = notes.secondTrackHeight = 0.5f;
		Set(notes, "Sustains", Sprites("sustain {0}", 6));
		Set(player, "noteRenderer", notes);

		string overlay = root + "/Overlay";
		var combo = Make(overlay + "/Combo", typeof(ComboColor)).GetComponent<ComboColor>();
		combo.Ring = Renderer(overlay + "/Combo/Multiplier", "x1");
		combo.MultiplierSprites = new[] { "x1", "x2", "x3", "x4", "x2 star power", "x4 star power", "x6 star power", "x8 star power" }.Select(s => new Sprite(s)).ToArray();
		combo.Counter = Digits(overlay + "/Combo/Streak", 4);
		player.comboCounter = combo;
		var health = Make(overlay + "/Rock Meter", typeof(HealthContainer)).GetComponent<HealthContainer>();
		health.Needle = Renderer(overlay + "/Rock Meter/Needle", "rock meter needle").transform;
		Set(player, "healthContainer", health);
		var spBar = Make(overlay + "/Star Power Bar", typeof(SPBar)).GetComponent<SPBar>();
		spBar.FillRenderer = Renderer(overlay + "/Star Power Bar/Fill", "star power fill");
		spBar.Fill = spBar.FillRenderer.transform;
		Set(player, "spBar", spBar);
		Set(player, "FCIndicator", Make(overlay + "/Full Combo"));
		Renderer(overlay + "/Full Combo/Icon", "full combo").gameObject.AddComponent<DesaturateSprite>();

		var solo = Make(overlay + "/Solo", typeof(RectTransform), typeof(SoloCounter)).GetComponent<SoloCounter>();
		Set(solo, "textObject", Make(overlay + "/Solo/Text", typeof(RectTransform), typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>());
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
		player.PlayerNameLabel.gameObject.SetActive(false);
		player.AccuracyDisplay = Make(overlay + "/Accuracy", typeof(RectTransform));
		player.AccuracyText = Text(overlay + "/Accuracy/Text");
		rig.SetActive(false);
		return rig;
	}

	static Fret_Animator Fret(string path, int lane)
	{
		var fret = Make(path, typeof(Fret_Animator)).GetComponent<Fret_Animator>();
		fret.Priority = lane;
		fret.transform.localPosition = new Vector3(lane * 0.5f - 1f, 0f, 0f);
		fret.BaseRenderer = Renderer(path + "/Base", "fret " + (lane + 1));
		fret.FirstRenderer = Renderer(path + "/Back", null);
		fret.SecondRenderer = Renderer(path + "/Cover", null);
		fret.ThirdRenderer = Renderer(path + "/Ring", null);
		fret.FourthRenderer = Renderer(path + "/Glow", null);
		fret.FifthRenderer = Renderer(path + "/Light", "fret " + (lane + 1) + " pressed");
		fret.FifthRenderer.enabled = false;
		fret.SixthRenderer = Renderer(path + "/Rim", null);
		fret.FretMask = Make(path + "/Mask", typeof(SpriteMask)).GetComponent<SpriteMask>();
		return fret;
	}

	/// <summary>Five sprite animators named path 1 … path 5, with the given number of frames.</summary>
	static Animator[] Animators(string path, string frames, int frameCount)
	{
		return Enumerable.Range(1, 5).Select(i =>
		{
			var animator = Renderer(path + " " + i, null).gameObject.AddComponent<Animator>();
			animator.Renderer = animator.GetComponent<SpriteRenderer>();
			animator.Frames = Sprites(frames + " {0}", frameCount);
			return animator;
		}).ToArray();
	}

	/// <summary>The note template, and the two sustain prefabs (a body and a cap each) as resources.</summary>
	static GameObject NotePrefabs()
	{
		var note = Renderer("Note", null).gameObject.AddComponent<NoteDisplay>();
		note.Head = note.GetComponent<SpriteRenderer>();
		note.StrumSprite = new Sprite("strum note");
		note.HopoSprite = new Sprite("hopo note");
		note.TapSprite = new Sprite("tap note");
		note.AltTapSprite = new Sprite("tap note alt");
		note.OpenSprite = new Sprite("open note");
		note.gameObject.SetActive(false);
		foreach (string name in new[] { "Sustain", "Open_Sustain" })
		{
			var sustain = Make(name);
			Renderer(name + "/Body", null);
			Renderer(name + "/Cap", null);
			sustain.SetActive(false);
			Resources.Register("Prefabs/Gameplay/Notes/" + name, sustain);
		}
		return note.gameObject;
	}

	/// <summary>A sprite number: digit renderers from the highest place down to the ones, each showing a sprite named by its digit.</summary>
	static SpriteFont Digits(string path, int places)
	{
		var font = Make(path, typeof(SpriteFont)).GetComponent<SpriteFont>();
		font.digitRenderers = Enumerable.Range(0, places).Reverse().Select(p => Renderer(path + "/x" + (int)Math.Pow(10, p), null)).Reverse().ToArray();
		font.digitSprites = Sprites("{0}", 10);
		font.maxValue = (int)Math.Pow(10, places) - 1;
		return font;
	}

	static TrackSidebarColoring Sidebar(string path)
	{
		var sidebar = Renderer(path, "sidebar").gameObject.AddComponent<TrackSidebarColoring>();
		sidebar.Sidebar = sidebar.GetComponent<SpriteRenderer>();
		return sidebar;
	}

	static SpriteRenderer Renderer(string path, string sprite)
	{
		var renderer = Make(path, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		renderer.sprite = sprite == null ? null : new Sprite(sprite);
		return renderer;
	}

	static Image UiImage(string path, string sprite)
	{
		var image = Make(path, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		image.sprite = new Sprite(sprite);
		return image;
	}

	static Sprite[] Sprites(string format, int count) => Enumerable.Range(0, count).Select(i => new Sprite(string.Format(format, i))).ToArray();
}
