/*
 * Runs a horizontal news ticker. Each article places a csMsText at a local x position. FixedUpdate
 * slides all articles left and packs them one after another from head. An article that has
 * scrolled past -0.5 moves to the end of the list and to the right of the rightmost article;
 * expired articles are deactivated there. AddText reuses inactive articles before it instantiates
 * the prefab.
 */
using UnityEngine;
using System.Collections.Generic;

public class article
{
	/// <summary>
	/// This value is shared by all articles and is set in csScrollText.Start. Until then, every
	/// width is 0.
	/// </summary>
	static public float fMultiplier;
	
	public csMsText txt;
	public float tAlive;
	public bool bReposition=true;
	
	public article(csMsText txt,float tAlive)
	{
		this.txt=txt;
		this.tAlive=tAlive;
		setposition(0.5f);
	}

	public float width()
	{
		// Hidden text, or text not yet updated, takes no space in the packing.
		return (txt.IsUpdated()&&txt.gameObject.activeInHierarchy)?(txt.GetPixelWidth()*fMultiplier):0;
	}
	public float setposition(float x)
	{
		bReposition=false;
		txt.transform.localPosition=new Vector3(x,0,1);
		return width();
	}

	public float getposition()
	{
		return txt.transform.localPosition.x;
	}
}

public class csScrollText : MonoBehaviour
{
	public GameObject pfText;
	public float speed=0.1f;
	public float head=0.5f;
	float camWidth;
	
	List<article> news=new List<article>();
	// Use this for initialization
	void Start ()
	{
		// For example, a camera 1000 px wide gives 0.0004, so text 250 px wide measures 0.1.
		article.fMultiplier=1.0f/camera.pixelWidth/2.5f; //2.5f : Magic Number (Do not question about it)
	}

	void FixedUpdate ()
	{
		float width=0;
		float dpsSpeed=-speed*Time.deltaTime;
		// head only ever decreases here, following the leftmost article.
		foreach(article item in news)head=Mathf.Min(head,item.getposition());

		foreach(article item in news){
			float pos=item.getposition();
			// List order is screen order. An article that overlaps its predecessor, or that is
			// flagged for repositioning, is pushed to head plus the widths already laid out.
			if(item.bReposition||pos<head+width)pos=head+width;
			item.setposition(pos+dpsSpeed);
			item.tAlive-=Time.deltaTime;
			width+=item.width();
		}
		// A copy is iterated because items are removed and re-added. Re-adding at the end keeps
		// list order matching the new rightmost position, and max starts at 0.5 so the article
		// re-enters no further left than that.
		foreach(article item in news.ToArray()){
			if(item.getposition()+item.width()<-0.5f){
				float max=0.5f;
				news.Remove(item);
				foreach(article a in news)max=Mathf.Max(max,a.getposition()+a.width());
				news.Add(item);

				if(item.tAlive<0){
					item.txt.gameObject.SetActive(false);
				}
				item.setposition(max);
			}
		}
	}
	
	public void AddText(string text,Color color,float tAlive=60)
	{
		GameObject go=null;
		csMsText txtNews=null;

		// An inactive article is reused, moved to the end and flagged so that FixedUpdate packs it
		// after the others.
		foreach(article item in news.ToArray()){
			if(!item.txt.gameObject.activeInHierarchy){
				item.txt.SetColor(color);
				item.txt.UpdateText(text,0,0);
				item.txt.gameObject.SetActive(true);
				item.tAlive=tAlive;
				item.bReposition=true;
				news.Remove(item);
				news.Add(item);
				return;
			}
		}
		
		// txtNews is still null here, so a new prefab instance is always made on this path.
		if(txtNews==null)
		{
			go = (GameObject) Instantiate(pfText);
			go.transform.localScale=2.5f*Vector3.one;
			go.transform.parent=transform;
			txtNews= go.GetComponent<csMsText>();
		}

		if(txtNews.sft){
			txtNews.sft.Pivot=SysFontText.PivotAlignment.BottomLeft;
			txtNews.sft.Alignment=SysFont.Alignment.Left;
		}

		if(txtNews.tmDebug){
			txtNews.tmDebug.anchor=TextAnchor.LowerLeft;
			txtNews.tmDebug.alignment=TextAlignment.Left;
		}
		
		txtNews.SetColor(color);
		txtNews.UpdateText(text,0,0);
		
		news.Add(new article(txtNews,tAlive));
	}
}
