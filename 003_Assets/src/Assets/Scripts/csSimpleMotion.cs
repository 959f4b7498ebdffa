/*
 * Plays a simple local-space animation while bOn is set, either a bouncing jump or a rocking swing
 * around Z. When bOn is off, it eases back to the pose captured in Start.
 */
using UnityEngine;

public class csSimpleMotion : MonoBehaviour
{
    public enum Motion : int {
        Jump = 0,
        SwingZ,
    }
    public Motion motion;
    public bool bOn;
    private Vector3 position;
    private Quaternion rotation;

    void Start()
    {
        position = transform.localPosition;
        rotation = transform.localRotation;
    }

    public void DoIt(bool bOn)
    {
        this.bOn = bOn;
        // Resetting v makes each jump start from rest and each swing start at phase 0.
        v = 0;
    }

    float v = 0;
    void FixedUpdate()
    {
        if (bOn) {
            switch (motion) {
            case Motion.Jump:
                Vector3 p = transform.localPosition;
                p.y += v * Time.deltaTime; 
                v -= 9.8f * Time.deltaTime; 
                if (p.y <= position.y) {
                    // The overshoot is reflected about the rest height and the velocity is
                    // reversed and halved; for example, v = -4 becomes 2.
                    p.y = position.y - p.y + position.y;
                    v = v * -0.5f; 
                    // Weak bounces are lifted to 3 (for example, v = -1 gives 0.5, then 3), so the
                    // jump never settles while on.
                    if (v >= 0 && v <= 1) v = 3;
                }
                transform.localPosition = p;
                break;
            case Motion.SwingZ:
                v += 0.13f;
                // The phase grows by 0.13 each step, so the per-step cos increments add up to a
                // swing of about 11.7 degrees either side.
                transform.Rotate(0, 0, Mathf.Cos(v) * 1.52f);
                break;
            }
        } else {
            // The return to rest covers 5 * deltaTime of the remaining gap each step, so it slows
            // as it nears rest.
            transform.localPosition = Vector3.Lerp(transform.localPosition, position, 5f * Time.deltaTime);
            transform.localRotation = Quaternion.Lerp(transform.localRotation, rotation, 5f * Time.deltaTime);
        }
    }
}
