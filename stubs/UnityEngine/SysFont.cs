// Stand-in for the SysFont plug-in (outside code: text drawn with the device's system font): SysFontText and SysFont.
using UnityEngine;

public static class SysFont {
    public enum Alignment { Left = 0, Center = 1, Right = 2 }
}

// Keeps the text and its settings; Update measures it in texture pixels with plain metrics (no texture is made).
public class SysFontText : MonoBehaviour {
    public enum PivotAlignment { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] string _text = "";
    [SerializeField] int _fontSize = 16;
    [SerializeField] bool _isMultiLine = true;
    [SerializeField] int _maxWidthPixels = 2048, _maxHeightPixels = 2048;
    [SerializeField] Color _fontColor = Color.white;
    [SerializeField] SysFont.Alignment _alignment;
    [SerializeField] PivotAlignment _pivot = PivotAlignment.Center;
    [SerializeField] Vector2 _scaler = Vector2.one;
    [SerializeField] Vector2 _size;
    [SerializeField] bool _updated;

    public string Text { get { return _text; } set { if (_text != value) { _text = value ?? ""; _updated = false; } } }
    public int MaxWidthPixels { get { return _maxWidthPixels; } set { _maxWidthPixels = value; _updated = false; } }
    public int MaxHeightPixels { get { return _maxHeightPixels; } set { _maxHeightPixels = value; _updated = false; } }
    public Color FontColor { get { return _fontColor; } set { _fontColor = value; } }
    public SysFont.Alignment Alignment { get { return _alignment; } set { _alignment = value; } }
    public PivotAlignment Pivot { get { return _pivot; } set { _pivot = value; } }
    // World units per texture pixel.
    public Vector2 sysFontScaler { get { return _scaler; } }
    public float TextWidthPixels { get { return _size.x; } }

    public void SetRescaler(float x, float y) { _scaler = new Vector2(x, y); }
    // A box in world units (0 keeps the current limit).
    public void SetMaxWidth(float width, float height) {
        float sx = _scaler.x * transform.lossyScale.x, sy = _scaler.y * transform.lossyScale.y;
        if (width > 0f && sx != 0f) MaxWidthPixels = (int)(width / sx);
        if (height > 0f && sy != 0f) MaxHeightPixels = (int)(height / sy);
    }
    public Vector2 getPixelSize() { return _size; }
    public bool IsUpdated() { return _updated; }

    public void Update() {
        if (_updated) return;
        Vector2 s = TextMetrics.Size(_text, _fontSize, _isMultiLine ? _maxWidthPixels : 0);
        _size = new Vector2(Mathf.Min(s.x, _maxWidthPixels), Mathf.Min(s.y, _maxHeightPixels));
        _updated = true;
    }
}
