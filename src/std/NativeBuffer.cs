/*
 * Declares a 24-byte opaque value type that mirrors a native C++ class; it has no managed fields,
 * and its destructor hook passes the pointer on to Module1.DestroyBuffer.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [UnsafeValueType]
    [NativeCppClass]
    internal struct NativeBuffer
    {
        [SpecialName]
        public static unsafe void DestructBuffer(NativeBuffer* buffer)
        {
            Module1.DestroyBuffer(buffer);
        }
    }
}
