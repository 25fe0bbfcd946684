/*
 * Scrolls the _Layer1Tex offset on a child renderer each frame along Direction scaled by speed,
 * resetting once x passes 64.
 */
using UnityEngine;

public class UVAnim : MonoBehaviour {
	
	Renderer rd;
	
	Vector2 dir;
	
	public Vector2 Direction;
	
	public float speed;
	
	// Use this for initialization
	void Awake () {
		
		// A skinned renderer is preferred over a plain mesh renderer.
		rd = transform.GetComponentInChildren<SkinnedMeshRenderer>();
		
		if(rd == null) {
			rd = transform.GetComponentInChildren<MeshRenderer>();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		rd.material.SetTextureOffset("_Layer1Tex",dir += new Vector2(Time.deltaTime * speed * Direction.x, Time.deltaTime * speed * Direction.y));
		
		if( dir.x > 64 )
			dir = Vector2.zero;
	}
}
