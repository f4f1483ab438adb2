using System;
using System.IO;

namespace SampleProject
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (Path.GetFileNameWithoutExtension(typeof(Program).Assembly.Location).Equals("setup", StringComparison.OrdinalIgnoreCase))
            {
                return SampleSetup.Run(args);
            }

            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SampleProject <folder>");
                return 1;
            }

            Console.WriteLine(Sample.Create(args[0]));
            return 0;
        }
    }
}
