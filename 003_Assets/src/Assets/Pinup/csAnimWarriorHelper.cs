/*
 * Extends the animator wrapper with attack and damage triggers and a Walk-state check. WalkSpeed
 * changes playback speed only while base layer 0 is in its Walk state. IsAttack reads the attack
 * trigger as a bool, which stays true until the animator consumes it or Attack(false) resets it.
 */
using UnityEngine;

public class csAnimWarriorHelper : csAnimHelper
{
    protected int stOnAttack;
    protected int stOnDamage;

    protected int walkStateHash;
    protected int backStateHash;

    protected int stTurn;

    public override void Initialize(Animator animator)
    {
        base.Initialize(animator);

        stOnAttack = Animator.StringToHash("OnAttack");
        stOnDamage = Animator.StringToHash("OnDamage");

        walkStateHash = Animator.StringToHash("Base Layer.Walk");

        stTurn = Animator.StringToHash("Turn");
    }

    public void WalkSpeed(float v)
    {
        if (animator.GetCurrentAnimatorStateInfo(0).nameHash == walkStateHash)
            animator.speed = v;
    }

    public bool IsAttack()
    {
        return animator.GetBool(stOnAttack);
    }

    public void OnDamage()
    {
        animator.SetTrigger(stOnDamage);
    }

    public void Attack(bool bOn)
    {
        if (bOn)
            animator.SetTrigger(stOnAttack);
        else
            animator.ResetTrigger(stOnAttack);
    }
}
