using UnityEngine;

using IXNOTOR;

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
