/*
 * Builds a closed box mesh around the world's block volume and uses it as the collision shape.
 * CreateBoundaries appends six quads (four walls, a top and a floor) to shared vertex and triangle
 * lists through AddBoundarySide. It then copies the lists into the MeshFilter's mesh, assigns that
 * mesh to the MeshCollider and empties the lists. Awake must run first, since it adds both
 * components.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoundariesBehavior : MonoBehaviour
{
  
  private MeshFilter meshFilter;
  private MeshCollider meshCollider;
  private List<Vector3> vertices = new List<Vector3>();
  private List<int> triangles = new List<int>();
  
  
  private void Awake()
  {
    gameObject.AddComponent<MeshFilter>();
    gameObject.AddComponent<MeshCollider>();
    meshFilter = gameObject.GetComponent<MeshFilter>();
    meshCollider = gameObject.GetComponent<MeshCollider>();
  }
  
  
  public void CreateBoundaries(World world)
  {
    // Height of world plus some overlap
    int heightMax = world.blocksHigh + 3;
    // Corners are given in world order (width, depth, height). The sides are the y=0 wall, the x=0
    // wall, the y=depth wall, the x=width wall, the top at heightMax and the floor at zero.
    AddBoundarySide(world.blocksWide, 0, 0, world.blocksWide, 0, heightMax, 0, 0, heightMax, 0, 0, 0);
    AddBoundarySide(0, 0, 0, 0, 0, heightMax, 0, world.blocksDeep, heightMax, 0, world.blocksDeep, 0);
    AddBoundarySide(0, world.blocksDeep, 0, 0, world.blocksDeep, heightMax, world.blocksWide, world.blocksDeep, heightMax, world.blocksWide, world.blocksDeep, 0);
    AddBoundarySide(world.blocksWide, world.blocksDeep, 0, world.blocksWide, world.blocksDeep, heightMax, world.blocksWide, 0, heightMax, world.blocksWide, 0, 0);
    AddBoundarySide(world.blocksWide, 0, heightMax, world.blocksWide, world.blocksDeep, heightMax, 0, world.blocksDeep, heightMax, 0, 0, heightMax);
    AddBoundarySide(0, 0, 0, 0, world.blocksDeep, 0, world.blocksWide, world.blocksDeep, 0, world.blocksWide, 0, 0);
    
    meshFilter.mesh.Clear();
    meshFilter.mesh.vertices = vertices.ToArray();
    meshFilter.mesh.triangles = triangles.ToArray();
    
    // Make sure current collider shape is cleared away
    meshCollider.sharedMesh = null;
    
    meshCollider.sharedMesh = meshFilter.mesh;
    // Emptying the lists lets a later call rebuild the box without piling new sides onto old ones.
    vertices.Clear();
    triangles.Clear();
  }
  
  
  private void AddBoundarySide(int x1, int y1, int z1,
                               int x2, int y2, int z2,
                               int x3, int y3, int z3,
                               int x4, int y4, int z4)
  {
    // The base index is the vertex count before this side is added. For the second side it is 4,
    // giving the triangles 4,5,6 and 6,7,4.
    int vertexIndex = vertices.Count;
    
    // The y and z arguments are swapped so the world's height becomes Unity's vertical Y axis.
    vertices.Add(new Vector3(x1, z1, y1));
    vertices.Add(new Vector3(x2, z2, y2));
    vertices.Add(new Vector3(x3, z3, y3));
    vertices.Add(new Vector3(x4, z4, y4));
    
    triangles.Add(vertexIndex);
    triangles.Add(vertexIndex + 1);
    triangles.Add(vertexIndex + 2);
    triangles.Add(vertexIndex + 2);
    triangles.Add(vertexIndex + 3);
    triangles.Add(vertexIndex);
  }
  
}
