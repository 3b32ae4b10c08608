// Stand-in for TextMesh Pro (TMPro): text components as data holders of their text and colour.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : Behaviour
	{
		/// <summary>
		/// Plain fields here; in TextMesh Pro, text and color are properties whose setters redraw.
		/// </summary>
		public string text = "";
		public Color color = Color.white;
	}

	public class TextMeshProUGUI : TMP_Text { }
}
