/*
 * Relays OnReady2Shoot and OnReady2Run calls unchanged to the csNuker in nk.
 */
using UnityEngine;

public class csAniTrigger : MonoBehaviour
{
    public csNuker nk;
    public void OnReady2Shoot()
    {
        nk.OnReady2Shoot();
    }
    public void OnReady2Run()
    {
        nk.OnReady2Run();
    }
}
