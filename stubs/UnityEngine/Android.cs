// Stand-in for the engine's bridge to Android's Java classes: there is no Java VM on this host, so any use
// fails. The game reaches these only when Application.platform is Android, which it never is here.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new NotSupportedException("no Java VM on this host: " + className);
        }

        public void Call(string methodName, params object[] args)
        {
            throw new NotSupportedException(methodName);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException(methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new NotSupportedException(fieldName);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
