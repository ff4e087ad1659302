/*
 * Records each button's starting position in Awake and scales its x by the screen aspect divided
 * by the reference aspect w/h; pressing U reapplies it from the recorded positions, so repeats do
 * not compound.
 */
using UnityEngine;

public class Resizer : MonoBehaviour {
	
	public GameObject[] btn;
	UnityEngine.Vector3[] buttonPositions;
	float screenWidth;
	float screenHeight;
	float screenAspect;
	public float w = 4;
	public float h = 3;
	float referenceAspect = 1;


	public void ResizeGUI(){
		referenceAspect = w /h;
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		screenAspect = screenWidth / screenHeight;
		for(int i = 0; i < btn.Length; i++)
		{
		
			// With a 4:3 reference on a 16:9 screen, x is scaled by about 1.33, so 300 becomes
			// 400.
			btn [i].transform.position = new UnityEngine.Vector3 (buttonPositions [i].x * screenAspect / referenceAspect, buttonPositions [i].y, buttonPositions [i].z);
	
		}

	}
	public void Awake () {
		buttonPositions = new UnityEngine.Vector3 [btn.Length];	
		for(int i = 0; i < btn.Length; i++)
		{
			
			buttonPositions [i] = btn [i].transform.position;
		}
		ResizeGUI ();
	}
	
	
	// Update is called once per frame
	public void Update () {
		if (Input.GetKeyDown (KeyCode.U)) {
			ResizeGUI ();
		}
	}
	

}
