// Stand-in for Mono.Android's Java.Lang (exceptions, Class) and Java.Lang.Reflect: Java exceptions are .NET
// exceptions; the phone runs no Java classes, so Class.ForName finds none.
namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }

    public sealed class Class : Object
    {
        private Class()
        {
        }

        public static Class ForName(string className)
        {
            throw new ClassNotFoundException(className);
        }

        public Reflect.Field GetField(string name)
        {
            throw new Exception("NoSuchFieldException: " + name);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        private Field()
        {
        }

        public bool Accessible { get; set; }

        public bool GetBoolean(Java.Lang.Object obj)
        {
            throw new Java.Lang.Exception("IllegalAccessException");
        }
    }
}
