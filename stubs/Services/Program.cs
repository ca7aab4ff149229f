// Stand-in servers as a program: dotnet run --project stubs/Services -- 5080
// prints the address it listens on and runs until stopped.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Services
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            WebApplication app = StandInServices.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
