/*
 * Shows a help dialog built from a prefab in Resources. Its text entry is split on '/' into a
 * title and a message, the message is wrapped at COL columns, and a face portrait is shown beside
 * it. It can close itself after a countdown. Create sets the help type, face and optional callback
 * right after instantiation, before Unity calls Start, which then reads the text. OnClick passes
 * the button id to the callback and closes the dialog if it is modal.
 */
using UnityEngine;
using System;

public class csAdvHelpDialog : csDialog {
	public Renderer Profile;
	protected static string strDialogPrefab = "UI/pfMCDialog_AdvHelp";
	public float tLife = -1;
	public int COL = 18;
	public GameObject uiQuery;
	public csText.Type typeHelp = csText.Type.OPENWAR_DEF_IDLEHELP;
	public int Character = -1;

	public static csAdvHelpDialog Create(csText.Type help, int icon = 3, OnDialogResult callback = null)
	{
		GameObject go = (GameObject) Instantiate(Resources.Load(strDialogPrefab));
		csAdvHelpDialog diag = go.GetComponent<csAdvHelpDialog>();
		diag.typeHelp = help;
		diag.Character = icon;
		if(callback != null){
			diag.EnableQuery(true, callback);
		}
		return diag;
	}

	public override void Start()
	{
		base.Start();
		if(typeHelp != csText.Type.NONE){
			// "A/B" gives title A and message B. Text without a slash gets an empty title.
			// Segments after the second are ignored.
			string[] msgAry = csText.get(typeHelp).Split('/');
			if(msgAry.Length == 1){
				Refresh(string.Empty, msgAry[0], Character);
			} else {
				Refresh(msgAry[0], msgAry[1], Character);
			}
		}
	}

	public csAdvHelpDialog EnableQuery(bool bEnable, OnDialogResult cb = null)
	{
		OnDialogResultDelegate = cb;
		uiQuery.SetActive(bEnable);
		return this;
	}

	public csAdvHelpDialog Refresh(string title, string msg, int face = 0)
	{
		msTitle.UpdateText(title);
		msMsg.UpdateText(csMsText.AutoLineFeed(msg, COL));
		Character = face;
		// -1 hides the portrait. Any other value loads "imgFace/<n>", so 3 loads imgFace/3.
		if(Character == -1){
			Profile.gameObject.SetActive(false);
		} else {
			Profile.gameObject.SetActive(true);
			Profile.material.mainTexture = (Texture2D) Resources.Load("imgFace/" + Character);
		}
		return this;
	}

	void Update()
	{
		// A negative tLife disables auto-close. A positive one counts down and fires OnClick(0)
		// once; after that it stays negative.
		if(tLife >= 0){
			tLife -= Time.deltaTime;
			if(tLife < 0){
				OnClick(0, null);
			}
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		if(OnDialogResultDelegate != null){
			OnDialogResultDelegate(idButton);
		}
		if(bModal){
			Close();
		}
		return true;
	}
}
