/*
 * Rotates this object around the vertical axis when the user swipes across a given collider, then
 * lets the spin coast and slow down. UpdateTouch turns touches into begin, drag and end calls;
 * Update converts the tracked horizontal velocity into a rotation each frame.
 */
using UnityEngine;

public class csSimpleDragger : MonoBehaviour
{
    public Collider col;
    public Camera cam;

    private Vector3 _anchor;
    private Vector3 _dv;
    private Vector3 _dst;
    private bool bDragging;
    public bool isCCW;
    public float radius = 1f;
    public float dampTime = 0.5f;
    int layerMask = -1;

    void Start () {
        // Raycasts only consider the collider's own layer.
        layerMask = 1 << col.gameObject.layer;
    }

    public bool isDragging()
    {
        // Stays true after release while the coasting velocity is still nonzero.
        return bDragging || (Mathf.Abs(_dv.x) != 0);
    }
	
	// Update is called once per frame
    void Update()
    {
        UpdateTouch();
        if (bDragging) {
            _dv = Vector3.zero;
            // SmoothDamp writes the anchor's velocity toward the touch point into _dv, and that
            // velocity drives the rotation.
            _anchor = Vector3.SmoothDamp(_anchor, _dst, ref _dv, 3.5f);
            // isCCW records the sign of the horizontal drag velocity.
            isCCW = _dv.x > 0;
        } else {
            _dv = Vector3.Lerp(_dv, Vector3.zero, Time.deltaTime * dampTime);
            // Velocity that has slowed to 0.5 or less stops outright, so the spin does not creep
            // on forever.
            if (Mathf.Abs(_dv.x) <= 0.5f) _dv = Vector3.zero;
        }

        // The rotation is applied per frame and not scaled by deltaTime; with _dv.x = 2 and radius
        // 1, the object turns about 114.6 degrees in that frame.
        transform.Rotate(Vector3.down, _dv.x / radius * Mathf.Rad2Deg);
    }

    void UpdateTouch()
    {
        RaycastHit hit;
        Ray ray;
        foreach(Touch touch in Input.touches) {
            ray = cam.ScreenPointToRay(touch.position);
            // The end check comes before the UI filter, so lifting a finger over UI still stops
            // the drag.
            if (touch.phase == TouchPhase.Ended) OnEnd();
            if (csMobileHelper.IsThereStaticUI(touch.position)) continue;


            if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask)) {
                if (hit.collider == col) {
                    if (touch.phase == TouchPhase.Began) {
                        OnBegin(touch.position);
                    }
                    if (touch.phase == TouchPhase.Moved) {
                        OnDrag(touch.position);
                    }
                    if (touch.phase == TouchPhase.Ended) {
                        OnEnd();
                    }
                }
            }
        }
    }

    void OnBegin(Vector3 position)
    {
        // Setting anchor and target to the same point keeps the first frame free of any jump.
        _dst = _anchor = position;
        bDragging = true;
        _dv = Vector3.zero;
    }

    void OnDrag(Vector3 position)
    {
        _dst = position;
    }

    void OnEnd()
    {
        bDragging = false;
    }
}
