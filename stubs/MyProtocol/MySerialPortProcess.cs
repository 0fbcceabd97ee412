// Stand-in for MyProtocol, the serial device layer of the fan hubs and LED controllers (not served):
// only the members the project calls. No port is opened; the devices are played through three
// settings a tester gives:
//   CAMV2_SERIAL_PRODUCTS        the products attached, "name=port" pairs separated by ';' in the
//                                order they are found, e.g. "Grid=COM3;HuePlus=COM4" (none when unset);
//   CAMV2_SERIAL_FRAMES_FILE     every frame written is appended there as one line, the port then
//                                the bytes in hex, e.g. "COM3 02 01 32" (default "serialframes.txt");
//   CAMV2_SERIAL_READINGS_FILE   the answers to read requests, one line each, "port | request | answer"
//                                with the bytes in hex, e.g. "COM3 | 01 01 | 04 B0 04 B0 00 C8"
//                                (default "serialreadings.txt"); read again at every request.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MyProtocol
{
    public static class MySerialPortProcess
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Port of the number-th (from 1) attached product of that name; null when there is none.
        /// </summary>
        public static string ProductInListFinder(string productName, int number)
        {
            string[] ports = (Environment.GetEnvironmentVariable("CAMV2_SERIAL_PRODUCTS") ?? "")
                .Split(';')
                .Select(pair => pair.Split('='))
                .Where(pair => pair.Length == 2 && pair[0].Trim() == productName)
                .Select(pair => pair[1].Trim())
                .ToArray();
            return number >= 1 && number <= ports.Length ? ports[number - 1] : null;
        }

        /// <summary>
        /// Writes one frame to the device on the port: the frame is recorded in the frames file.
        /// </summary>
        public static void Write(string port, byte[] frame)
        {
            string path = Environment.GetEnvironmentVariable("CAMV2_SERIAL_FRAMES_FILE") ?? "serialframes.txt";
            lock (_lock)
            {
                File.AppendAllText(path, port + " " + ToHex(frame) + "\n");
            }
        }

        /// <summary>
        /// Sends a read request to the device on the port and returns its answer, taken from the
        /// readings file; null when the file has no answer to that request (no device answered).
        /// </summary>
        public static byte[] Read(string port, byte[] request)
        {
            string path = Environment.GetEnvironmentVariable("CAMV2_SERIAL_READINGS_FILE") ?? "serialreadings.txt";
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (IOException)
            {
                return null;
            }
            string wanted = ToHex(request);
            foreach (string line in lines)
            {
                string[] fields = line.Split('|');
                if (fields.Length == 3 && fields[0].Trim() == port && ToHex(ParseHex(fields[1])) == wanted)
                    return ParseHex(fields[2]);
            }
            return null;
        }

        private static string ToHex(byte[] bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        private static byte[] ParseHex(string text)
        {
            return text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(hex => byte.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture))
                .ToArray();
        }
    }
}
