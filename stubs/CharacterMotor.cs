// Stand-in for Unity's standard character motor script (CharacterMotor), with this game's `suspended` and `maxSwimSpeed`.
using UnityEngine;

public class CharacterMotor : MonoBehaviour {
	[System.Serializable]
	public class CharacterMotorMovement {
		public float maxForwardSpeed = 10, maxSidewaysSpeed = 10, maxBackwardsSpeed = 10, maxSwimSpeed = 4;
		public float gravity = 20, maxFallSpeed = 20;
		public Vector3 velocity;
	}

	[System.Serializable]
	public class CharacterMotorJumping {
		public bool enabled = true;
		public float baseHeight = 1.25f;
	}

	public bool canControl = true;
	public Vector3 inputMoveDirection;
	public bool inputJump;
	public bool grounded;
	// Suspended (swimming, flying): no gravity; the caller sets movement.velocity.y and the input's y moves up and down.
	public bool suspended;
	public CharacterMotorMovement movement = new CharacterMotorMovement();
	public CharacterMotorJumping jumping = new CharacterMotorJumping();

	CharacterController controller;

	void FixedUpdate() {
		if (controller == null) controller = GetComponent<CharacterController>() ?? gameObject.AddComponent<CharacterController>();
		float dt = Time.deltaTime;
		Vector3 local = Quaternion.Inverse(transform.rotation) * (canControl ? inputMoveDirection : Vector3.zero);
		if (local.sqrMagnitude > 1) local.Normalize();
		Vector3 wanted = transform.rotation * new Vector3(local.x * movement.maxSidewaysSpeed, 0,
			local.z * (local.z > 0 ? movement.maxForwardSpeed : movement.maxBackwardsSpeed));
		Vector3 velocity = movement.velocity;
		// Horizontal velocity is set straight to the wanted speed here, unlike Unity's
		// CharacterMotor, which moves toward it by maxGroundAcceleration or maxAirAcceleration.
		velocity.x = wanted.x;
		velocity.z = wanted.z;
		float climb = 0;
		if (suspended) {
			climb = local.y * movement.maxForwardSpeed;
		} else if (grounded && canControl && inputJump && jumping.enabled) {
			velocity.y = Mathf.Sqrt(2 * movement.gravity * jumping.baseHeight);
			grounded = false;
		} else {
			velocity.y = Mathf.Max(velocity.y - movement.gravity * dt, -movement.maxFallSpeed);
		}
		CollisionFlags flags = controller.Move(new Vector3(velocity.x, velocity.y + climb, velocity.z) * dt);
		grounded = (flags & CollisionFlags.Below) != 0;
		if (grounded && velocity.y < 0 || (flags & CollisionFlags.Above) != 0 && velocity.y > 0) velocity.y = 0;
		movement.velocity = velocity;
	}
}
