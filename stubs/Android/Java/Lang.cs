// Stand-in for Mono.Android's Java.Lang (Exception, Class) and Java.Lang.Reflect: Java exceptions are .NET
// exceptions. Class and Field, which only Wi-Fi code names, throw NotSupportedException.
using System;

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public sealed class Class : Object
    {
        public static Class ForName(string className) => throw new NotSupportedException();
        public Reflect.Field GetField(string name) => throw new NotSupportedException();
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        public bool Accessible { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public bool GetBoolean(Java.Lang.Object obj) => throw new NotSupportedException();
    }
}
