using System;
using System.Threading;

namespace Cyvinix.PPC.HttpLocalAPI
{
    static class Program
    {
        /// <summary>
        /// Serves the pinpad on the port given as the first argument (8080 without one) until
        /// Ctrl+C.
        /// </summary>
        static void Main(string[] args)
        {
            using (ManualResetEvent stop = new ManualResetEvent(false))
            using (PpcHost host = new PpcHost(args.Length > 0 ? int.Parse(args[0]) : 8080))
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine(host.URL);
                stop.WaitOne();
            }
        }
    }
}
