using System;
using Helper;

namespace ToolsExample
{
    /// <summary>
    /// Calls each method of Helper.Tools once and prints what it returns. The number, when given,
    /// is written under HKEY_CURRENT_USER before the values are read back.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: ToolsExample.exe <subkey> <value name> [number]");
                return;
            }
            Console.WriteLine("IsWin11OrAbove: " + Tools.IsWin11OrAbove());
            if (args.Length > 2)
            {
                Console.WriteLine("SetRegistryDataInt: " + Tools.SetRegistryDataInt(args[0], args[1], args[2]));
            }
            Console.WriteLine("GetRegistryDataInt: " + Tools.GetRegistryDataInt(args[0], args[1]));
            Console.WriteLine("GetRegistryDataString: " + Tools.GetRegistryDataString(args[0], args[1]));
        }
    }
}
