// Stands in for the Java binding base types (Java.Lang.Object) and the Java.IO readers, which read the real file.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}

namespace Java.IO
{
    public abstract class Reader : Java.Lang.Object
    {
        internal TextReader Text;

        public override void Dispose()
        {
            Text?.Dispose();
        }
    }

    public class FileReader : Reader
    {
        public FileReader(string fileName)
        {
            Text = new StreamReader(fileName);
        }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader @in, int size)
        {
            Text = @in.Text;
        }

        public string ReadLine() => Text.ReadLine();
    }
}
