using UnityEngine;

using IXNOTOR;

/// <summary>
/// This class name does not match its file name.
/// </summary>
public class FacebookGameObject: MonoBehaviour
{	
	// Use this for initialization
	void Start ()
	{		
	   
	}
	
	// Update is called once per frame
	void Update ()
	{		
		
	}
}
