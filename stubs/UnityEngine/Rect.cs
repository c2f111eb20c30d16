// Stand-in for Unity's UnityEngine.Rect: an axis-aligned rectangle.
namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }
		public Rect(Vector2 _position, Vector2 _size) { x = _position.x; y = _position.y; width = _size.x; height = _size.y; }

		public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
		public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
		public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } set { x = value.x - width / 2f; y = value.y - height / 2f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }
		public float xMin { get { return Mathf.Min(x, x + width); } set { float xm = xMax; x = value; width = xm - x; } }
		public float yMin { get { return Mathf.Min(y, y + height); } set { float ym = yMax; y = value; height = ym - y; } }
		public float xMax { get { return Mathf.Max(x, x + width); } set { width = value - x; } }
		public float yMax { get { return Mathf.Max(y, y + height); } set { height = value - y; } }

		public bool Contains(Vector2 _point) { return _point.x >= xMin && _point.x < xMax && _point.y >= yMin && _point.y < yMax; }
		public bool Contains(Vector3 _point) { return Contains((Vector2)_point); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}
}
