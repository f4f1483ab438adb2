/*
 * Acts by its own file name: setup, DeskFlash, or project builder.
 */
using System;
using System.IO;

namespace SampleProject
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (Path.GetFileNameWithoutExtension(typeof(Program).Assembly.Location).ToLowerInvariant())
            {
                case "setup": return SampleSetup.Run(args);
                case "deskflash": return SampleDeskFlash.Run(args);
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
