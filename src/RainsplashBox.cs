/*
 * Shows a rain-splash mesh taken from the RainsplashManager on its parent, and keeps this
 * component enabled only while its renderer is visible to a camera. In the editor it also draws a
 * wire box of the manager's area.
 */
using UnityEngine;

public class RainsplashBox : MonoBehaviour {
	
	MeshFilter mf;
	Bounds bounds;
	RainsplashManager manager;
	
	public void Start () {		
		transform.localRotation = Quaternion.identity;
		
		// Start needs a parent carrying RainsplashManager, or the bounds below throw. The bounds
		// sit at ground height under the object; with areaSize 10 and areaHeight 30 they measure
		// 10 by 30 by 10.
		manager = transform.parent.GetComponent<RainsplashManager>();
		
		//Calculate bounds for frustum culling
		bounds = new Bounds(new Vector3(transform.position.x, 0, transform.position.z), 
		                    new Vector3(manager.areaSize, Mathf.Max(manager.areaSize, manager.areaHeight), manager.areaSize));
		
		//Get meshfilter and set mesh
		mf = GetComponent<MeshFilter>();
		mf.sharedMesh = manager.GetPreGennedMesh();
		
		//Disable component when mesh is not visible
		this.enabled = false;
	}
	
	void OnBecameVisible () {
		this.enabled = true;
	}
	
	void OnBecameInvisible () {
		this.enabled = false;
	}
	
	void OnDrawGizmos () {
		if(transform.parent) {
			manager = transform.parent.GetComponent<RainsplashManager>();
			
			Gizmos.color = new Color(0.5f, 0.5f, 0.65f, 0.5f);
			if(manager) {
				// The box centre is raised by half of areaHeight along transform.up, so with
				// areaHeight 20 and up (0,1,0) it sits 10 units higher.
				Gizmos.DrawWireCube(transform.position + new Vector3(transform.up.x * manager.areaHeight * 0.5f, transform.up.y * manager.areaHeight * 0.5f, transform.up.z * manager.areaHeight * 0.5f), 
				                    new Vector3(manager.areaSize, manager.areaHeight, manager.areaSize));
			}
		}
	}
}
