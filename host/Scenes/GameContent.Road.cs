// The game scene's road (see GameContent.cs).
namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        /// <summary>The road: streamed ahead of the run and taken apart behind it.</summary>
        private static void Road(PlayerScene scene)
        {
        }
    }
}
