// Stand-in for Unity UI (UnityEngine.UI): the UI components as data holders.
namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public Material material;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : Graphic
	{
		public Texture2D texture;
		public void GraphicUpdateComplete() { }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Slider : Behaviour
	{
		public float value;
	}
}
