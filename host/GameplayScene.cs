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
	/// <summary>
	/// Builds the Gameplay scene around one "Game Manager" object that carries the game, score,
	/// versus, star and song progress components, then attaches the HUD, results, background video
	/// and player rig prefabs to the GameManager. The order matters: game.Stats is set before the
	/// score manager and the star HUD read it, and the results panel is hidden only after
	/// OnlineGameplayScene has added its player boxes.
	/// </summary>
	static void GameplayScene()
	{
		Make("Fade", typeof(FadeBehaviour));
		// All five components sit on this one object, so each GetComponent call on manager below
		// finds its own component.
		var manager = Make("Game Manager", typeof(GameManager), typeof(ScoreManager), typeof(ScoreManager_Versus), typeof(StarProgress), typeof(SongProgress));
		var game = manager.GetComponent<GameManager>();
		game.Stats = manager.GetComponent<StarProgress>();

		var score = manager.GetComponent<ScoreManager>();
		// Seven places cap the score at 9,999,999 and four cap the streak at 9,999 (see Digits).
		score.scoreDisplay = Digits("HUD/Score", 7);
		score.streakDisplay = Digits("HUD/Streak", 4);
		score.IndicatorTransform = Make("HUD/Indicator").transform;
		var highScore = Make("HUD/High Score", typeof(HighScoreDisplay)).GetComponent<HighScoreDisplay>();
		highScore.Label = Text("HUD/High Score/Label");
		Set(score, "highScoreDisplay", highScore);
		score.starProgress = game.Stats;

		game.Stats.fillTransform = Make("HUD/Stars/Fill").transform;
		game.Stats.markerTransform = Make("HUD/Stars/Marker").transform;
		// Frame and Glow start without a sprite, and Host.Screen lists only sprite renderers that
		// have one, so they show only once the game gives them a sprite.
		game.Stats.primaryRenderer = Renderer("HUD/Stars/Frame", null);
		game.Stats.secondaryRenderer = Renderer("HUD/Stars/Glow", null);
		// Nine frame sprites, "stars 0" to "stars 8".
		game.Stats.frameSprites = Sprites("stars {0}", 9);
		Set(game.Stats, "starParticles", Make("HUD/Stars/Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>());

		var versus = Make("HUD/Versus", typeof(RectTransform), typeof(VersusHUD)).GetComponent<VersusHUD>();
		versus.needleImage = UiImage("HUD/Versus/Needle", "versus needle");
		versus.rotationScale = 60f;

		var progress = manager.GetComponent<SongProgress>();
		progress.fillTransform = Renderer("HUD/Song Progress/Fill", "song progress fill").transform;
		progress.markerTransform = Renderer("HUD/Song Progress/Marker", "song progress marker").transform;

		var results = Make("Canvas/Results", typeof(RectTransform), typeof(EndOfSong)).GetComponent<EndOfSong>();
		results.TitleText = Text("Canvas/Results/Title");
		results.StatsText = Text("Canvas/Results/Stats");
		// Adds "Canvas/Results/Player 1" to "Player 4" and the spectator count. It must run after
		// the results object exists and before it is deactivated, so the boxes are hidden together
		// with their parent.
		OnlineGameplayScene();
		results.gameObject.SetActive(false);
		game.Results = results;
		game.Video = Make("Background Video", typeof(Image), typeof(UnityEngine.Video.VideoPlayer), typeof(MusicVideo)).GetComponent<MusicVideo>();

		// FiveFretPlayer returns the rig already inactive, as a prefab.
		game.FiveFretPrefab = FiveFretPlayer();
		// NotePrefabs also registers the two sustain prefabs as resources, so this line is also
		// what makes them available.
		game.FiveFretPrefab.GetComponent<GuitarNoteRenderer>().noteTemplate = NotePrefabs();
		// Sets game.PauseMenu, game.SectionSelectMenu and game.PracticeUI, and links each of them
		// back to game.
		PauseMenuScene(game);
		game.SixFretPrefab = SixFretPlayer();
		game.DrumsPrefab = DrumKitPlayer();
	}

	/// <summary>The five-fret player rig: the highway, the neck with its frets and effects, and the player's own overlay.</summary>
	static GameObject FiveFretPlayer()
	{
		const string root = "Five Fret Player";
		var rig = PlayerRig(root, typeof(GuitarPlayer), typeof(GuitarNoteRenderer), typeof(NeckController), 5, -1f);
		var neck = rig.GetComponent<NeckController>();
		// Frets 1 to 5 take lanes 0 to 4, with sprites "fret 1" and "fret 1 pressed" up to "fret 5
		// pressed". The cast gives the array its BaseFretAnimator element type.
		neck.FretAnimators = Enumerable.Range(1, 5).Select(i => (BaseFretAnimator)Fret<Fret_Animator>(root + "/Neck/Fret " + i, i - 1, "fret " + i, "fret " + i + " pressed")).ToArray();
		neck.SpriteAnimators = Animators(root + "/Neck/Flame", "hit flame", 3, 5);
		neck.HeadAnimators = Animators(root + "/Neck/Head", null, 0, 5);
		neck.GlowAnimators = Animators(root + "/Neck/Sustain Glow", "sustain glow", 2, 5);
		neck.FlashAnimators = Animators(root + "/Neck/Flash", null, 0, 5);
		neck.ShadowAnimators = Animators(root + "/Neck/Shadow", null, 0, 5);
		var openHit = Make(root + "/Neck/Open Hit", typeof(OpenHitAnimator)).GetComponent<OpenHitAnimator>();
		// Animators is asked for a single animator here, and element 0 is that one.
		openHit.Flash = Animators(root + "/Neck/Open Hit/Flash", "open hit", 2, 1)[0];
		Set(neck, "openHitAnimator", openHit);
		// One particle system per lane, five in all; the sustain particles on the next line match
		// this count.
		Set(neck, "noteParticles", Enumerable.Range(1, 5).Select(i => Make(root + "/Neck/Note Particles " + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray());
		Set(neck, "sustainParticles", Enumerable.Range(1, 5).Select(i => Make(root + "/Neck/Sustain Particles " + i, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray());
		// Six sustain sprites, "sustain 0" to "sustain 5".
		Set(rig.GetComponent<GuitarNoteRenderer>(), "Sustains", Sprites("sustain {0}", 6));
		rig.SetActive(false);
		return rig;
	}

	/// <summary>A fret or pad with its layered renderers; the light shows the pressed sprite.</summary>
	static T Fret<T>(string path, int lane, string sprite, string pressed) where T : Fret_Animator
	{
		var fret = Make(path, typeof(T)).GetComponent<T>();
		fret.Lane = lane;
		// Spaces the frets 0.5 apart and centres them: lane 0 goes to x = -1, lane 2 to 0 and lane
		// 4 to 1.
		fret.transform.localPosition = new Vector3(lane * 0.5f - 1f, 0f, 0f);
		// Of the seven layers, only Base and Light get a sprite; the others start empty.
		fret.BaseRenderer = Renderer(path + "/Base", sprite);
		fret.FirstRenderer = Renderer(path + "/Back", null);
		fret.SecondRenderer = Renderer(path + "/Cover", null);
		fret.ThirdRenderer = Renderer(path + "/Ring", null);
		fret.FourthRenderer = Renderer(path + "/Glow", null);
		fret.FifthRenderer = Renderer(path + "/Light", pressed);
		// The pressed sprite starts hidden, so only the base sprite shows until a press enables
		// Light.
		fret.FifthRenderer.enabled = false;
		fret.SixthRenderer = Renderer(path + "/Rim", null);
		fret.FretMask = Make(path + "/Mask", typeof(SpriteMask)).GetComponent<SpriteMask>();
		return fret;
	}

	/// <summary>The note template, and the two sustain prefabs (a body and a cap each) as resources.</summary>
	static GameObject NotePrefabs()
	{
		// Renderer already adds the SpriteRenderer, so Head on the next line is that same
		// renderer, not a second one.
		var note = Renderer("Note", null).gameObject.AddComponent<NoteDisplay>();
		note.Head = note.GetComponent<SpriteRenderer>();
		note.StrumSprite = new Sprite("strum note");
		note.HopoSprite = new Sprite("hopo note");
		note.TapSprite = new Sprite("tap note");
		note.AltTapSprite = new Sprite("tap note alt");
		note.OpenSprite = new Sprite("open note");
		// The template stays inactive, so only instances made from it appear on screen.
		note.gameObject.SetActive(false);
		// Each sustain gets a Body and a Cap renderer. It is then deactivated and registered as
		// "Prefabs/Gameplay/Notes/Sustain" or "Prefabs/Gameplay/Notes/Open_Sustain".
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
		// Reverse buffers the whole sequence, so the renderers are created from the highest place
		// down. The second Reverse then puts index p at place 10^p: for 4 places they are created
		// as x1000, x100, x10 and x1, and the array is [x1, x10, x100, x1000].
		font.digitRenderers = Enumerable.Range(0, places).Reverse().Select(p => Renderer(path + "/x" + (int)Math.Pow(10, p), null)).Reverse().ToArray();
		// Ten sprites named "0" to "9", so a digit's value is its index.
		font.digitSprites = Sprites("{0}", 10);
		// The largest value that fits in the places, for example 10^7 - 1 = 9,999,999 for the
		// score.
		font.maxValue = (int)Math.Pow(10, places) - 1;
		return font;
	}

	/// <summary>
	/// Puts the coloring component on the same object as the "sidebar" sprite renderer and points
	/// Sidebar at that renderer.
	/// </summary>
	static TrackSidebarColoring Sidebar(string path)
	{
		var sidebar = Renderer(path, "sidebar").gameObject.AddComponent<TrackSidebarColoring>();
		sidebar.Sidebar = sidebar.GetComponent<SpriteRenderer>();
		return sidebar;
	}

	static SpriteRenderer Renderer(string path, string sprite)
	{
		var renderer = Make(path, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		// A null name gives no sprite, which keeps layers empty without creating a Sprite with a
		// null name.
		renderer.sprite = sprite == null ? null : new Sprite(sprite);
		return renderer;
	}

	static Image UiImage(string path, string sprite)
	{
		var image = Make(path, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		// Unlike Renderer, this always creates a sprite from the given name, so every caller here
		// passes one.
		image.sprite = new Sprite(sprite);
		return image;
	}

	/// <summary>
	/// Fills the format with indices 0 to count - 1: ("sustain {0}", 6) gives "sustain 0" to
	/// "sustain 5".
	/// </summary>
	static Sprite[] Sprites(string format, int count) => Enumerable.Range(0, count).Select(i => new Sprite(string.Format(format, i))).ToArray();
}
