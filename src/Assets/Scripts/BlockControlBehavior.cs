using UnityEngine;
using System.Collections.Generic;

public class BlockControlBehavior : TouchLogic
{
  public float inputTimeThreshold = 0.5f;
  public Transform particlesPrefab;
  
  private float lastInputTime = 0.0f;
  private World world;
  private WorldBehavior worldScript;
  private NetworkBehavior networkScript;
  private GUIBehavior guiScript;
  private GameObject oceanFloor;
  
  
  public void Start()
  {
    world = World.gameInstance;
    worldScript = GameObject.Find("World").GetComponent<WorldBehavior>();
    networkScript = NetworkHelper.networkScript;
    guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
    oceanFloor = GameObject.Find("Ocean Floor");
  }
  
  
  public override void Update()
  {
    // Count time since last mine or place
    lastInputTime = lastInputTime + Time.deltaTime;
    
    // Run base Update method (may call OnTap())
    base.Update();
  }
  
  
  public override void OnTap(Touch touch)
  {
    ProcessInput(touch);
  }
  
  
  private void ProcessInput(Touch touch)
  {
    // Require a delay between inputs. This prevents a 'fire hose' of rapid
    // building and destroying. It also prevents accidental double input.
    if (lastInputTime < inputTimeThreshold)
    {
      return;
    }
    
    // Reset the last input time
    lastInputTime = 0.0f;
    
    RaycastHit hit;
    Ray ray = Camera.main.ScreenPointToRay(touch.position);
    
    // Build blocks
    if (guiScript.activeMode == GUIMode.Build && Physics.Raycast(ray, out hit, 4.0f, ~(1 << LayerMask.NameToLayer("Character"))))
    {
      // Step into the plane just a bit so we don't intersect with another block
      Vector3 position = hit.point - ray.direction.normalized * 0.01f;
      // IntVector3 takes height as its third value. The int cast truncates toward zero, so it acts
      // as a floor only for non-negative coordinates.
      IntVector3 vector = new IntVector3((int)position.x, (int)position.z, (int)position.y);
      ProcessBuild(vector);
    }
    
    // Mine blocks
    if (guiScript.activeMode == GUIMode.Destroy && Physics.Raycast(ray, out hit, 4.0f, ~(1 << LayerMask.NameToLayer("Character"))))
    {
      // Step into the plane just a bit so we don't intersect with another block
      Vector3 position = hit.point + ray.direction.normalized * 0.01f;
      IntVector3 vector = new IntVector3((int)position.x, (int)position.z, (int)position.y);
      ProcessDestroy(vector);
    }
  }
  
  
  private void ProcessBuild(IntVector3 position)
  {
    // Disallow building outside of our height restriction
    if (position.z <= 0 || position.z >= world.blocksHigh - 1)
    {
      return;
    }
    
    // Get a list of characters in proximity to this position
    GameObject[] proximityList = GameObject.FindGameObjectsWithTag("Character");
    
    // The grid position is mapped back to Unity axes, with height on Y.
    Vector3 blockCenter = new Vector3(position.x + 0.5f, position.z + 0.5f, position.y + 0.5f);
    Vector3 blockExtents = new Vector3(0.5f, 0.5f, 0.5f);
    Bounds blockBounds = new Bounds(blockCenter, blockExtents * 2.0f);
    
    // Loop through each character
    foreach (GameObject character in proximityList)
    {
      // Protect characters from getting 'inside' a block by not allowing to place blocks
      // one iteration above their head level. Characters take up two spaces: one for the
      // body and one for the head. We use the renderer because the size of the mesh is
      // one meter shorter than the game object.
      if (character.renderer.bounds.Intersects(blockBounds))
      {
        return;
      }
    }
    
    // Store changes in a list to satisfy server API contracts
    List<IntVector3> changes = new List<IntVector3>();
    changes.Add(position);
    
    // Create block in world
    world.SetBlockType(position.x, position.y, position.z, guiScript.activeBlockType);

    // No network object was found, so this must be a lobby game.
    if(networkScript == null)
    {
    }
    // Single player mode
    else if (networkScript.gameMode == GameMode.Singleplayer)
    {
      // Gather attributes for extra clarity
      string worldId = networkScript.worldIdentifier;
      int blockType = (int)guiScript.activeBlockType;
      int x = position.x;
      int y = position.y;
      int z = position.z;
      
      // Quote the identifier as a SQL literal
      string worldIdLiteral = "'" + (worldId ?? string.Empty).Replace("'", "''") + "'";
      
      string query =
        "INSERT OR REPLACE INTO world_updates (world_id, x, y, z, block_type)\n" +
        "\t\t\t\tVALUES(" + worldIdLiteral + "," + x + "," + y + "," + z + "," + blockType + ")";
      
      DatabaseHelper.ExecuteNonQuery(query);
    }
    // Multiplayer mode
    else
    {
      NetworkBlockUpdate networkUpdate = new NetworkBlockUpdate(changes, guiScript.activeBlockType);
      networkScript.BuildBlock(networkUpdate);
    }
    
    // Create new chunk in the queue
    worldScript.CreateChunkInQueue();
  }
  
  
  private void ProcessDestroy(IntVector3 position)
  {
    // Disallow destroying the ocean floor or the sky's edge
    if (position.z <= 0 || position.z >= world.blocksHigh - 1)
    {
      return;
    }
    
    // Keep track of block type
    BlockType blockType = world.GetBlockType(position.x, position.y, position.z);
    
    // Remove block from world
    world.SetBlockType(position.x, position.y, position.z, BlockType.Air);
    // Water flags are cleared so the emptied cell keeps no water state unless the fill below sets
    // it again.
    world.ClearBlockFlag(position.x, position.y, position.z, BlockFlag.IsWaterFilled);
    world.ClearBlockFlag(position.x, position.y, position.z, BlockFlag.IsWaterSurface);
    
    // Used for multiplayer
    List<IntVector3> changes = new List<IntVector3>();
    
    BlockType newType;

    // Fill recently removed block with water flow if against another water block
    if (world.AdjacentToWater(position.x, position.y, position.z) && position.z <= world.seaLevel)
    {
      // Add recently destroyed block if block is part of sea level
      if (position.z < world.seaLevel)
      {
        changes.Add(position);
      }
      
      // These water updates will count for single player mode but will be ignored
      // for multiplayer (despite that we will still calculate needed water updates)
      List<IntVector3> water = world.FillWithWater(position.x, position.y, position.z);
      changes.AddRange(water);
      
      // Choose water type
      newType = BlockType.Water;
    }
    else
    {
      // Add recently destroyed block
      changes.Add(position);
      
      // Choose air type
      newType = BlockType.Air;
    }
    
    // No network object was found, so this must be a lobby game.
    if(networkScript == null)
    {
    }
    // Single player mode
    else if (networkScript.gameMode == GameMode.Singleplayer)
    {
      // Gather attributes for extra clarity
      string worldId = networkScript.worldIdentifier;
      // Every changed cell is stored with the same new type, Water or Air.
      int blockTypeValue = (int)newType;
      
      // Quote the identifier as a SQL literal
      string worldIdLiteral = "'" + (worldId ?? string.Empty).Replace("'", "''") + "'";
      
      // Handle each changed block at a time
      for (int i = 0; i < changes.Count; i++)
      {
        int x = changes[i].x;
        int y = changes[i].y;
        int z = changes[i].z;
        
        // Update the database with any changed blocks
        string query =
          "INSERT OR REPLACE INTO world_updates (world_id, x, y, z, block_type)\n" +
          "\t\t\t\t\tVALUES(" + worldIdLiteral + "," + x + "," + y + "," + z + "," + blockTypeValue + ")";
        
        DatabaseHelper.ExecuteNonQuery(query);
      }
    }
    // Multiplayer mode
    else
    {
      // Multiplayer sends the original type together with the replacement type.
      NetworkBlockUpdate networkUpdate = new NetworkBlockUpdate(changes, blockType);
      networkScript.MineBlock(networkUpdate, newType);
    }
    
    // Update the target chunk
    worldScript.CreateChunkInQueue(position);
    
    // Make particles to represent the block being destroyed
    CreateParticles(blockType, position);
  }
  
  
  private void CreateParticles(BlockType blockType, IntVector3 position)
  {
    // Particles only need to obtain the side of block textures
    int sideEnum = (int)System.Enum.Parse(typeof(BlockTexture), blockType.ToString() + "_" + BlockFace.Side.ToString());
    Texture2D sideTexture = worldScript.worldTextures[sideEnum];
    
    // Particle bitmap dimensions
    int textureWidth = sideTexture.width / 8;
    int textureHeight = sideTexture.height / 8;
    
    // Lighting adjustment
    int skyLightLevel = world.GetBlockLightLevel(position.x, position.y, position.z, BlockLightType.Sky);
    int blockLightLevel = world.GetBlockLightLevel(position.x, position.y, position.z, BlockLightType.Emission);
    // Both light levels must be valid indices into lightAmounts.
    float skyLightIntensityValue = world.lightAmounts[skyLightLevel] * 0.75f;
    float blockLightIntensityValue = world.lightAmounts[blockLightLevel] * 0.75f;
    Color skyLightBlockColor = skyLightIntensityValue * oceanFloor.renderer.sharedMaterial.GetColor("_Color");
    Color blockLightBlockColor = new Color(blockLightIntensityValue, blockLightIntensityValue, blockLightIntensityValue);
    // The brighter source, judged by the red channel, wins. A 0.25 grey floor keeps particles from
    // rendering fully dark.
    Color lightBlockColor = skyLightBlockColor.r > blockLightBlockColor.r ? skyLightBlockColor : blockLightBlockColor;
    lightBlockColor = lightBlockColor.r > 0.25f ? lightBlockColor : new Color(0.25f, 0.25f, 0.25f);
    lightBlockColor.a = 1.0f;
    
    // Position for particles and sound effects
    Vector3 soundPosition = new Vector3(position.x + 0.5f, position.z + 0.5f, position.y + 0.5f);
    
    // Create 5 falling block pieces
    for (int i = 0; i < 5; i++)
    {
      Transform particle = Instantiate(particlesPrefab, soundPosition, Quaternion.identity) as Transform;
      Material particleMaterial = particle.GetComponent<ParticleRenderer>().material;
      
      // Draw a side of the block at a size of 12.5% for each falling block
      Texture2D fallTexture = new Texture2D(textureWidth, textureHeight);
      
      // Get a starting point offset (picking at random within the sprite bounds)
      int randomU = Random.Range(0, sideTexture.width - textureWidth);
      int randomV = Random.Range(0, sideTexture.height - textureHeight);
      
      // Extract particle color values from original texture and give to falling texture
      fallTexture.SetPixels(sideTexture.GetPixels(randomU, randomV, fallTexture.width, fallTexture.height));
      fallTexture.filterMode = FilterMode.Point;
      fallTexture.Apply();
      particleMaterial.mainTexture = fallTexture;
      particleMaterial.color = lightBlockColor;
    }
  }
  
}
