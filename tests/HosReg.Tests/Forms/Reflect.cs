using System.Reflection;

namespace HosReg.Tests.Forms
{
    /// <summary>
    /// Reaches a form's private controls and handlers, as the form's own events would.
    /// </summary>
    public static class Reflect
    {
        public static object F(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static void Invoke(object o, string name, params object[] args)
        {
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
