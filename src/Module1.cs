/// <summary>
/// Destructors of the native values left from the C++/CLI origin.
/// The plug-in keeps no native storage behind them, so each one
/// returns the value it is handed to its empty state.
/// </summary>
internal static unsafe class Module1
{
    internal static void DestroyHandle(ATL.NativeHandle* handle)
    {
        *handle = default(ATL.NativeHandle);
    }

    internal static void DestroyBuffer(std.NativeBuffer* buffer)
    {
        *buffer = default(std.NativeBuffer);
    }
}
