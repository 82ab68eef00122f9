/*
 * Every timeout seconds, moves the object to its starting local position plus a random offset
 * between min and max.
 */
using UnityEngine;

public class PositionRandomizer : MonoBehaviour {

    Transform _tr;
    /// <summary>
    /// The timer starts at zero, so the first move happens on the first frame.
    /// </summary>
    float timer;

    public float timeout = 1.0f;
    public Vector3 min = Vector3.zero;
    public Vector3 max = Vector3.zero;

    Vector3 initPos = Vector3.zero;

	// Use this for initialization
	void Start ()
	{
		_tr = gameObject.transform;
        initPos = _tr.localPosition;
	}

	// Update is called once per frame
	void Update ()
	{
        timer -=  Time.deltaTime;

        if (timer <= 0.0f)
        {
            timer = timeout;
            _tr.localPosition = initPos + Util.RandomVector(min, max);
        }
	}
}
