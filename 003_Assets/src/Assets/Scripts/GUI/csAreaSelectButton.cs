/*
 * Runs one area button on a selection map. The area number is coloured by team, and the level
 * labels and focus particles show only on the focused button, tracked in a static field shared by
 * all buttons. The button's parent position picks a texture window. A navigation focus change onto
 * this object acts like a click.
 */
using UnityEngine;

public class csAreaSelectButton : csSimpleButton {
	public UnityEngine.Renderer window;
	public UnityEngine.ParticleSystem focus;
	public csMsText txtArea, txtLevel, txtDefLevel;
	public int idTeam;
	public int nLevel;
	public int nDefLevel;
	public int nBlue, nRed;
	public static csAreaSelectButton focused;
	GameObject oldNavFocus;

	public Vector2 GetLocation()
	{
		Vector2 loc = transform.parent.localPosition;
		// Maps local position to texture offset. x -2.805 gives 0 and x 6.495 gives 1.0. y 0.75
		// gives 0.5 and y -3.35 gives (4.1/0.82)/10+0.5 = 1.0.
		loc.x = (loc.x + 2.805f) / 0.93f / 10f;
		loc.y = (0.75f - loc.y) / 0.82f / 10f + 0.5f;
		return loc;
	}

	public override void Start()
	{
		base.Start();
		txtLevel.UpdateText("R" + nLevel);
		txtDefLevel.UpdateText("D" + nDefLevel);
		txtArea.UpdateText(string.Format("{0:00}", id));
		// Green means the player's own team, yellow a negative idTeam, and red any other team.
		txtArea.SetColor(csGame.my.idTeam == idTeam ? Color.green : (idTeam < 0 ? Color.yellow : Color.red));
	}

	public override void Update()
	{
		base.Update();

		focus.gameObject.SetActive(focused == this);
		txtLevel.gameObject.SetActive(focused == this);
		txtDefLevel.gameObject.SetActive(focused == this);
		Vector2 loc = GetLocation();
		window.material.mainTextureScale = new Vector2(0.1f, 0.2f);
		window.material.mainTextureOffset = new Vector2(loc.x, loc.y);
		// This reacts only when NavFocus changes, so staying focused does not click again every
		// frame.
		if(csInputHelper.theInstance && oldNavFocus != csInputHelper.theInstance.NavFocus){
			oldNavFocus = csInputHelper.theInstance.NavFocus;
			if(oldNavFocus == this.gameObject){
				OnClick();
			}
		}
	}

	protected override void OnClick()
	{
		focused = this;
		csSimpleSpotSound.Create("Button");
		base.OnClick();
	}
}
