/*
 * Scrolls the main texture, offsetting it by the total elapsed time times each axis speed.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour
{
    public float scrollSpeedX = 0.1f;
    public float scrollSpeedY = 0.1f;
	
	void Update() 
	{
		Vector2 offset = new Vector2(Time.time * scrollSpeedX, Time.time * scrollSpeedY);
        renderer.material.SetTextureOffset( "_MainTex", offset);
	}
}
