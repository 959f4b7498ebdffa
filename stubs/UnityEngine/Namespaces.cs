// Stand-in for the Unity 4 engine: empty namespaces that UnityScript files import.
namespace UnityScript.Lang { internal static class Placeholder { } }
namespace Boo.Lang { internal static class Placeholder { } }
