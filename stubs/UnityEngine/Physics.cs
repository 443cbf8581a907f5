// Stand-in for Unity's 2D physics queries and the orthographic camera (UnityEngine): colliders
// that contain points, Physics2D.RaycastAll with a zero direction, and the screen/world maths.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 Center
        {
            get
            {
                var scale = transform.lossyScale;
                return transform.position + new Vector3(offset.x * scale.x, offset.y * scale.y);
            }
        }

        internal virtual bool Contains(Vector2 point) => false;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool Contains(Vector2 point)
        {
            var scale = transform.lossyScale;
            var r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            return (point - Center).magnitude <= r;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override bool Contains(Vector2 point)
        {
            var scale = transform.lossyScale;
            var d = point - Center;
            return Mathf.Abs(d.x) <= size.x * Mathf.Abs(scale.x) / 2f && Mathf.Abs(d.y) <= size.y * Mathf.Abs(scale.y) / 2f;
        }
    }

    public struct RaycastHit2D
    {
        /// <summary>
        /// Only the collider is set here; Unity's hit also reports point, normal and distance,
        /// which this stub does not have.
        /// </summary>
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// With a zero direction this returns every enabled collider that contains the origin.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            // The direction argument is never read, so a non-zero direction also yields only the
            // colliders that contain origin, where Unity casts a ray along it.
            var hits = new List<RaycastHit2D>();
            foreach (var collider in Engine.LiveComponents().OfType<Collider2D>())
            {
                if (collider.isActiveAndEnabled && collider.Contains(origin)) hits.Add(new RaycastHit2D { collider = collider });
            }
            return hits.ToArray();
        }
    }

    /// <summary>
    /// An orthographic camera: orthographicSize is half the visible height in world units.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }

        private float UnitsPerPixel => orthographicSize * 2f / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            var p = transform.position;
            return new Vector3(p.x + (point.x - Screen.width / 2f) * UnitsPerPixel, p.y + (point.y - Screen.height / 2f) * UnitsPerPixel, p.z + point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            var p = transform.position;
            return new Vector3((point.x - p.x) / UnitsPerPixel + Screen.width / 2f, (point.y - p.y) / UnitsPerPixel + Screen.height / 2f, point.z - p.z);
        }
    }
}
