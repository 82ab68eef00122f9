// Stand-ins for Unity's built-in components and assets that the game touches: Renderer, Material,
// Texture, Collider/BoxCollider with Physics.Raycast, Camera (projection between world and
// screen), Light, Animation, AudioSource, AudioListener, ParticleEmitter and Rigidbody. Nothing is
// drawn or played; each keeps the state the game sets and reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material(string name) { this.name = name; }
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			foreach (var kv in source.offsets) offsets[kv.Key] = kv.Value;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool ownMaterial;

		/// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				// The copy keeps the shared material's name here, while Unity names the instance
				// it makes with " (Instance)" added.
				if (!ownMaterial && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); ownMaterial = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = false; }
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		/// <summary>
		/// Only BoxCollider overrides this, so in this stub no other collider can be hit by
		/// Physics.Raycast, unlike Unity, which tests every collider type.
		/// </summary>
		internal virtual bool Raycast(Ray ray, float maxDistance, out float distance) { distance = 0; return false; }
	}

	/// <summary>A box of size around center in the object's local space.</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Raycast(Ray ray, float maxDistance, out float distance)
		{
			distance = 0f;
			Transform t = transform;
			Quaternion inv = Quaternion.Inverse(t.rotation);
			Vector3 s = t.lossyScale;
			Vector3 half = new Vector3(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f, Math.Abs(size.z * s.z) / 2f);
			Vector3 c = t.position + t.rotation * Vector3.Scale(center, s);
			Vector3 o = inv * (ray.origin - c);
			Vector3 d = inv * ray.direction;
			// Starting tmin at 0 makes a ray whose origin is inside the box hit it at distance 0,
			// while Unity's raycasts do not detect colliders the ray starts inside.
			float tmin = 0f, tmax = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : (i == 1 ? o.y : o.z);
				float di = i == 0 ? d.x : (i == 1 ? d.y : d.z);
				float hi = i == 0 ? half.x : (i == 1 ? half.y : half.z);
				if (Math.Abs(di) < 1e-9f)
				{
					if (oi < -hi || oi > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			distance = tmin;
			return true;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		Vector3 dir;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
		public Vector3 GetPoint(float distance) { return origin + dir * distance; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct LayerMask
	{
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m.mask = i; return m; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		/// <summary>The nearest enabled collider of an active object on a layer of the mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			float best = distance;
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.active || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component c in go.components)
				{
					Collider col = c as Collider;
					float d;
					if (col == null || col.destroyed || !col.enabled || !col.Raycast(ray, best, out d)) continue;
					if (!found || d < best)
					{
						found = true;
						best = d;
						hitInfo.collider = col;
						hitInfo.distance = d;
						hitInfo.point = ray.GetPoint(d);
					}
				}
			}
			return found;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return Raycast(new Ray(start, end - start), out hitInfo, Vector3.Distance(start, end), layerMask);
		}
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>A perspective (or orthographic) camera that projects between world and screen.</summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float farClipPlane = 1000f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects())
					if (go.active && go.tag == "MainCamera") { Camera c = go.GetComponent<Camera>(); if (c != null) return c; }
				return null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		float Aspect { get { return (float)Screen.width / Screen.height; } }
		float HalfHeight(float dist) { return orthographic ? orthographicSize : dist * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); }

		/// <summary>x and y in pixels from the bottom left, z the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeight(v.z), hw = hh * Aspect;
			if (hh == 0f) return new Vector3(0, 0, v.z);
			return new Vector3((v.x / hw + 1f) / 2f * Screen.width, (v.y / hh + 1f) / 2f * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight(position.z), hw = hh * Aspect;
			Vector3 v = new Vector3((position.x / Screen.width * 2f - 1f) * hw, (position.y / Screen.height * 2f - 1f) * hh, position.z);
			return transform.position + transform.rotation * v;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 p = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
				return new Ray(p, transform.forward);
			}
			return new Ray(transform.position, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
		}
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightShadows shadows = LightShadows.Soft;
	}

	/// <summary>Keeps which clip plays; clips have no length here, so one plays until stopped.</summary>
	public class Animation : Behaviour
	{
		public string clip = string.Empty;
		string playing;

		public bool isPlaying { get { return playing != null; } }
		public bool Play() { playing = clip ?? string.Empty; return true; }
		/// <summary>
		/// This stub accepts any name and returns true, while Unity's Animation returns false when
		/// it has no clip of that name.
		/// </summary>
		public bool Play(string animation) { playing = animation; return true; }
		public void Stop() { playing = null; }
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public float pitch = 1f;
		bool playing;

		/// <summary>
		/// This stays true until Stop is called, while Unity's AudioSource stops playing by itself
		/// when its clip ends.
		/// </summary>
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}

	public class AudioListener : Behaviour
	{
		static float masterVolume = 1f;
		public static float volume { get { return masterVolume; } set { masterVolume = Mathf.Clamp01(value); } }
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public bool enabled = true;
	}

	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}
}
