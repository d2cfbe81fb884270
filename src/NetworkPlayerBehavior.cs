/*
 * Smooths a remote player's movement by replaying the motion between the last two transforms
 * received.
 */
using UnityEngine;

public class NetworkPlayerBehavior : MonoBehaviour
{
	private NetworkTransform[] bufferedTransforms;
	private float[] bufferedTimes;
	private float lastReceiveTime;
	public string playerName;
	
	void Awake()
	{
		bufferedTransforms = new NetworkTransform[2];
		bufferedTimes = new float[2];
	}
	
	void Update()
	{
		// Nothing moves until two transforms have arrived.
		if(bufferedTransforms[0] == null || bufferedTransforms[1] == null)
		{
			return;
		}
		
		lastReceiveTime += Time.deltaTime;
		// Progress is the time since the newest arrival divided by the gap between the two
		// arrivals. With arrivals at 2.0 and 2.1 s, 0.05 s later gives 0.5, halfway. Lerp and
		// Slerp clamp at 1, so the object then rests on the newest transform.
		float time = bufferedTimes[0] - bufferedTimes[1];
		transform.position = Vector3.Lerp(bufferedTransforms[1].position, bufferedTransforms[0].position, lastReceiveTime/time);
		transform.rotation = Quaternion.Slerp(bufferedTransforms[1].rotation, bufferedTransforms[0].rotation, lastReceiveTime/time);
	}
	
	public void ReceiveTransform(NetworkTransform networkTransform)
	{
		bufferedTransforms[1] = bufferedTransforms[0];
		bufferedTimes[1] = bufferedTimes[0];
		bufferedTransforms[0] = networkTransform;
		bufferedTimes[0] = Time.time;
		lastReceiveTime = 0f;
	}
	
	public void SetPlayerName(string name)
	{
		playerName = name;
		gameObject.GetComponentInChildren<TextMesh>().text = name;
	}
}
