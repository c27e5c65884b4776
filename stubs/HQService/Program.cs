// Stand-in for the maker's HQ web service, which can't be had here. It answers the SOAP 1.1
// requests of the library's WCF client (ServiceReference.TalvaToClient) from the files in a data
// folder: firmwares.xml (the firmware and bootloader list), images/ (the firmware files),
// messages.xml (the messages to users), diy-extras.txt (DIY ids allowed extra sensors or
// buttons); settings/ and feedback/ are written by the calls.
//   usage: HQService <url, e.g. http://127.0.0.1:5080> <data folder>
using System;
using System.IO;

namespace TalvaTo.HQService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: HQService <url, e.g. http://127.0.0.1:5080> <data folder>");
                Environment.Exit(2);
            }
            HQServer.Create(args[0], Path.GetFullPath(args[1])).Run();
        }
    }
}
