/*
 * Contract for objects handed a GameEntityData instance through OnDataLoaded.
 */
namespace TelraTia.BBDrift.Common
{
    public interface IGameEntityDataLoader
    {
        void OnDataLoaded(GameEntityData data);
    }
}
