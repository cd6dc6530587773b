// Stand-in for Unity's Unity.Collections: Allocator and a growable native byte buffer with a reader.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public unsafe struct UnsafeAppendBuffer : IDisposable
    {
        // State lives in native memory so copies (e.g. a readonly `using var` local) all see every resize.
        struct Header { public byte* Ptr; public int Length; public int Capacity; }

        Header* _header;

        // alignment and allocator are accepted for API shape; NativeMemory serves every allocation.
        public UnsafeAppendBuffer(int initialCapacity, int alignment, Allocator allocator)
        {
            _header = (Header*)NativeMemory.AllocZeroed((nuint)sizeof(Header));
            ResizeUninitialized(initialCapacity);
            _header->Length = 0;
        }

        public byte* Ptr => _header->Ptr;
        public int Length => _header->Length;

        public void ResizeUninitialized(int length)
        {
            if (length > _header->Capacity)
            {
                int grown = Math.Max(length, _header->Capacity * 2);
                _header->Ptr = (byte*)NativeMemory.Realloc(_header->Ptr, (nuint)grown);
                _header->Capacity = grown;
            }
            _header->Length = length;
        }

        public void Add(byte* ptr, int length)
        {
            int start = _header->Length;
            ResizeUninitialized(start + length);
            Buffer.MemoryCopy(ptr, _header->Ptr + start, length, length);
        }

        public Reader AsReader() => new Reader { Ptr = _header->Ptr, Size = _header->Length };

        public void Dispose()
        {
            if (_header != null)
            {
                NativeMemory.Free(_header->Ptr);
                NativeMemory.Free(_header);
                _header = null;
            }
        }

        public unsafe struct Reader
        {
            public byte* Ptr;
            public int Size;
            public int Offset;
        }
    }
}
