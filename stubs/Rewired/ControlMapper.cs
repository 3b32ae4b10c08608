// Stand-in for Rewired's control mapper screen (Rewired.UI.ControlMapper): opens, closes on Escape, maps nothing.
namespace Rewired.UI.ControlMapper
{
	public class ControlMapper : UnityEngine.Behaviour
	{
		public bool isOpen { get; private set; }
		public void Open() => isOpen = true;
		public void Close() => isOpen = false;
		void Update()
		{
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape)) Close();
		}
	}
}
