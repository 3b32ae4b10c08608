// Stand-in for the Unity engine (UnityEngine): rendering types as plain data holders. They keep what
// the scripts set so that the screen print and the tests can read it; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each type keeps only the fields that scripts set and the host reads back. A Renderer copies
	/// property values into and out of its own block, so a caller's block is never shared.
	/// ParticleSystem.Play and Stop only flip isPlaying, where Unity would also start or halt
	/// emission.
	/// </summary>
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public class Texture2D : Object
	{
		public Texture2D(string name) { this.name = name; }
	}

	public class Sprite : Object
	{
		public Rect rect = new Rect(0, 0, 64, 64);
		public Vector4 border;
		public float pixelsPerUnit = 100f;
		public Vector2[] uv = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
		public Sprite(string name) { this.name = name; }
	}

	public class Material : Object
	{
		public Material(string name) { this.name = name; }
	}

	public static class Shader
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public class MaterialPropertyBlock
	{
		public readonly Dictionary<int, object> Values = new Dictionary<int, object>();
		public void SetFloat(int id, float value) => Values[id] = value;
		public void SetVector(int id, Vector4 value) => Values[id] = value;
	}

	public enum SpriteMaskInteraction { None, VisibleInsideMask }

	public class Renderer : Component
	{
		readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
		public bool enabled = true;
		public int sortingOrder;
		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.Values.Clear();
			foreach (var pair in block.Values) properties.Values[pair.Key] = pair.Value;
		}
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block.Values.Clear();
			foreach (var pair in properties.Values) block.Values[pair.Key] = pair.Value;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public Vector2 size = new Vector2(1, 1);
		public SpriteMaskInteraction maskInteraction;
	}

	public class SpriteMask : Behaviour
	{
	}

	public enum CameraClearFlags { SolidColor = 2, Nothing = 4 }

	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
	}

	public static class Cursor
	{
		public static bool visible = true;
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
		}

		public class MainModule
		{
			public MinMaxGradient startColor;
		}

		public class EmissionModule
		{
			public bool enabled = true;
		}

		public readonly MainModule main = new MainModule();
		public readonly EmissionModule emission = new EmissionModule();
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
