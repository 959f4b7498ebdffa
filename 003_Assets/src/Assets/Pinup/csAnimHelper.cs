/*
 * Wraps a Unity Animator. Initialize must run first to store it and hash the bAlive, VMove and
 * HMove parameter names, after which the setters write unit state and movement into those
 * parameters. Subclasses extend Initialize with their own hashes.
 */
using UnityEngine;

public class csAnimHelper
{
    protected Animator animator;

    protected int stbAlive;

    protected int stVMove, stHMove;

    public virtual void Initialize( Animator animator)
    {
        this.animator = animator;

        stbAlive = Animator.StringToHash("bAlive");

        stVMove = Animator.StringToHash("VMove");
        stHMove = Animator.StringToHash("HMove");
    }

    public void Pause( bool bPause)
    {
        animator.enabled = !bPause;
    }

    public bool isTag(string tag, int nLayer = 0)
    {
        return animator.GetCurrentAnimatorStateInfo(nLayer).IsTag(tag);
    }
    
    public override string ToString()
    {
        var n = animator.runtimeAnimatorController.ToString();
        // Only the text before the first '(' is kept; with no '(', or one at index 0, the name is
        // returned whole.
        int pos = n.IndexOf('(');
        return pos > 0 ? n.Substring(0,pos) : n;
    }

    public virtual void UpdateState(csUnitBase unit)
    {
        // bAlive follows health, so it turns false as soon as health_point reaches zero or below.
        animator.SetBool(stbAlive, unit.health_point > 0);
    }

    public virtual void Walk(float V)
    {
        animator.SetFloat(stVMove, V);
    }

    public virtual void Turn(float H)
    {
        animator.SetFloat(stHMove, H);
    }

    public virtual void LookTarget(Transform from, Vector3 target)
    {
        // The target is an offset from from.position, not a world point.
        animator.SetLookAtPosition(target + from.position);
    }
}
