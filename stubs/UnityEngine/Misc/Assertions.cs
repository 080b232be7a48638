// Stand-in for UnityEngine.Assertions (Unity engine): the namespace the game imports; it calls none of its checks.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
