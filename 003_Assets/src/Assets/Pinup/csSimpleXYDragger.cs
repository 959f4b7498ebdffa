/*
 * Scrolls this transform's local position by touch drags on one collider, with inertia and
 * clamping to scrollLimit. UpdateTouch raycasts each touch against col's layer and passes begin,
 * move and end to handlers that keep the start and current points in local space. Update turns the
 * drag into a step _dv, or decays _dv once released, masks it to the enabled axes and adds it
 * within the limits.
 */
using UnityEngine;

public class csSimpleXYDragger : MonoBehaviour
{
	public Collider col;
	public Camera cam;
	
	public float dampTime = 0.5f;
	
	[HideInInspector]
	public Rect scrollLimit = new Rect(0, 0, 1, 1);
	
	public bool bScrollX = false;
	public bool bScrollY = false;

    Vector3 _anchor; // 입력 시작점
    Vector3 _dv = Vector3.zero;
    Vector3 _dst;
    bool bDragging = false;

    int layerMask;

    void Start()
    {
        if (cam == null) cam = Camera.main;
        layerMask = 1 << col.gameObject.layer;
    }

    public void UpdateScrollRect(float x, float y, float w, float h)
    {
        // These are the limits for content of size w×h at x,y in a unit view. For example, w 3 at
        // x 0 gives xMin -2 and width 2, so x ranges -2 to 0; a size of 1 or less cannot scroll.
        scrollLimit.Set(w > 1 ? -w + x +1 : x, h > 1 ? -h + y + 1 : y, w > 1 ? w - 1 : 0, h > 1 ? h - 1 : 0);
        ScrollLeftTop();
    }

    public void ScrollLeftTop()
    {
        transform.localPosition = new Vector2(scrollLimit.xMax, scrollLimit.yMin);
    }

    public void ScrollPage(int dPage)
    {
        transform.localPosition = transform.localPosition + Vector3.right * dPage;
    }

    public void SmoothScroll(int dPage)
    {
        _dv = _dv + Vector3.one * dPage * Time.deltaTime;
    }

	public bool isDragging()
	{
		// The view still counts as dragging while coasting more than 1 unit per frame.
		return bDragging || _dv.sqrMagnitude > 1;
	}

	void Update()
	{
		UpdateTouch();

		if(bDragging)
		{
			// _dv is reset so SmoothDamp computes its velocity afresh from _anchor toward _dst;
			// that velocity becomes this frame's step.
			_dv = Vector3.zero;
			_anchor = Vector3.SmoothDamp(_anchor, _dst, ref _dv, 0.5f);
		}
		else
		{
			// After release the step shrinks by dampTime × deltaTime of itself each frame;
			// dampTime 0.5 at 60 fps keeps about 99.2%.
			_dv = Vector3.Lerp(_dv, Vector3.zero, Time.deltaTime * dampTime); // Arbit
		}
		
		Vector3 dp = _dv;
		
		if(!bScrollX)
			dp.x = 0;
		
		if(!bScrollY)
			dp.y = 0;
		
		dp.z = 0;
		
		Vector3 tp = transform.localPosition;
		
		tp = tp + dp;
		
		tp.x = Mathf.Clamp(tp.x, scrollLimit.xMin, scrollLimit.xMax);
		tp.y = Mathf.Clamp(tp.y, scrollLimit.yMin, scrollLimit.yMax);
		
		transform.localPosition = tp;
	}

    void UpdateTouch()
    {
        RaycastHit hit;
        foreach (Touch touch in Input.touches)
        {
            Ray ray = cam.ScreenPointToRay(touch.position);
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
            {
                // The mask narrows the cast, but another collider on the same layer hit first
                // makes the touch be ignored.
                if(hit.collider == col)
                {
                    if (touch.phase == TouchPhase.Began)
                        OnBegin(hit.point);
                    if (touch.phase == TouchPhase.Moved)
                        OnDrag(hit.point);
                    if (touch.phase == TouchPhase.Ended)
                        OnEnd();
                }
            }
        }
    }

    void OnBegin(Vector3 position)
    {
        // Start and target begin at the same point, so a drag produces no motion until the finger
        // moves.
        _dst = _anchor = transform.InverseTransformPoint(position); // 월드 -> 로컬로 변환
        bDragging = true;
        _dv = Vector3.zero;
    }

    void OnDrag(Vector3 position)
    {
        _dst = transform.InverseTransformPoint(position);
    }

    void OnEnd()
    {
        bDragging = false;
    }
}
