// Stand-in for the HorizontalScrollSnap paging UI control (UnityEngine.UI): the shown page only. Not the control's own code.
namespace UnityEngine.UI
{
	/// <summary>Pages side by side (the child transforms); one page is shown.</summary>
	public class HorizontalScrollSnap : MonoBehaviour
	{
		public int StartPage;

		/// <summary>The page shown (or being scrolled to).</summary>
		public int TargetPage { get; private set; }

		/// <summary>Shows StartPage.</summary>
		public void Initialize()
		{
			TargetPage = Clamp(StartPage);
		}

		public void GoToScreen(int screenIndex)
		{
			TargetPage = Clamp(screenIndex);
		}

		int Clamp(int page)
		{
			int pages = transform.childCount;
			return pages == 0 ? page : Mathf.Clamp(page, 0, pages - 1);
		}
	}
}
