/*
 * Shows a temporary notice that survives scene loads, counts down its tAlive every frame and
 * destroys itself when time runs out. A shared counter retires older notices: each one records the
 * counter at creation and dies once Create or ClearAll has advanced it.
 */
using UnityEngine;

public class csSpotMessage : csMobileHelper {

	SystemNotifyMessage msg;
    public csMsText msText;

    static int nTopCount = 0;
	int nMyCount = 0;

	public static void ClearAll()
	{
		nTopCount = nTopCount + 1 ;
	}
    public static void Create(SystemNotifyMessage msg)
	{		
		GameObject g = (GameObject)Instantiate( Resources.Load("UI/pfSpotMessage"), new Vector3(100.0f,0,0), Quaternion.identity );
		nTopCount = nTopCount + 1;

		csSpotMessage notify = g.GetComponent<csSpotMessage>();
		notify.msg = msg;
		notify.nMyCount = nTopCount;

		if( !msg.bShowCountDown )
		{
			notify.msText.UpdateText( msg.strMsg, 0,0);
		}
	}

    public override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(this);
    }

	public void Update()
	{
        // The text is reformatted only when the whole-second part of tAlive drops, e.g. 3.01 to
        // 2.99, so once per second.
        if ((int)msg.tAlive != (int)(msg.tAlive - Time.deltaTime) && msg.bShowCountDown == true)
        {
            msText.UpdateText(string.Format(msg.strMsg, (int)(msg.tAlive % 60)), 0, 0);
        }

		msg.tAlive -= Time.deltaTime;
		if( msg.tAlive < 0 ||  nMyCount < nTopCount ) Destroy(gameObject);
	}
}
