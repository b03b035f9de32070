/*
 * Declares a 4-byte opaque value type that mirrors a native C++ class; its destructor hook passes
 * the pointer on to Module1.DestroyHandle.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct NativeHandle
    {
        [SpecialName]
        public static unsafe void DestructHandle(NativeHandle* handle)
        {
            Module1.DestroyHandle(handle);
        }
    }
}
