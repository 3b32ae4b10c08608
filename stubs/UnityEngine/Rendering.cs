// Stand-in for the Unity engine (UnityEngine): rendering types as plain data holders. They keep what
// the scripts set so that the screen print and the tests can read it; nothing is drawn.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Camera : Behaviour
	{
		public static Camera main => FindObjectOfType<Camera>();
		public Color backgroundColor;
	}
}
