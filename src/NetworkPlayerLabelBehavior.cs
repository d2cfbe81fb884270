/*
 * Each frame, turns this object to face the main camera's viewing direction.
 */
using UnityEngine;

public class NetworkPlayerLabelBehavior : MonoBehaviour
{
	void Start()
	{

	}
	
	void Update()
	{
		transform.LookAt(transform.position + Camera.main.transform.forward);
	}
}
