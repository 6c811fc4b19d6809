using UnityEngine;

/// <summary>
/// The support modal; closing it calls back.
/// </summary>
public class Modal_Support : BaseMenu
{
	private System.Action onClose;

	/// <summary>
	/// Puts the modal in; closing it calls onClose.
	/// </summary>
	public static void Show(System.Action onClose)
	{
		Modal_Support modal = new GameObject("Modal_Support").AddComponent<Modal_Support>();
		modal.onClose = onClose;
	}

	public void OnButtonTapped_Close()
	{
		System.Action handler = this.onClose;
		this.onClose = null;
		Destroy(this.gameObject);
		if (handler != null)
		{
			handler.Invoke();
		}
	}
}
