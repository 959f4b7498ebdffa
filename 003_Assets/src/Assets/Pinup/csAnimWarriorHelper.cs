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
        if (obj.GetCurrentAnimatorStateInfo(0).nameHash == walkStateHash)
            obj.speed = v;
    }

    public bool IsAttack()
    {
        return obj.GetBool(stOnAttack);
    }

    public void OnDamage()
    {
        obj.SetTrigger(stOnDamage);
    }

    public void Attack(bool bOn)
    {
        if (bOn)
            obj.SetTrigger(stOnAttack);
        else
            obj.ResetTrigger(stOnAttack);
    }
}
