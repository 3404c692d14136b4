// Stand-in for R2API, the game's modding API: the reflection helpers the plug-in calls, which set a field or call a
// method by name, private ones included.
using System.Reflection;

namespace R2API.Utils
{
    public static class Reflection
    {
        private const BindingFlags s_anyInstanceMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void SetFieldValue<TValue>(this object instance, string fieldName, TValue value)
        {
            instance.GetType().GetField(fieldName, s_anyInstanceMember).SetValue(instance, value);
        }

        public static object InvokeMethod(this object instance, string methodName, params object[] methodParams)
        {
            return instance.GetType().GetMethod(methodName, s_anyInstanceMember).Invoke(instance, methodParams);
        }
    }
}

namespace R2API.Networking.Interfaces
{
    // Imported by the plug-in; nothing is taken from it.
    public interface INetMessage
    {
    }
}
