// Stand-in for UnityEngine.AndroidJavaClass (Unity engine's Java bridge): there is no Android runtime here, so
// static Java calls do nothing and answer the default value (false, null, 0).
namespace UnityEngine
{
    public class AndroidJavaClass
    {
        public AndroidJavaClass(string className) { }

        public void CallStatic(string methodName, params object[] args) { }

        public T CallStatic<T>(string methodName, params object[] args) => default(T);
    }
}
