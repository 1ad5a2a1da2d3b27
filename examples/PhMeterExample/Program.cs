/*
 * Builds the four request packets of a meter session (connect, read a point, set the clock,
 * disconnect) and prints each as one uppercase hex string, then decodes every command-line
 * argument as a reply and prints its fields.
 */
using System;
using System.Collections.Generic;
using PhProtocol;

namespace PhMeterExample
{
    // Plays the caller of the library: no device is opened, the packets and replies are only printed.
    class Program
    {
        static void Main(string[] args)
        {
            // Connect comes first and disconnect last, as in a session, but the bytes are only
            // printed.
            List<byte>[] packets =
            {
                Analyse.USB(Analyse._LinkState.connect),
                Analyse.ReadPoint(),
                Analyse.WriteNowTime(),
                Analyse.USB(Analyse._LinkState.disconnect),
            };
            foreach (List<byte> packet in packets)
                Console.WriteLine(Convert.ToHexString(packet.ToArray()));

            foreach (string arg in args)
            {
                // Spaces are stripped so "00 01 02" and "000102" parse alike; an odd digit count
                // or a non-hex character makes FromHexString throw and ends the run.
                Analyse._Member data = Analyse.AnalysisRealPoint(Convert.FromHexString(arg.Replace(" ", "")));
                Console.WriteLine("Item: " + data.Item);
                Console.WriteLine("Ph_data: " + data.Ph_data);
                Console.WriteLine("mV_data: " + data.mV_data);
                Console.WriteLine("Temp_data: " + data.Temp_data);
                Console.WriteLine("Temp_unit: " + data.Temp_unit);
                Console.WriteLine("PhConncect: " + data.PhConncect);
                Console.WriteLine("TempConnect: " + data.TempConnect);
                Console.WriteLine("PhOver: " + data.PhOver);
                Console.WriteLine("mVOver: " + data.mVOver);
                Console.WriteLine("TempOver: " + data.TempOver);
                Console.WriteLine("PhAtc: " + data.PhAtc);
                Console.WriteLine("crc16: " + data.crc16.ToString("X4"));
            }
        }
    }
}
