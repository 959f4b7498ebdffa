/*
 * Shows a dialog where the player types a message and spends gold to broadcast it as news. Awake
 * connects the input box to OnMessageChange, so strMsg always holds the latest text. Pressing
 * button 100 starts a gold payment, and the callback either sends the news or reports the
 * shortage.
 */
using System;
using UnityEngine;

public class csYellDialog : csDialog
{
    /// <summary>
    /// Hides the base prefab path, so Create loads the yell prefab rather than the generic dialog.
    /// </summary>
    new protected static string strDialogPrefab = "UI/pfMCDialog_Yell";
    public static csDialog Create(MonoBehaviour root)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load(csYellDialog.strDialogPrefab));
        csDialog dlg = go.GetComponent<csDialog>();
        // root is set after Instantiate, so it is only available from Awake onward if Unity defers
        // Start.
        dlg.root = root;
        return dlg;
    }

    public csMsInputBox inputMessage;
    private string strMsg = string.Empty;


    public void OnMessageChange(string strMessage)
    {
        strMsg = strMessage;
    }

    public override void Awake()
    {
        base.Awake();
        // From here on, every edit in the box is copied into strMsg, and that copy is the text
        // sent on confirm.
        inputMessage.cbResult = OnMessageChange;
    }

    public override void Start()
    {
        base.Start();
        msMsg.UpdateText(csText.get(csText.Type.NEWS_YELL_INFO));
        msTitle.UpdateText(csText.get(csText.Type.NEWS_YELL_ACTION));

        // Seeds the box with the current strMsg, which is empty unless it was set before Start.
        inputMessage.SetDefault(strMsg);
    }

    public override bool OnClick(int idButton, object param)
    {
        switch(idButton)
        {
            case 100:
                // Empty text is refused with a fail sound, and returning false leaves the click
                // unhandled.
                if (string.IsNullOrEmpty(strMsg)) {
                    csSimpleSpotSound.Create("ButtonFail", Vector3.zero);
                    return false;
                }
                csGame.theGame.ShowWait(true);
                // The wait overlay stays up until this callback runs; v == 0 means the payment
                // succeeded.
                csGame.theGame.UseGold(100, delegate(int v) {
                        csGame.theGame.ShowWait(false);
                        // The dialog closes before the outcome is checked, so it closes on failure
                        // too.
                        Close();
                        if (v == 0) {
                            // The news payload is a '/'-joined string: text type id, sender RID,
                            // sender name, then the message.
                            csGame.theGame.SendNews(csGame.my.idTeam == 0, 0xffffff,
                                (int)csText.Type.NEWS_FREE + "/" 
                                + csGame.my.RID + "/" + csGame.my.Name + "/" + strMsg, true);
                        } else {
                            csSimpleSpotSound.Create("ButtonFail", Vector3.zero);
                            csGame.theGame.OnShortageOfResource(false);
                        }
                    });
                return true;
        }
        return base.OnClick(idButton, param);
    }
}
