/*
 * Declares delegate types matching the C prototypes, then loads, looks up and calls through one
 * loader, freeing it only after the last call.
 */
using System;
using System.Runtime.InteropServices;

// Loads the C maths library through NativeLoader, calls cos and pow, and frees it.
static class Program
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate double Cos(double x);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate double Pow(double x, double y);

    static void Main()
    {
        var loader = new NativeLoader();
        loader.LoadLibraryFunc("libm.so.6");
        // Expected results: cos(0) is 1, cos(pi) is -1 and pow(2, 10) is 1024.
        Console.WriteLine("cos(0) = " + loader.GetFunction<Cos>("cos")(0));
        Console.WriteLine("cos(pi) = " + loader.GetFunction<Cos>("cos")(Math.PI));
        Console.WriteLine("pow(2, 10) = " + loader.GetFunction<Pow>("pow")(2, 10));
        loader.FreeLibrary();
        Console.WriteLine("freed");
    }
}
