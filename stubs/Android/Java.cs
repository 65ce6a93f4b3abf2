// Stand-in for the Java types of Mono.Android that 003 uses: Java.Lang.Object (base of every
// Android object), Java.Lang exceptions, Java.Util.UUID and the Java.IO file streams.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body is empty in this stub, whereas in Mono.Android disposing releases the handle to
        /// the object's Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    /// <summary>A 128-bit id; equal when the values are equal, whatever the case of the text.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value) { this.value = value; }

        public static UUID FromString(string name)
        {
            // Guid.TryParse also accepts forms that Java's UUID.fromString rejects, such as 32
            // digits without hyphens or a braced id.
            if (!Guid.TryParse(name, out var g))
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            return new UUID(g);
        }

        public override bool Equals(object obj) => obj is UUID u && u.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString("D");
    }
}

namespace Java.IO
{
    public class FileNotFoundException : Java.Lang.Exception
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>An open file of the phone, as a parcel hands it over.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal readonly string Path;
        internal FileDescriptor(string path) { Path = path; }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        public abstract int Read(byte[] buffer);
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);
    }

    public class FileInputStream : InputStream
    {
        readonly System.IO.Stream stream;
        public FileInputStream(string path) { stream = System.IO.File.OpenRead(path); }

        // Java answers -1 at the end of the file.
        public override int Read(byte[] buffer)
        {
            int n = stream.Read(buffer, 0, buffer.Length);
            // An empty buffer also gives -1 here, whereas Java's read answers 0 for a zero-length
            // buffer.
            return n == 0 ? -1 : n;
        }

        protected override void Dispose(bool disposing) { if (disposing) stream.Dispose(); }
    }

    public class FileOutputStream : OutputStream
    {
        readonly System.IO.Stream stream;
        public FileOutputStream(FileDescriptor fd) { stream = System.IO.File.Create(fd.Path); }

        public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing) { if (disposing) stream.Dispose(); }
    }
}
