/*
 * Opens the serial port that contolCom finds at the baud given first. Then it prints GetComVal for
 * each following MOD and ADR pair, with ADR parsed as hex, and closes the port.
 */
using System;

namespace GUI5R7529
{
    // dotnet run --project example -- BAUD MOD ADR [MOD ADR]...
    class Program
    {
        static void Main(string[] args)
        {
            contolCom.SetBaud(int.Parse(args[0]));
            string port = contolCom.PortFind();
            Console.WriteLine(port);
            if (!contolCom.OpenCom(port))
            {
                Console.WriteLine("Can't open " + port);
                return;
            }
            // Pairs start at index 1, and k + 1 < args.Length drops a trailing MOD that has no
            // ADR.
            for (int k = 1; k + 1 < args.Length; k += 2)
            {
                // HexNumber takes digits without a 0x prefix, so "10" becomes 16.
                short adr = Int16.Parse(args[k + 1], System.Globalization.NumberStyles.HexNumber);
                Console.WriteLine(contolCom.GetComVal(args[k], adr));
            }
            contolCom.CloseCom();
        }
    }
}
