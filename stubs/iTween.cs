// Stand-in for iTween, the tweening library: MoveTo (to a position or along a path of points, over
// a time or at a speed, after a delay, eased linearly or smoothly, once or looping, optionally
// facing along the path), AudioTo (fades an AudioSource's volume and pitch) and Stop. A tween is
// this component on the target: each frame it moves the target by Time.deltaTime and, on
// arrival, calls oncomplete by SendMessage on oncompletetarget (default the target itself) with
// oncompleteparams, then removes itself, unless it loops (then it starts over after each call).
// A path is followed point to point in straight lines. When a move starts, an earlier move on the
// same object stops; tweens of different kinds run together.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	enum Kind { None, Move, Audio }

	Kind kind;
	bool moving, stopped, loop, linear, orientToPath;
	float delay, duration = 1f, speed, elapsed;

	Vector3[] given;
	Vector3[] points;
	float[] lengths;
	float total;

	AudioSource source;
	float fromVolume, fromPitch, toVolume, toPitch;

	string onComplete;
	GameObject onCompleteTarget;
	object onCompleteParams;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		if (args.Length % 2 != 0)
		{
			Debug.LogError("iTween.Hash needs name and value pairs.");
			return h;
		}
		for (int i = 0; i < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Dictionary<string, object> a = Clean(args);
		Vector3[] pts = null;
		if (a.ContainsKey("path")) pts = Points(a["path"]);
		else if (a.ContainsKey("position")) pts = Points(new object[] { a["position"] });
		if (pts == null || pts.Length == 0)
		{
			Debug.LogError("iTween.MoveTo needs a position or a path.");
			return;
		}
		iTween t = target.AddComponent<iTween>();
		t.kind = Kind.Move;
		t.given = pts;
		t.orientToPath = a.ContainsKey("orienttopath") && Convert.ToBoolean(a["orienttopath"]);
		t.Common(a);
	}

	public static void AudioTo(GameObject target, float volume, float pitch, float time)
	{
		iTween t = target.AddComponent<iTween>();
		t.kind = Kind.Audio;
		t.toVolume = volume;
		t.toPitch = pitch;
		t.duration = time;
		t.linear = true;
	}

	/// <summary>Stops every tween on the object.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.Finish();
	}

	static Dictionary<string, object> Clean(Hashtable args)
	{
		Dictionary<string, object> a = new Dictionary<string, object>();
		foreach (DictionaryEntry e in args) a[e.Key.ToString().ToLowerInvariant()] = e.Value;
		return a;
	}

	static Vector3[] Points(object o)
	{
		IList list = o as IList;
		if (list == null) return null;
		Vector3[] r = new Vector3[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] is Vector3) r[i] = (Vector3)list[i];
			else if (list[i] is Transform) r[i] = ((Transform)list[i]).position;
			else return null;
		}
		return r;
	}

	void Common(Dictionary<string, object> a)
	{
		if (a.ContainsKey("time")) duration = Convert.ToSingle(a["time"]);
		if (a.ContainsKey("speed")) speed = Convert.ToSingle(a["speed"]);
		if (a.ContainsKey("delay")) delay = Convert.ToSingle(a["delay"]);
		linear = a.ContainsKey("easetype") && a["easetype"].ToString().ToLowerInvariant() == "linear";
		loop = a.ContainsKey("looptype") && a["looptype"].ToString().ToLowerInvariant() == "loop";
		if (a.ContainsKey("oncomplete")) onComplete = a["oncomplete"].ToString();
		if (a.ContainsKey("oncompletetarget")) onCompleteTarget = a["oncompletetarget"] as GameObject;
		if (a.ContainsKey("oncompleteparams")) onCompleteParams = a["oncompleteparams"];
	}

	void Update()
	{
		if (stopped) return;
		if (kind == Kind.None) { Finish(); return; }
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			return;
		}
		if (!moving && !Begin()) return;
		elapsed += Time.deltaTime;
		float pct = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		Apply(linear ? pct : pct * pct * (3f - 2f * pct));
		if (pct < 1f) return;
		if (loop)
		{
			elapsed = duration > 0f ? elapsed - duration : 0f;
			SendComplete();
			return;
		}
		Finish();
		SendComplete();
	}

	bool Begin()
	{
		moving = true;
		if (kind == Kind.Audio)
		{
			source = GetComponent<AudioSource>();
			if (source == null)
			{
				Debug.LogWarning("iTween.AudioTo: " + name + " has no AudioSource.");
				Finish();
				return false;
			}
			fromVolume = source.volume;
			fromPitch = source.pitch;
			return true;
		}
		foreach (iTween other in GetComponents<iTween>())
			if (other != this && other.kind == Kind.Move && other.moving && !other.stopped) other.Finish();
		List<Vector3> p = new List<Vector3>();
		p.Add(transform.position);
		foreach (Vector3 v in given) if (v != p[p.Count - 1]) p.Add(v);
		points = p.ToArray();
		lengths = new float[points.Length];
		total = 0f;
		for (int i = 1; i < points.Length; i++)
		{
			lengths[i] = Vector3.Distance(points[i - 1], points[i]);
			total += lengths[i];
		}
		if (speed > 0f) duration = total / speed;
		return true;
	}

	void Apply(float t)
	{
		if (kind == Kind.Audio)
		{
			source.volume = fromVolume + (toVolume - fromVolume) * t;
			source.pitch = fromPitch + (toPitch - fromPitch) * t;
			return;
		}
		if (points.Length == 1 || total <= 0f)
		{
			transform.position = points[points.Length - 1];
			return;
		}
		float d = t * total;
		int i = 1;
		while (i < points.Length - 1 && d > lengths[i]) { d -= lengths[i]; i++; }
		Vector3 dir = points[i] - points[i - 1];
		Vector3 pos = points[i - 1] + dir * Mathf.Clamp01(d / lengths[i]);
		transform.position = pos;
		if (orientToPath && dir.sqrMagnitude > 0f) transform.LookAt(pos + dir);
	}

	void SendComplete()
	{
		if (string.IsNullOrEmpty(onComplete)) return;
		GameObject target = onCompleteTarget != null ? onCompleteTarget : gameObject;
		if (target != null) target.SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
	}

	void Finish()
	{
		stopped = true;
		enabled = false;
		Destroy(this);
	}
}
