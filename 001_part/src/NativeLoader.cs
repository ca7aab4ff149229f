using System;
using System.Runtime.InteropServices;

public class NativeLoader
{
    [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr LoadLibrary(String dllToLoad);

    /// <summary>
    /// Export names are looked up as ANSI strings, so the procedure name must be marshalled as
    /// ANSI.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern IntPtr GetProcAddress(IntPtr hModule, String procedureName);

    [DllImport("kernel32", SetLastError = true)]
    static extern bool FreeLibrary(IntPtr hModule);

    /// <summary>
    /// Handle of the loaded module; IntPtr.Zero means no library is held.
    /// </summary>
    IntPtr _nativeLibraryHandle = new IntPtr();

    public void LoadLibraryFunc(string path)
    {
        _nativeLibraryHandle = LoadLibrary(path);
        if (_nativeLibraryHandle == IntPtr.Zero)
        {
            throw new System.Exception("Failed to load library: " + path);
        }
    }

    public void FreeLibrary()
    {
        if (_nativeLibraryHandle != IntPtr.Zero)
        {
            // The IntPtr argument selects the extern overload. Zeroing the handle afterwards makes
            // repeated FreeLibrary calls do nothing.
            FreeLibrary(_nativeLibraryHandle);
            _nativeLibraryHandle = IntPtr.Zero;
        }
    }

    public T GetFunction<T>(string functionName) where T : Delegate
    {
        // LoadLibraryFunc must have succeeded first.
        IntPtr functionPtr = GetProcAddress(_nativeLibraryHandle, functionName);

        if (functionPtr == IntPtr.Zero)
        {
            throw new Exception("Failed to get function: " + functionName);
        }

        // T must match the native function's signature. The delegate is only usable while the
        // library stays loaded.
        return Marshal.GetDelegateForFunctionPointer<T>(functionPtr);
    }
}
