/*
 * Message log dialog that keeps help texts and team chat lines and shows one at a time, with a
 * title giving the room and the position as index of count. addHelp and OnTextIncomming append
 * entries and mark the view dirty, so Update redraws it once. The send button toggles typing: the
 * first press opens the touch keyboard, and the next press or the keyboard finishing sends the
 * trimmed text as a NetText event. The panel slides between its original spot and a lowered one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class csMsg
{
    public string strFID;
    public string strName;
    public string strMessage;
    public csMsg(string FID, string Name, string Msg)
    {
        strFID = FID;
        strName = Name;
        strMessage = Msg;
    }
}
public class csMsgLogDialog : csDialog {
    enum BTN { BTN_MAXIM, BTN_BACKWARD, BTN_FORWARD, BTN_SEND }

    public GUISkin skin;
    public static csMsgLogDialog theLog;
    public Texture texNoise;
    public csMsText msFrom;
    public Transform inputBox;
    public Transform tIcon;
    public csSimpleColorLerp incomming;
    string strChat = string.Empty;


    protected static string strDialogPrefab = "UI/pfMCDialog_MsgLog";
    public static csMsgLogDialog Create(MonoBehaviour root)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab), new Vector3(1000, 0, -2), Quaternion.identity);
        csMsgLogDialog dialog = go.GetComponent<csMsgLogDialog>();
        dialog.root = root;
        theLog = dialog;
        return dialog;
    }

    bool bTyping;
	public List<csMsg> msgs = new List<csMsg>();
	public override void Start () {
    }

    int nIndex = 0;
    bool bMaximized = false;
    Vector3 orgPosition = Vector3.zero;
    Vector3 downPosition;
    private void LateUpdate()
    {
        // The first LateUpdate records the placed position as the maximized spot and a spot four
        // scaled units lower as the minimized one.
        if (orgPosition == Vector3.zero)
        {
            orgPosition = transform.position;
            downPosition = transform.position + Vector3.down * 4 * transform.localScale.y;
        }
        transform.position = Vector3.Lerp(transform.position, bMaximized ? orgPosition : downPosition, Time.deltaTime * 5);
    }
    bool bDirty = true;
    public void Update()
    {
        if (bDirty)
        {
            bDirty = false;
            // With three messages and nIndex 1 the title gets 2 and 3; an empty log shows 0 of 0.
            msTitle.UpdateText(string.Format(csText.get(csText.Type.ARENA_MSGLOG), csGame.Server_RoomID, msgs.Count > 0 ? nIndex + 1 : 0, msgs.Count), 0, 0);
            if (nIndex < msgs.Count)
            {
                loadMsg(msgs[nIndex]);
            }
        }
        if (nIndex == msgs.Count - 1 && bMaximized) incomming.tAutoFlash = 0;
    }
    void loadMsg(csMsg msg)
    {
        tIcon.gameObject.SetActive(true);
        msFrom.gameObject.SetActive(true);
        msMsg.gameObject.SetActive(true);

		tIcon.renderer.material.mainTexture = texNoise;
        // The picture loads asynchronously, so the callback applies it only if the message now
        // shown still has the same FID; otherwise the noise texture stays.
        if (msg.strFID != null) csGame.theGame.LoadPicture(msg.strFID, (fid, texture) => { 
            if (fid == msgs[nIndex].strFID) 
                tIcon.renderer.material.mainTexture = texture; 
        });

        msFrom.UpdateText(msg.strName, 0, 0);
        msMsg.UpdateText(msg.strMessage, 0, 0);
    }
    public void addHelp(csText.Type help, int Character = 0)
    {
        if (help == csText.Type.TRN_SAFEANDSOUND0)
        {
            // This type is swapped for a random tutorial hint from HELP0 to HELP5 inclusive,
            // because the upper bound of integer Random.Range is exclusive.
            help = (csText.Type)Random.Range((int)csText.Type.TUTORIAL_HELP0, (int)csText.Type.TUTORIAL_HELP5 + 1);
        }
        // Help text is split on '/' into a speaker name and a body whose placeholders 0, 1 and 2
        // take the fancy name, the name and the room id.
        string[] str = csText.get(help).Split('/');
        csMsg msg = new csMsg("N:" + Character, str[0], string.Format(str[1], csGame.my.strFancyName, csGame.my.Name, csGame.Server_RoomID));
        msgs.Add(msg);
        // Follows the new entry only when the reader was on what was the last one: once the add
        // makes 5 entries, nIndex 3 moves to 4 while nIndex 1 stays.
        if (nIndex >= msgs.Count - 2)
            nIndex = msgs.Count - 1;

        bMaximized = true;
        bDirty = true;

    }

    public void OnTextIncomming(int rid, byte[] raw)
    {
        csUnitBase unit = csArena.theArena.GetUnit(rid);
        if (unit == null)
        {
            Debug.LogWarning("OnTextIncomming unknown(rid=" + rid + ")");
            return;
        }

        if (unit.player.idTeam == csGame.my.idTeam)
        {
            incomming.tAutoFlash = 1.0f;
            msgs.Add(new csMsg(unit.player.URL, unit.player.Name, System.Text.Encoding.UTF8.GetString(raw)));
            if (nIndex >= msgs.Count - 2)
                nIndex = msgs.Count - 1;
            bDirty = true;
        }
    }

    
    TouchScreenKeyboard keyboard;
	void OnGUI () {

        if (!bTyping) return;

        csMobileHelper.SetGUIMatrix();

		GUI.skin = skin;

        // The input box's world bounds are projected to the screen and mapped back through the GUI
        // matrix. y is flipped against the default screen height because GUI coordinates start at
        // the top.
        Rect rect = new Rect();
        Vector3 p0 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.min));
        Vector3 p1 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.max));
        rect.width = p1.x - p0.x - 20; // 10은 좌우 여분.
        rect.height = p1.y - p0.y;
        rect.x = p0.x + 10;
        rect.y = (csMobileHelper.DefaultScreenHeight - p0.y) - rect.height;
        
        GUIStyle style = GUI.skin.GetStyle("TextField");
        style.alignment = TextAnchor.MiddleLeft;

        if (keyboard != null) {
            // Mirrors the keyboard text each frame, trimmed and cut to at most 64 UTF-8 bytes.
            strChat = makeShort(keyboard.text.Trim(),64);

            // Cancelling empties the text first, so the send path posts nothing and only ends
            // typing.
            if (keyboard.wasCanceled) {
                strChat = string.Empty;
                OnClick((int)BTN.BTN_SEND, null);                
            } else if (keyboard.done) {
                OnClick((int)BTN.BTN_SEND, null);
            }
            
        }

	}

    /// <summary>
    /// Returns the longest prefix of whole chars whose UTF-8 form fits in nBytes: for 64 bytes, 30
    /// three-byte characters are cut to 21. An empty input is returned unchanged.
    /// </summary>
    string makeShort(string raw, int nBytes) {
        char[] chars = raw.ToCharArray();
        for (int i = chars.Length; i > 0; i--) {
            if (Encoding.UTF8.GetBytes(chars,0,i).Length <= nBytes) {
                return new string(chars,0,i);
            }                                
        }
        return raw;
    }

    public void CloseKeyboard() {
        if (keyboard != null && keyboard.active) {
            keyboard.active = false;
            keyboard = null;
        }
        strChat = string.Empty;
        bTyping = false;
    }

    void DoAction() {

        if (bTyping) {
            strChat = strChat.Trim();
            if (strChat.Length > 0) {
                csGame.net.Talk(0, csGame.my.RID, (byte)csNetEventHelper.NetEvent.NetText, System.Text.Encoding.UTF8.GetBytes(strChat), true);
            }
            bTyping = false;                        
        } else {            
            bTyping = true;
            strChat = string.Empty;
            keyboard = TouchScreenKeyboard.Open(strChat);            
        }
    }

    public override bool OnClick(int idButton, object param)
    {
        switch (idButton)
        {
            case (int)BTN.BTN_MAXIM:
                bMaximized = !bMaximized;
                break;
            case (int)BTN.BTN_BACKWARD:
                if (nIndex > 0)
                {
                    nIndex--;
                    bDirty = true;
                }
                else return false;
                break;
            case (int)BTN.BTN_FORWARD:
                if (nIndex < msgs.Count - 1)
                {
                    nIndex++;
                    bDirty = true;
                }
                else return false;
                break;
            case (int)BTN.BTN_SEND:
                DoAction();
                break;
            default:
                break;
        }
        return true;
    }
}
