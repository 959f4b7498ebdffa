/*
 * Minimap marker bound to one unit by SetUnit, which picks the arrow's shape and color. LateUpdate
 * keeps the marker over the unit and matching its yaw, or holds a fixed overhead pose while
 * bCenterOn is set. Colors refresh each frame, and cloaked enemies hide their arrow. A dead unit
 * deactivates the marker until OnRespawn, and a marker that loses its target destroys itself
 * unless it carries a camera.
 */
using UnityEngine;

public class csMinimapMarker : MonoBehaviour {
    
    public Transform target;
    public Transform arrow;
    public Transform focus;
    csUnitBase unitTarget;

    public void OnRespawn()
    {
        gameObject.SetActive(true);
    }

    bool _bCenterOn;
    public bool bCenterOn
    {
        get
        {
            return _bCenterOn;
        }
        set
        {
            _bCenterOn = value;
            if (camera)
            {
                // Centered mode uses a wider orthographic view: 500, against 200 when following.
                camera.orthographicSize = value ? 500 : 200;
            }
        }
    }
	// Update is called once per frame
    Vector3 org;
	void LateUpdate () {
        if (target)
        {
            if (bCenterOn)
            {
                transform.localPosition = new Vector3(200, 25, 200);
                transform.eulerAngles = new Vector3(90, 0, 0);

            }
            else
            {
                // 위치 x,z
                
                Vector3 p = target.transform.position;
                p.y = transform.position.y;
                transform.position = p;
                
                // 회전 y
                p = transform.eulerAngles;
                p.y = target.transform.eulerAngles.y;
                transform.eulerAngles = p;
            }
            
            // In master server mode, colors show life and team without a local unit: green for
            // team 0, red otherwise, grey when dead.
            if (csGame.bMasterServerMode && unitTarget)
            {
                arrow.renderer.material.color = unitTarget.IsAlive ? unitTarget.idTeam == 0 ? Color.green : Color.red : Color.grey;
            }

            // When a local unit exists, this overrides the colors above: yellow for the local
            // player, green for allies, red for enemies.
            if (unitTarget && csArena.theArena.myUnit)
            {
                if (unitTarget.idTeam == csArena.idMyTeam)
                {
                    arrow.renderer.material.color = unitTarget.RID == csGame.my.RID ? Color.yellow : Color.green;
                }
                else
                {
                    arrow.renderer.material.color = Color.red;
                }
                
                if (unitTarget.IsAlive)
                {
                    // Enemies that are cloaking lose their arrow; allies stay visible while
                    // cloaked.
                    arrow.renderer.enabled = (!unitTarget.IsCloaking || unitTarget.idTeam == csArena.idMyTeam);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (!this.camera) Destroy(gameObject);
        }
        if (focus && focus.gameObject.activeSelf)
        {
            focus.localScale = Vector3.MoveTowards(focus.localScale, Vector3.one * 200, Time.deltaTime * 200);
            float f = focus.localScale.x / 200;
            // Alpha falls as 1 minus f squared, so the ring fades slowly at first. Near full size
            // the scale resets to zero, which restarts the pulse on the next frame.
            focus.renderer.material.SetColor("_TintColor", new Color(1, 1, 1, 1 - f * f));
            if (f > 0.99f) focus.localScale = Vector3.zero;
        }
	}

    public void SetUnit(csUnitBase unit, int idMyTeam)
    {
        target = unit.transform;
        unitTarget = unit;
        // Back-reference so the unit can reach its marker.
        unit.marker = this;

        if (arrow == null) return;

        // Units with zero horse power get a rectangle and minions get a triangle. A minion with
        // zero horse power ends with the triangle because that is assigned last.
        if (unit.HorsePower == 0)
        {
            arrow.GetComponent<MeshFilter>().mesh = CreateMesh(0.1f, -0.1f);
        }
        if (unit.unitTag == csUnitBase.Type.Minion)
        {
            arrow.GetComponent<MeshFilter>().mesh = CreateTriangle(0.1f, -0.1f);
        }

        if (unit.idTeam == idMyTeam)
        {
            arrow.renderer.material.color = Color.green;
            arrow.Translate(Vector3.up * 10, Space.World);
            // The local player's own arrow is yellow, enlarged to 80, and gets the pulsing focus
            // ring.
            if (unit.RID == csGame.my.RID)
            {
                arrow.renderer.material.color = Color.yellow;
                focus.gameObject.SetActive(true);
                arrow.transform.localScale = Vector3.one * 80;
            }
        }
        else
        {
            arrow.renderer.material.color = Color.red;
        }
    }
    private Mesh CreateMesh(float width, float height)
    {
        var m = new Mesh();
        m.name = "ScriptedRectangle";
        m.vertices = new[] { new Vector3(-width, -height, 0.01f), new Vector3(width, -height, 0.01f), new Vector3(width, height, 0.01f), new Vector3(-width, height, 0.01f) };
        m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        m.RecalculateNormals();

        return m;
    }  
    private Mesh CreateTriangle(float width, float height)
    {
        var m = new Mesh();
        m.name = "ScriptedTriangle";
        m.vertices = new[] { new Vector3(-width, -height, 0.01f), new Vector3(width, -height, 0.01f), new Vector3(0, height, 0.01f) };
        m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0.5f) };
        m.triangles = new[] { 0, 1, 2 };
        m.RecalculateNormals();

        return m;
    }
}
