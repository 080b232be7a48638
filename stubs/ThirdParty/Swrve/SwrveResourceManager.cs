// Stand-in for Swrve.ResourceManager.SwrveResourceManager (Swrve remote-config SDK): holds no downloaded resources, so no resource version.
namespace Swrve.ResourceManager
{
    public class SwrveResourceManager
    {
        public string ResourceVersion => null;
    }
}
