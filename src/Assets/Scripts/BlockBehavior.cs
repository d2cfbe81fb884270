/*
 * Builds a textured cube mesh for one block type and, when tapped, either opens the premium window
 * for a locked block or activates that block type in the GUI. Awake adds the mesh components, so
 * CreateCube must run after it. CreateCube fills the vertex, triangle, color and UV lists through
 * AddFace, copies them into the mesh, adds a box collider and then empties the lists. Textures
 * come from the world's texture atlas, found by a BlockTexture name built from the block type and
 * face.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockBehavior : TouchLogic3D
{
  
  public Material material;
  protected MeshFilter meshFilter;
  protected MeshRenderer meshRenderer;
  protected GUIBehavior guiScript;
  protected ScreenBehavior screenScript;
  protected List<Vector3> vertices = new List<Vector3>();
  protected List<int> triangles = new List<int>();
  protected List<Color> colors = new List<Color>();
  protected List<Vector2> uvs = new List<Vector2>();
  protected BlockType blockType;
  
  
  /// <summary>
  /// Reads the active state of a "Lock" child under this object's parent, so the parent must have
  /// that child.
  /// </summary>
  public bool isLocked
  {
    get
    {
      Transform lockTag = transform.parent.Find("Lock");
      return lockTag.gameObject.activeSelf;
    }
  }
  
  
  private void Awake()
  {
    gameObject.AddComponent<MeshFilter>();
    gameObject.AddComponent<MeshRenderer>();
    meshFilter = gameObject.GetComponent<MeshFilter>();
    meshRenderer = gameObject.GetComponent<MeshRenderer>();
    
    meshRenderer.sharedMaterial = material;
    meshRenderer.sharedMaterial.mainTexture = World.gameInstance.textureAtlas;
    meshRenderer.castShadows = false;
    meshRenderer.receiveShadows = false;
  }
  
  
  private void Start()
  {
    meshRenderer.sharedMaterial.mainTexture = World.gameInstance.textureAtlas;
    guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
    screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
  }
  
  
  public override void OnTap(Touch touch)
  {
    // Block is locked
    if (isLocked)
    {
      guiScript.HideInventory();
      screenScript.ShowPremiumWindow();
    }
    // Activate block
    else
    {
      guiScript.ActivateBlock(blockType);
    }
  }
  
  
  /// <summary>
  /// A Null type returns at once, leaving no mesh, no collider and no stored block type to pass on
  /// when tapped.
  /// </summary>
  public void CreateCube(BlockType type)
  {
    // World building blocks return a type of null
    if (type == BlockType.Null)
    {
      return;
    }
    
    blockType = type;
    
    float height = Block.GetBlockHeight(blockType);
    
    // Corners are given as x, y and height, and the top face sits at the block height. Shades of
    // 0.7 and 0.8 alternate on the sides, with 1.0 for the top and 0.5 for the bottom, so faces
    // stand apart without lighting.
    AddFace(0, 0, 0, 0, 0, height, 1, 0, height, 1, 0, 0, blockType, BlockFace.Side, 0.7f, false);
    AddFace(0, 1, 0, 0, 1, height, 0, 0, height, 0, 0, 0, blockType, BlockFace.Side, 0.8f, false);
    AddFace(1, 1, 0, 1, 1, height, 0, 1, height, 0, 1, 0, blockType, BlockFace.Side, 0.7f, false);
    AddFace(1, 0, 0, 1, 0, height, 1, 1, height, 1, 1, 0, blockType, BlockFace.Side, 0.8f, false);
    AddFace(0, 0, height, 0, 1, height, 1, 1, height, 1, 0, height, blockType, BlockFace.Top, 1.0f, false);
    AddFace(1, 0, 0, 1, 1, 0, 0, 1, 0, 0, 0, 0, blockType, BlockFace.Bottom, 0.5f, false);
    
    // Assign the mesh data that has been accumulating
    meshFilter.mesh.Clear();
    meshFilter.mesh.vertices = vertices.ToArray();
    meshFilter.mesh.triangles = triangles.ToArray();
    meshFilter.mesh.colors = colors.ToArray();
    meshFilter.mesh.uv = uvs.ToArray();
    
    // Add a box collider to the GameObject
    gameObject.AddComponent<BoxCollider>();
    
    // Release list resources
    vertices.Clear();
    triangles.Clear();
    colors.Clear();
    uvs.Clear();
  }
  
  
  protected void AddFace(float x1, float y1, float z1,
                         float x2, float y2, float z2,
                         float x3, float y3, float z3,
                         float x4, float y4, float z4,
                         BlockType blockType, BlockFace blockFace, float blockFaceColor, bool backSide)
  {
    // Taking the count before adding makes the triangle indices point at this face's own four
    // vertices.
    int vertexIndex = vertices.Count;
    
    // The height argument goes into Unity's Y axis, and y goes into Z.
    vertices.Add(new Vector3(x1, z1, y1));
    vertices.Add(new Vector3(x2, z2, y2));
    vertices.Add(new Vector3(x3, z3, y3));
    vertices.Add(new Vector3(x4, z4, y4));
    
    // Two triangles, 0-1-2 and 2-3-0, cover the quad, and their winding decides which side is
    // drawn.
    triangles.Add(vertexIndex);
    triangles.Add(vertexIndex + 1);
    triangles.Add(vertexIndex + 2);
    triangles.Add(vertexIndex + 2);
    triangles.Add(vertexIndex + 3);
    triangles.Add(vertexIndex);
    
    Color blockColor = new Color(blockFaceColor, blockFaceColor, blockFaceColor, 1);
    colors.Add(blockColor);
    colors.Add(blockColor);
    colors.Add(blockColor);
    colors.Add(blockColor);
    
    // Find matching UV rectangles based on provided enumeration names
    int textureIndex = (int)System.Enum.Parse(typeof(BlockTexture), blockType.ToString() + "_" + blockFace.ToString());
    Rect uvRectangle = World.gameInstance.textureAtlasUvs[textureIndex];
    // The border factor is zero, so the UVs span the whole atlas rectangle.
    float borderWidth = uvRectangle.width * 0f;
    float borderHeight = uvRectangle.height * 0f;
    
    float uvX1 = uvRectangle.x + borderWidth;
    float uvY1 = uvRectangle.y + borderHeight;
    
    float uvX2 = uvRectangle.x + borderWidth;
    float uvY2 = uvRectangle.y + uvRectangle.height - borderHeight;
    
    float uvX3 = uvRectangle.x + uvRectangle.width - borderWidth;
    float uvY3 = uvRectangle.y + uvRectangle.height - borderHeight;
    
    float uvX4 = uvRectangle.x + uvRectangle.width - borderWidth;
    float uvY4 = uvRectangle.y + borderHeight;
    
    // Side faces crop the texture to the block height. For example, a rect with y 0.25, height
    // 0.25 and block height 0.5 gives a top v of 0.375, so short blocks are not squashed.
    if (blockFace == BlockFace.Side)
    {
      float textureScaleY = Block.GetBlockHeight(blockType);
      uvY2 = uvY3 = uvRectangle.y + (uvRectangle.height - 2 * borderHeight) * textureScaleY + borderHeight;
    }
    
    uvs.Add(new Vector2(uvX1, uvY1));
    uvs.Add(new Vector2(uvX2, uvY2));
    uvs.Add(new Vector2(uvX3, uvY3));
    uvs.Add(new Vector2(uvX4, uvY4));
    
    // Should we add a double face? (faces that show both front and back sides)
    if (Block.IsDoubleSided(blockType) && !backSide)
    {
      AddFace(x4, y4, z4, x3, y3, z3, x2, y2, z2, x1, y1, z1, blockType, blockFace, 0.6f, true);
    }
  }
  
}
