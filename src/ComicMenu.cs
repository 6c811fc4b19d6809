using UnityEngine;

/// <summary>
/// Shows a comic (e.g. the transition before a level) until the player continues.
/// </summary>
public class ComicMenu : BaseMenu
{
	private System.Action onDone;

	/// <summary>
	/// Puts the comic menu in and shows a comic.
	/// </summary>
	/// <param name="comicId">The comic to show.</param>
	/// <param name="transition">Whether the comic leads into a level.</param>
	/// <param name="onDone">Called once when the player continues.</param>
	public static void Show(int comicId, bool transition, System.Action onDone)
	{
		ComicMenu menu = new GameObject("ComicMenu").AddComponent<ComicMenu>();
		menu.onDone = onDone;
		Debug.LogFormat("Showing comic {0} (transition [{1}])", comicId, transition);
	}

	public void OnButtonTapped_Continue()
	{
		System.Action handler = this.onDone;
		this.onDone = null;
		Destroy(this.gameObject);
		if (handler != null)
		{
			handler.Invoke();
		}
	}
}
