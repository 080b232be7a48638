// Stand-in for UnityEngine.ISerializationCallbackReceiver (Unity engine): called around the field copy of Instantiate.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
