using UnityEngine;

public class csAnimHelper
{
    protected Animator obj;

    protected int stbAlive;

    protected int stVMove, stHMove;

    public virtual void Initialize( Animator animator)
    {
        obj = animator;

        stbAlive = Animator.StringToHash("bAlive");

        stVMove = Animator.StringToHash("VMove");
        stHMove = Animator.StringToHash("HMove");
    }

    public void Pause( bool bPause)
    {
        obj.enabled = !bPause;
    }

    public bool isTag(string tag, int nLayer = 0)
    {
        return obj.GetCurrentAnimatorStateInfo(nLayer).IsTag(tag);
    }
    
    public override string ToString()
    {
        var n = obj.runtimeAnimatorController.ToString();
        int pos = n.IndexOf('(');
        return pos > 0 ? n.Substring(0,pos) : n;
    }

    public virtual void UpdateState(csUnitBase unit)
    {
        obj.SetBool(stbAlive, unit.health_point > 0);
    }

    public virtual void Walk(float V)
    {
        obj.SetFloat(stVMove, V);
    }

    public virtual void Turn(float H)
    {
        obj.SetFloat(stHMove, H);
    }

    public virtual void LookTarget(Transform from, Vector3 target)
    {
        obj.SetLookAtPosition(target + from.position);
    }
}
