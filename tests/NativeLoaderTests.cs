/*
 * Checks a native library loader against the system math library. A function fetched by name as a
 * delegate must match Math.Cos to 12 decimal places. A missing library, an unknown symbol and a
 * lookup after FreeLibrary must each throw an Exception, and the first two have their message
 * prefix checked. Calling FreeLibrary a second time must not throw.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

public class NativeLoaderTests
{
    /// <summary>
    /// Cdecl and the double(double) shape give the native signature that cos is called through.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate double Cos(double x);

    [Fact]
    public void LoadedFunctionGivesTheRightValue()
    {
        var loader = new NativeLoader();
        loader.LoadLibraryFunc("libm.so.6");
        Assert.Equal(Math.Cos(0.5), loader.GetFunction<Cos>("cos")(0.5), 12);
        loader.FreeLibrary();
    }

    [Fact]
    public void MissingLibraryThrows()
    {
        var e = Assert.Throws<Exception>(() => new NativeLoader().LoadLibraryFunc("libnothere.so"));
        Assert.StartsWith("Failed to load library", e.Message);
    }

    [Fact]
    public void UnknownFunctionThrows()
    {
        var loader = new NativeLoader();
        loader.LoadLibraryFunc("libm.so.6");
        var e = Assert.Throws<Exception>(() => loader.GetFunction<Cos>("no_such_function"));
        Assert.StartsWith("Failed to get function", e.Message);
        loader.FreeLibrary();
    }

    [Fact]
    public void AfterFreeLookupThrowsAndSecondFreeDoesNothing()
    {
        var loader = new NativeLoader();
        loader.LoadLibraryFunc("libm.so.6");
        loader.FreeLibrary();
        Assert.Throws<Exception>(() => loader.GetFunction<Cos>("cos"));
        loader.FreeLibrary();
    }
}
