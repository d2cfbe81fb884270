/*
 * Carries a position and a yaw angle over SmartFoxServer as a float array and one float,
 * rebuilding a rotation around the y axis on the receiving side.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

public class NetworkTransform {
	public Vector3 position;
	public Vector3 angleRotation;
  
  public NetworkTransform (Transform transform) {
    this.position = transform.position;
		// Only yaw is kept; pitch and roll are set to zero.
		this.angleRotation = new Vector3(0, transform.localEulerAngles.y, 0);
  }
	
  public NetworkTransform (ISFSObject data) {
    // Expects at least three floats, in x, y, z order, as ToSFSObject writes them.
    float[] positionData = data.GetFloatArray("position");
    this.position = new Vector3(positionData[0], positionData[1], positionData[2]);
    this.angleRotation = new Vector3(0f, data.GetFloat("rotation"), 0f);
  }
  
	public Quaternion rotation {
    get { return Quaternion.Euler(angleRotation); }
  }
	
	public ISFSObject ToSFSObject () {
		ISFSObject data = new SFSObject();
		
		data.PutFloatArray("position", new float[] {position.x, position.y, position.z});
		data.PutFloat("rotation", angleRotation.y);
		
		return data;
	}
}
