// Stand-in for the Unity 4 engine: NavMesh, as one open walkable area: nothing blocks, a path is the straight line.
namespace UnityEngine {
    public struct NavMeshHit {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public sealed class NavMeshPath {
        internal Vector3[] points = new Vector3[0];
        public Vector3[] corners { get { return (Vector3[])points.Clone(); } }
    }

    public static class NavMesh {
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int passableMask) {
            hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition), hit = false };
            return false;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path) {
            path.points = new[] { sourcePosition, targetPosition };
            return true;
        }
    }
}
