// Stand-in for the TextFx plug-in: a TextMesh Pro text with a letter-animation manager that animates nothing here.
using TMPro;

namespace TextFx
{
	public class TextFxAnimationManager
	{
		public void PlayAnimation(float delay = 0f, int startingActionIndex = 0) { }
		public void ResetAnimation() { }
	}

	public class TextFxTextMeshProUGUI : TextMeshProUGUI
	{
		public TextFxAnimationManager AnimationManager { get; } = new TextFxAnimationManager();
	}
}
