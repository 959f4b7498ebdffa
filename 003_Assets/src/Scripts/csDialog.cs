/*
 * Builds popup dialogs from a prefab and adds one button per label. Each button holds the dialog
 * as its handler and its label index as its id, so a click reaches OnClick and then Close(int).
 * Close(int) runs the callback and destroys the dialog unless the callback returns true. Modal
 * dialogs push themselves on the shared static stack in Start and share one blocker object kept
 * just behind the top dialog. OnDestroy removes the dialog from the stack, then either moves the
 * blocker to the new top or, once the stack is empty, restores the GUILayers and destroys it.
 */
using UnityEngine;
using System.Collections;

public class csDialog : csMobileHelper
{
	public csMsText msTitle;
	public csMsText msMsg;
	public bool bModal;

	public delegate bool OnDialogResult(int idButton);
	protected OnDialogResult OnDialogResultDelegate;

	public MonoBehaviour root;

	public static Stack Popup = new Stack();
	public static GameObject goModal;
	protected static string strDialogPrefab = "UI/pfMCDialog";
	
	public static csDialog Create(MonoBehaviour root, Vector3 position, string strTitle, string strMsg, string[] strButton, OnDialogResult callback = null)
	{
		// Only x and y are shifted by the main camera, so the position is relative to the camera
		// while z stays as given.
		position.x += Camera.main.transform.position.x;
		position.y += Camera.main.transform.position.y;
		GameObject go = (GameObject)Instantiate (Resources.Load (strDialogPrefab), position, Quaternion.identity);
		csDialog dialog = go.GetComponent<csDialog> ();
		dialog.msTitle.strText = strTitle;
		dialog.msMsg.strText = csMsText.AutoLineFeed(strMsg, 16f);
		dialog.root = root;

		// Buttons sit 2 units apart and centred on x=0: three labels give fStartOffset -2 and x =
		// -2, 0, 2, and one label gives x = 0.
		float fStartOffset = -(strButton.Length - 1);
		for (int i = 0; i < strButton.Length; i ++) 
		{
			GameObject goButton = (GameObject)Instantiate(Resources.Load("UI/txtCircleButton")); 
			goButton.transform.parent = go.transform;
			goButton.transform.localPosition = new Vector3(fStartOffset + i * 2, -2, -0.5f);
			goButton.name += "(n)";
			csSimpleButton button = goButton.GetComponent<csSimpleButton>();
			button.handler = dialog;
			// This index into strButton is the idButton that reaches the callback.
			button.id = i;
			csMsText txtMsg = goButton.GetComponentInChildren<csMsText>();
			txtMsg.strText = strButton[i];
		}
		// A null callback means any button simply closes the dialog.
		dialog.OnDialogResultDelegate = callback;

		return dialog;
	}

	public static csDialog Create(MonoBehaviour root, Vector3 position, string strTitle, string strMsg, string strButton, OnDialogResult callback = null)
	{
		return Create (root, position, strTitle, strMsg, new string[]{strButton}, callback);
	}

