/*
 * Shows a ranking dialog. Create instantiates the prefab and sets root. Start shows the wait
 * indicator and requests ranks 0 to 100, with parseRank as the callback. parseRank stores the
 * player's rank and fills five column texts from the reply. Update then marks the scroll view
 * dirty once, after the last column has finished updating, so layout sees the final text sizes.
 */
using UnityEngine;

public class csRankView : csDialog
{
	public OnEventResult callback;
	public csMsText[] msRankTab;
	public csMsText strMyRank;
	public csScrollView view;
	bool bRecalced;

	protected static string strDialogPrefab="UI/pfRankView";

	public static csDialog Create(MonoBehaviour root)
	{
		GameObject go=(GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csDialog dlg=go.GetComponent<csDialog>();
		dlg.root=root;
		return dlg;
	}

	public override void Start ()
	{
		base.Start();
		msTitle.UpdateText(csText.get(csText.Type.RANK_TITLE),0,0);
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestRanking(0,100,parseRank);
	}

	void parseRank(csTextFile asp)
	{
		csGame.theGame.ShowWait(false);
		// If the header scene fails to read, the wait indicator is already hidden and the columns
		// keep their previous text.
		if(!asp.readScene(11))return;
		csGame.my.nRank=asp.getIntArg(0);
		csGame.my.nLastRank=asp.getIntArg(1);
		strMyRank.UpdateText(string.Format(csText.get(csText.Type.RANK_TAG),csGame.my.nRank),0,0);
		string[] levelNames=csText.get(csText.Type.FANCY_LEVEL_NAME).Split('/');
		// Elements start as null, and += on a null string appends to an empty string.
		string[] tabs=new string[5];
		while(asp.readNextScene()){
			tabs[0]+=" "+asp.getIntArg(0)+"\n";
			// The computed level is clamped to 0–23 before it indexes the '/'-separated names.
			tabs[1]+=levelNames[Mathf.Clamp((int)Player.CalcLevel(asp.getIntArg(1)),0,23)]+"\n";
			tabs[2]+=csText.get(csText.Type.RANK_KILL)+" "+asp.getIntArg(2)+"\n";
			tabs[3]+=csText.get(csText.Type.RANK_DEATH)+" "+asp.getIntArg(3)+"\n";
			tabs[4]+="(#"+asp.getIntArg(4)+")"+asp.readNextLine()+"\n";
		}
		for(int a=0; a<5; a++)msRankTab[a].UpdateText(tabs[a],0,0);
		// Clearing this flag makes Update call SetDirty again for the new text.
		bRecalced=false;
	}

	void Update ()
	{
		if(msRankTab[4].IsUpdated()&&!bRecalced){
			bRecalced=true;
			view.SetDirty();
		}
	}
}
