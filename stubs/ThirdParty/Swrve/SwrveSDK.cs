// Stand-in for SwrveSDK (Swrve analytics and remote-config SDK): never initialised from a server.
using Swrve.ResourceManager;

public class SwrveSDK
{
    public bool Initialised => false;

    public SwrveResourceManager ResourceManager { get; } = new SwrveResourceManager();
}