	/// <summary>
	/// Destroys the top modal but does not pop it; Unity defers Destroy to the end of the frame,
	/// and the pop happens in that dialog's OnDestroy.
	/// </summary>
	public static bool CloseLastModal()
	{
		if (Popup.Count > 0) 
		{
			GameObject go = ((csDialog)Popup.Peek()).gameObject;
			if(go != null)
			{
				Destroy(go);
			}

			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Hides the top modal but leaves it and the blocker in place, and returns it so the caller can
	/// reactivate it.
	/// </summary>
	public static GameObject HideLastModal()
	{
		if (Popup.Count > 0) 
		{
			GameObject go = ((csDialog)Popup.Peek()).gameObject;
			if(go != null)
			{
				go.SetActive(false);
			}
			return go;
		}
		return null;
	}

	void ShowGUILayer(bool bShow)
	{
		Camera[] arrCamera = Camera.allCameras;
		foreach(Camera cam in arrCamera)
		{
			GUILayer guiLayer = cam.GetComponent<GUILayer>();
			if(guiLayer != null)
			{
				guiLayer.enabled = bShow;
			}
		}
	}

	/// <summary>
	/// Any fieldOfView other than 5 turns off the animation component.
	/// </summary>
	public override void Awake()
	{
		if (Camera.main.fieldOfView != 5.0f) {
			if (animation)
				animation.enabled = false;
		}
	}

	public override void Start()
	{
		base.Start ();
		if (bModal) 
		{
			// Each new modal moves one unit further toward -z per dialog already stacked: the
			// first moves -1, the second -2.
			transform.position += Vector3.back * (Popup.Count + 1);
			if(goModal == null)
			{
				goModal = (GameObject)Instantiate(Resources.Load("UI/pfModal"), Vector3.zero, Quaternion.identity);
				//guiLayer disable
				GUILayer gui = Camera.main.GetComponent<GUILayer>();
				if(gui)
				{
					gui.enabled = false;
				}
			}
			
			ShowGUILayer(false);
			// With the same starting z, this places the blocker between the top dialog and the one
			// below it.
			goModal.transform.position = transform.position + Vector3.forward * 0.5f;
			
			// The push comes after positioning, so the Count used above excludes this dialog.
			Popup.Push(this);
		}
		
		if (bModal && root) {
			root.enabled = false;
		}
		// background scale just for ortho mode
		if (Camera.main.fieldOfView != 5.0f) {
			// With orthographicSize 10, the scale becomes 2.
			transform.localScale = new Vector3 (Camera.main.orthographicSize / 5.0f, Camera.main.orthographicSize / 5.0f, 1.0f);		
	
		}
	}

	public virtual void OnDestroy()
	{
		if (bModal) 
		{
			// Pops everything above this dialog into a temporary stack, removes this dialog and
			// pushes the rest back, so the others keep their order.
			Stack above = new Stack();
			while(Popup.Count > 0 && Popup.Peek() != this) above.Push(Popup.Pop());
			// If this dialog is not found, every item is pushed back and the stack is unchanged.
			if(Popup.Count > 0) Popup.Pop();
			while(above.Count > 0) Popup.Push(above.Pop());
			//modal gameobject destory process
			if(goModal)
			{
				// Only when no modal remains are the GUILayers re-enabled and the blocker
				// destroyed.
				if(Popup.Count == 0)
				{
					if(Camera.main)
					{
						GUILayer gui = Camera.main.GetComponent<GUILayer>();
						if(gui)
						{
							gui.enabled = true;
						}
					}
					ShowGUILayer(true);
					Destroy(goModal);
				}
				else
				{
					// Otherwise the blocker moves behind the new top dialog.
					csDialog dialog = (csDialog)Popup.Peek();
					if(dialog)
					{
						goModal.transform.position = dialog.transform.position + Vector3.forward * 0.5f;
					}
				}
			}
		}
		if (bModal && root) {
						root.enabled = true;
				}
	}

	/// <summary>
	/// Close this instance.
	/// csSimpleButton;;OnClick()에서 불림
	/// </summary>
	public void Close()
	{
		if (gameObject) 
		{
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// A callback returning true keeps the dialog open; otherwise the dialog is destroyed.
	/// </summary>
	public void Close(int idButton)
	{
		if (OnDialogResultDelegate != null)
		{
			if(OnDialogResultDelegate(idButton))
			{
				return; //if return true
			}
		}
		Destroy (gameObject);

	}

	public void SetCallBack(OnDialogResult cb)
	{
		// Replaces any callback passed to Create.
		OnDialogResultDelegate = cb;
	}

	/// <summary>
	/// Called when a button clicked
	/// </summary>
	/// <returns><c>true</c>, if NGUI event was handled, <c>false</c> otherwise.</returns>
	/// <param name="idButton">Identifier button.</param>
	/// <param name="param">Parameter.</param>
	public override bool OnClick(int idButton, object param)
	{
		// The base result is ignored, and the click always counts as handled.
		base.OnClick(idButton, param);
		Close (idButton);
		return true;
	}
}
