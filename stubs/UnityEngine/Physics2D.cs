// Stand-in for the Unity engine (UnityEngine): 2D physics. Bodies move by their velocity each fixed
// step, and a circle collider that comes to touch a box collider calls OnCollisionEnter2D on both sides.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool freezeRotation;
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		internal Vector2 Center => (Vector2)transform.position + new Vector2(offset.x * transform.localScale.x, offset.y * transform.localScale.y);
	}

	public class CircleCollider2D : Collider2D { public float radius = 0.5f; }
	public class BoxCollider2D : Collider2D { public Vector2 size = new Vector2(1, 1); }

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
	}

	public static class Physics2D
	{
		internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

		internal static void Step()
		{
			foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
				body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
			var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
			// Unlike Unity, only circle-against-box pairs are tested, no Rigidbody2D is needed,
			// bodies are not pushed apart, rotation is ignored, and only OnCollisionEnter2D is
			// sent, never Stay or Exit.
			foreach (var circle in colliders.OfType<CircleCollider2D>())
				foreach (var box in colliders.OfType<BoxCollider2D>().Where(b => b.gameObject != circle.gameObject))
				{
					bool touching = Touching(circle, box);
					if (!touching) { contacts.Remove((circle, box)); continue; }
					if (!contacts.Add((circle, box))) continue;
					foreach (var c in circle.GetComponents<MonoBehaviour>().ToList())
						Engine.Call(c, "OnCollisionEnter2D", new Collision2D { collider = box });
					foreach (var c in box.GetComponents<MonoBehaviour>().ToList())
						Engine.Call(c, "OnCollisionEnter2D", new Collision2D { collider = circle });
				}
		}

		static bool Touching(CircleCollider2D circle, BoxCollider2D box)
		{
			Vector2 c = circle.Center, b = box.Center;
			float hx = box.size.x * box.transform.localScale.x / 2, hy = box.size.y * box.transform.localScale.y / 2;
			float nx = Mathf.Clamp(c.x, b.x - hx, b.x + hx), ny = Mathf.Clamp(c.y, b.y - hy, b.y + hy);
			float r = circle.radius * Mathf.Abs(circle.transform.localScale.x);
			return (c.x - nx) * (c.x - nx) + (c.y - ny) * (c.y - ny) <= r * r;
		}
	}
}
