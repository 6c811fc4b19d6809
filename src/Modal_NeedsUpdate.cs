using UnityEngine;

/// <summary>
/// Tells the player a newer version is required. It stays up: the game cannot go on without
/// the update.
/// </summary>
public class Modal_NeedsUpdate : BaseMenu
{
	private System.Action onUpdate;

	/// <summary>
	/// Puts the modal in; its button calls onUpdate.
	/// </summary>
	public static void Show(System.Action onUpdate)
	{
		Modal_NeedsUpdate modal = new GameObject("Modal_NeedsUpdate").AddComponent<Modal_NeedsUpdate>();
		modal.onUpdate = onUpdate;
	}

	public void OnButtonTapped_Update()
	{
		if (this.onUpdate != null)
		{
			this.onUpdate.Invoke();
		}
	}
}
