using System;

namespace SampleProject
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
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
