// Stand-in for the Unity engine's binding base class: the engine asks a plug-in's registry for a
// binding by id and calls CreateInstance on it. A binding that builds nothing keeps this null.
namespace UnityEngine.Internal
{
    public class UnityTypeFactoryBase
    {
        public UnityTypeFactoryBase()
        {
        }

        public virtual object CreateInstance()
        {
            return null;
        }
    }
}
