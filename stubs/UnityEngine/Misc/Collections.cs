// Stand-in for Unity.Collections (Unity engine): the namespace the game imports; it uses none of its native containers.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }
}
