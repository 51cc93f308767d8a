using System;
using System.IO;
using System.Linq;

namespace ExitCodeHost
{
    /// <summary>
    /// Runs a program's Main in this process under mono and writes its whole return value to
    /// standard output: a Linux exit status keeps only the low byte, and the HResult that
    /// RetrievePackages returns on a failure, 0x80131500, has a low byte of 0.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int result = AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
            using (var output = new StreamWriter(Console.OpenStandardOutput()))
            {
                output.Write(result);
            }
            return result;
        }
    }
}
