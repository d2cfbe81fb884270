/*
 * Drives the local player from two on-screen touch pads and keeps it in sync with the block world
 * and the network. Start caches the motor's default gravity and speed limits. Each frame, Update
 * looks up the block at the player's position to choose normal walking or the zero-gravity
 * swim/fly mode, feeds the result to the CharacterMotor and then calls CheckBounds to lift the
 * player out of blocks. FixedUpdate compares the transform with the values saved on the previous
 * fixed step; a change flags the world's chunks for re-sorting and, online, triggers the throttled
 * transform, idle and keep-alive timers.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerBehavior : MonoBehaviour
{
  /// <summary>
  /// Its position is normalized in Update, so only the direction of the touch is used here.
  /// </summary>
  public TouchPad moveTouchPad;
  public TouchPad jumpTouchPad;
  public float sendTransformPeriod = 0.1f;
  public float sendKeepAlivePeriod = 10;
  public float idlePeriod = 600;

  /// <summary>
  /// Seconds since the last transform send; it only advances on calls that do not send.
  /// </summary>
  float lastSendTransformTime;
  float lastSendKeepAliveTime;
  /// <summary>
  /// Seconds without any change to position or rotation; it is reset in FixedUpdate and compared
  /// with idlePeriod in CheckIdleTime.
  /// </summary>
  float idleTime;
  /// <summary>
  /// Position and rotation from the previous FixedUpdate, used to detect movement.
  /// </summary>
  Vector3 lastPosition;
  Quaternion lastRotation;
  World world;
  NetworkBehavior networkScript;
  CharacterMotor motorScript;
  CharacterController controller;


  public bool flyMode;
  /// <summary>
  /// Motor settings captured in Start so the walking branch of Update can restore them after
  /// swimming or flying.
  /// </summary>
  float defaultGravity;
  float defaultMaxForwardSpeed;
  float defaultMaxSidewaysSpeed;
  float defaultMaxBackwardsSpeed;
  float defaultMaxSwimSpeed;

  public float swimForwardSpeed = 4;
  public float swimBackwardsSpeed = 4;
  public float swimSidewaysSpeed = 4;
  public float flyForwardSpeed = 8;
  public float flyBackwardsSpeed = 8;
  public float flySidewaysSpeed = 8;

  /// <summary>
  /// Point of the last sideways hit on a chunk while suspended; Vector3.zero means no hit is
  /// pending.
  /// </summary>
  Vector3 inWaterHitPoint = Vector3.zero;
  /// <summary>
  /// Share of the vertical speed the player had on entering the swim/fly mode, blended out over the
  /// following frames.
  /// </summary>
  float enterWaterVelocity = 0;
  /// <summary>
  /// Upward speed built up by holding jump in the swim/fly mode.
  /// </summary>
  float swimVelocity = 0;


  GameObject playerGraphics;


  void Start()
  {
    world = World.gameInstance;
    networkScript = NetworkHelper.networkScript;
    motorScript = gameObject.GetComponent<CharacterMotor>();
    controller = gameObject.GetComponent<CharacterController>();

    defaultGravity = motorScript.movement.gravity;
    defaultMaxForwardSpeed = motorScript.movement.maxForwardSpeed;
    defaultMaxSidewaysSpeed = motorScript.movement.maxSidewaysSpeed;
    defaultMaxBackwardsSpeed = motorScript.movement.maxBackwardsSpeed;
    defaultMaxSwimSpeed = motorScript.movement.maxSwimSpeed;
  }


  void Update()
  {
    Vector2 position = new Vector2(moveTouchPad.position.x, moveTouchPad.position.y);
    position.Normalize();
    bool jump = jumpTouchPad.touchDown;

    int blockX = (int)transform.position.x;
    int blockY = (int)transform.position.y;
    int blockZ = (int)transform.position.z;
    // The world is indexed as (x, z, height), so the height goes last.
    BlockType blockType = world.GetBlockType(blockX, blockZ, blockY);

    Vector3 moveDirection = Vector3.zero;


    bool inWater = blockType == BlockType.Water;
    // Gravity is switched off and the motor is marked suspended; vertical motion then comes only
    // from swimVelocity and enterWaterVelocity.
    if (inWater || flyMode)
    {
      motorScript.movement.gravity = 0;
      motorScript.movement.maxForwardSpeed = inWater ? swimForwardSpeed : flyForwardSpeed;
      motorScript.movement.maxSidewaysSpeed = inWater ? swimSidewaysSpeed : flySidewaysSpeed;
      motorScript.movement.maxBackwardsSpeed = inWater ? swimBackwardsSpeed : flyBackwardsSpeed;
      motorScript.grounded = false;

      // horizontal movement
      moveDirection.x = position.x;

      // vertical movement
      float cameraAngle = Camera.main.transform.eulerAngles.x;
      // eulerAngles.x runs from 0 to 360, so pitches above 90 are mapped to negative values, then
      // negated so that looking up is positive. Looking up 45° gives 315, then -45, then 45, so
      // cameraRatio = 0.5.
      if (cameraAngle > 90)
      {
        cameraAngle -= 360;
      }
      cameraAngle *= -1;
      float cameraRatio = cameraAngle / 90;
      moveDirection.y = position.y * cameraRatio;
      // The forward share is 1 - |cameraRatio|, so with a ratio of 0.5, a full forward push moves
      // 0.5 up and 0.5 forward.
      if (cameraRatio > 0)
      {
        cameraRatio = 1 - cameraRatio;
      }
      else
      {
        cameraRatio = 1 + cameraRatio;
      }
      moveDirection.z = position.y * cameraRatio;

      // Holding jump replaces the pitch-based climb with swimVelocity, which rises by 4 ×
      // defaultMaxSwimSpeed per second up to defaultMaxSwimSpeed. Releasing it lowers swimVelocity
      // at the same rate down to 0.
      if (jump)
      {
        moveDirection.y = 0;
        swimVelocity += defaultMaxSwimSpeed * Time.deltaTime * 4;
        if (swimVelocity > defaultMaxSwimSpeed)
        {
          swimVelocity = defaultMaxSwimSpeed;
        }

        // swim out of water if facing a container with air above
        if (inWaterHitPoint != Vector3.zero)
        {
          if (world.GetBlockType(blockX, blockZ, blockY + 1) == BlockType.Air)
          {
            swimVelocity += 5;
          }
          inWaterHitPoint = Vector3.zero;
        }
      }
      else
      {
        swimVelocity -= defaultMaxSwimSpeed * Time.deltaTime * 4;
        if (swimVelocity < 0)
        {
          swimVelocity = 0;
        }
      }

      // suspended is still false on the first frame after leaving walking mode, so this runs once
      // per entry. It keeps 60% of the fall or jump speed and resets the swim speed.
      if (motorScript.suspended == false)
      {
        swimVelocity = 0;
        enterWaterVelocity = (motorScript.movement.velocity.y * 0.6f);
      }

      // While the carried speed is negative, defaultGravity × deltaTime is added each frame. A
      // positive carried speed is dropped once the motor is moving up.
      if (enterWaterVelocity < 0)
      {
        enterWaterVelocity += defaultGravity * Time.deltaTime;
      }
      else if (motorScript.movement.velocity.y > 0)
      {
        enterWaterVelocity = 0;
      }
      motorScript.movement.velocity.y = swimVelocity + enterWaterVelocity;

      motorScript.suspended = true;
    }
    else
    {
      motorScript.movement.gravity = defaultGravity;
      motorScript.movement.maxForwardSpeed = defaultMaxForwardSpeed;
      motorScript.movement.maxSidewaysSpeed = defaultMaxSidewaysSpeed;
      motorScript.movement.maxBackwardsSpeed = defaultMaxBackwardsSpeed;
      motorScript.inputJump = jump;
      moveDirection = new Vector3(position.x, 0, position.y);
      motorScript.suspended = false;
    }
    // dampen the effect by an amount corresponding to the radial distance
    // from the center point (circular area input)
    if (moveDirection != Vector3.zero)
    {
      // The vector is scaled to length min(1, m)², so weak inputs are damped. With a pitch ratio
      // of 0.5 and a full forward push, the vector (0, 0.5, 0.5) has m ≈ 0.707 and ends at length
      // 0.5.
      float squareMagnitude = moveDirection.magnitude;
      moveDirection /= squareMagnitude;
      squareMagnitude = Mathf.Min(1, squareMagnitude);
      squareMagnitude *= squareMagnitude;
      moveDirection *= squareMagnitude;
    }
    // Input is in player space, so it is rotated by the player's rotation into world space.
    motorScript.inputMoveDirection = transform.rotation * moveDirection;

    CheckBounds();
  }


  /// <summary>
  /// Samples up to eight block cells at the controller's edges: ±radius on X or Z, each at the top
  /// and bottom of ±radius in height. The HashSet drops cells that coincide when the radius stays
  /// inside one block. The IntVector3 holds (x, z, height), matching GetBlockType.
  /// </summary>
  void CheckBounds()
  {
    Vector3 position = transform.position;
    float radius = controller.radius;
    int blockX = (int)position.x;
    int blockEdgeXMax = (int)(position.x + radius);
    int blockEdgeXMin = (int)(position.x - radius);
    int blockEdgeYMax = (int)(position.y + radius);
    int blockEdgeYMin = (int)(position.y - radius);
    int blockZ = (int)position.z;
    int blockEdgeZMax = (int)(position.z + radius);
    int blockEdgeZMin = (int)(position.z - radius);

    HashSet<IntVector3> coordinateSet = new HashSet<IntVector3>();
    coordinateSet.Add(new IntVector3(blockEdgeXMax, blockZ, blockEdgeYMax));
    coordinateSet.Add(new IntVector3(blockEdgeXMin, blockZ, blockEdgeYMax));
    coordinateSet.Add(new IntVector3(blockX, blockEdgeZMax, blockEdgeYMax));
    coordinateSet.Add(new IntVector3(blockX, blockEdgeZMin, blockEdgeYMax));
    coordinateSet.Add(new IntVector3(blockEdgeXMax, blockZ, blockEdgeYMin));
    coordinateSet.Add(new IntVector3(blockEdgeXMin, blockZ, blockEdgeYMin));
    coordinateSet.Add(new IntVector3(blockX, blockEdgeZMax, blockEdgeYMin));
    coordinateSet.Add(new IntVector3(blockX, blockEdgeZMin, blockEdgeYMin));

    foreach (IntVector3 coordinate in coordinateSet)
    {
      int blockY = coordinate.z;
      // Climbs while the cell is neither fluid nor partial, stopping at blocksHigh. If the player
      // is at height 10.3 with radius 0.5 and only cell 9 qualifies, the scan from 9 stops at 10
      // and the player is placed at height 11.
      while (Block.IsFluid(world.GetBlockType(coordinate.x, coordinate.y, blockY)) == false
             && Block.IsPartialBlock(world.GetBlockType(coordinate.x, coordinate.y, blockY)) == false
             && blockY < world.blocksHigh)
      {
        blockY += 1;
      }
      if (blockY > coordinate.z)
      {
        Vector3 point = transform.position;
        transform.position = new Vector3(point.x, blockY + 1, point.z);
      }
    }
  }


  void FixedUpdate()
  {
    // The online path runs only when a network script exists and the mode is not single-player. In
    // FixedUpdate, Time.deltaTime is the fixed step, which the three timers add up.
    if (networkScript != null && networkScript.gameMode != GameMode.Singleplayer)
    {
      if (transform.position != lastPosition || transform.rotation != lastRotation)
      {
        idleTime = 0;
        // Transforms are only sent when other players are present, so the send timer is idle
        // otherwise.
        if (networkScript.networkPlayers.Count > 0)
        {
          SendTransform();
        }
      }
      CheckIdleTime();
      SendKeepAlive();
    }

    // This must run before lastPosition is overwritten below.
    if (transform.position != lastPosition)
    {
      world.chunksSorted = false;
    }

    lastPosition = transform.position;
    lastRotation = transform.rotation;
  }


  void OnControllerColliderHit(ControllerColliderHit hit)
  {
    if (motorScript.suspended)
    {
      // A zero normal.y means a vertical face. The point is stored only while suspended, and the
      // jump branch of Update consumes it.
      if (hit.normal.y == 0 && hit.gameObject.name.Contains("Chunk"))
      {
        inWaterHitPoint = hit.point;
      }
    }
  }


  /// <summary>
  /// Places the player at the horizontal centre of the world at the top height and, online,
  /// announces the spawn to the network script.
  /// </summary>
  public void SpawnPlayer()
  {
    int spawnX = world.blocksWide / 2;
    int spawnY = world.blocksHigh;
    int spawnZ = world.blocksDeep / 2;
    transform.position = new Vector3(spawnX, spawnY, spawnZ);

    if (networkScript != null && networkScript.gameMode != GameMode.Singleplayer)
    {
      NetworkTransform networkTransform = new NetworkTransform(transform);
      networkScript.SpawnPlayer(networkTransform);
    }
  }


  /// <summary>
  /// Disconnects once idleTime reaches idlePeriod (600 s by default). The early return keeps the
  /// counter from growing after that.
  /// </summary>
  public void CheckIdleTime()
  {
    if (idleTime >= idlePeriod)
    {
      networkScript.Disconnect("Disconnected from server.");
      return;
    }
    idleTime += Time.deltaTime;
  }


  /// <summary>
  /// Sends at most about once per sendTransformPeriod of accumulated time. The counter is reset
  /// after a send, not reduced by the period.
  /// </summary>
  public void SendTransform()
  {
    if (lastSendTransformTime >= sendTransformPeriod)
    {
      NetworkTransform networkTransform = new NetworkTransform(transform);
      networkScript.SendTransform(networkTransform);
      lastSendTransformTime = 0;
    }
    else
    {
      lastSendTransformTime += Time.deltaTime;
    }
  }


  public void SendKeepAlive()
  {
    if (lastSendKeepAliveTime >= sendKeepAlivePeriod)
    {
      networkScript.SendKeepAlive();
      lastSendKeepAliveTime = 0;
    }
    else
    {
      lastSendKeepAliveTime += Time.deltaTime;
    }
  }
}
