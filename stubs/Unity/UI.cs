// Stand-in for the Unity engine (UnityEngine.UI): Text and Image, holding their state only. Not Unity's code.
namespace UnityEngine.UI
{
	/// <summary>A text label.</summary>
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}

	/// <summary>A picture with a tint colour.</summary>
	public class Image : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}
}
