// Stand-in for UnityEngine.Terrain, TerrainData and TreeInstance: the size and tree positions they hold.
namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    public sealed class TerrainData : Object
    {
        public Vector3 size { get; set; }
        public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
    }

    public struct TreeInstance
    {
        public Vector3 position;
    }
}
