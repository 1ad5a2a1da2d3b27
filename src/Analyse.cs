/*
 * Builds fixed 65-byte command packets and decodes one kind of measurement reply, all through
 * static methods with no shared state. Every packet built here has the same layout: a 0x00 lead
 * byte, a three-letter ASCII command plus any payload, two checksum bytes from
 * Crc16.ComputeChecksum over the command and payload only, then 0x23 fill bytes up to 65 in total.
 * ReadPoint, USB and WriteNowTime each produce one such packet. AnalysisRealPoint turns a reply
 * whose bytes 1 to 3 spell D2W into a _Member holding three scaled readings, a unit and status
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PhProtocol
{
    public class Analyse
    {        
        /// <summary>
        /// Chosen by USB: connect is sent as payload byte 0x01 and disconnect as 0x00.
        /// </summary>
        public enum _LinkState
        {
            disconnect,
            connect,
        }

        /// <summary>
        /// Result of AnalysisRealPoint; for a reply without the D2W header every field keeps its
        /// default of zero, false or null.
        /// </summary>
        public class _Member
        {         
            public ushort Number { get; set; }
            public ushort Item { get; set; }
            public float Ph_data { get; set; }
            public float mV_data { get; set; }
            public float Temp_data { get; set; }
            public string Temp_unit { get; set; }
            public string Time { get; set; }
            public string Date { get; set; }
            public bool PhConncect { get; set; }
            public bool TempConnect { get; set; }
            public bool PhOver {get; set;}
            public bool mVOver { get; set;}
            public bool TempOver{ get; set;}
            public bool PhAtc { get; set; }
            public ushort crc16 {get;set;}
            public bool LowEffect { get; set; }
            public bool HighEffect { get; set; }
        }
        /// <summary>
        /// Packet layout is 0x00, C2R, two CRC bytes, then 59 fill bytes at indexes 6 to 64, for 65
        /// in total.
        /// </summary>
        public static List<byte> ReadPoint()
        {
            List<byte> packet = new List<byte>();

            string realDataInquire = "C2R";
            byte[] command = System.Text.Encoding.UTF8.GetBytes(realDataInquire);

            packet.Add(0x00);
            packet.Add(command[0]);
            packet.Add(command[1]);
            packet.Add(command[2]);
            // ComputeChecksum returns its CRC byte-swapped, so writing the high byte of the
            // returned value first puts the CRC's low byte first in the packet.
            UInt16 crc16 = Crc16.ComputeChecksum(command, 3);
            packet.Add((byte)(crc16 >> 8));
            packet.Add((byte)(crc16 & 0x00ff));
            for (int i = 6; i < 65; i++)
                packet.Add(0x23);

            return packet;
        }

        /// <summary>
        /// Reads indexes up to 22, so the buffer needs at least 23 bytes; index 0 is not examined,
        /// and any header other than D2W in bytes 1 to 3 returns an empty _Member.
        /// </summary>
        public static _Member AnalysisRealPoint(byte[] buffer)
        {
            _Member Data = new _Member();            

            if (buffer[1] == 'D')
            {

                if (buffer[2] == '2')
                {
                    {
                        if (buffer[3] == 'W')
                        {

                            Data.Item = buffer[4];

                            // Each reading is a signed big-endian 16-bit mantissa followed by a
                            // signed decimal exponent, giving mantissa / 10^exponent: bytes 0x02
                            // 0xBC 0x02 give 700 / 100 = 7.00, bytes 0xFF 0x9C 0x01 give -100 / 10
                            // = -10.0, and a negative exponent multiplies instead.
                            UInt16 mantissa = buffer[5];
                            mantissa <<= 8;
                            mantissa += buffer[6];
                            Int16 exponent = (sbyte)buffer[7];
                            Data.Ph_data = (float)((Int16)mantissa / Math.Pow(10, (Int16)exponent));


                            mantissa = buffer[8];
                            mantissa <<= 8;
                            mantissa += buffer[9];
                            exponent = (sbyte)buffer[10];
                            Data.mV_data = (float)((Int16)mantissa / Math.Pow(10, (Int16)exponent));

                            mantissa = buffer[11];
                            mantissa <<= 8;
                            mantissa += buffer[12];
                            exponent = (sbyte)buffer[13];
                            Data.Temp_data = (float)((Int16)mantissa / Math.Pow(10, (Int16)exponent));

                            // Any unit code other than 0 or 1 leaves Temp_unit null.
                            switch (buffer[14])
                            {
                                case 0:
                                    Data.Temp_unit = "℃";
                                    break;
                                case 1:
                                    Data.Temp_unit = "℉";
                                    break;
                            }

                            // In each of these six flag bytes only the exact value 0x01 gives
                            // true; any other value gives false.
                            if (buffer[15] == 0x01) Data.PhConncect = true;
                            else Data.PhConncect = false;

                            if (buffer[16] == 0x01) Data.TempConnect = true;
                            else Data.TempConnect = false;

                            if (buffer[17] == 0x01) Data.PhOver = true;
                            else Data.PhOver = false;

                            if (buffer[18] == 0x01) Data.mVOver = true;
                            else Data.mVOver = false;

                            if (buffer[19] == 0x01) Data.TempOver = true;
                            else Data.TempOver = false;

                            if (buffer[20] == 0x01) Data.PhAtc = true;
                            else Data.PhAtc = false;

                            // The reply's checksum arrives low byte first at index 21 and high
                            // byte at index 22, and is stored as the plain 16-bit value, unlike
                            // the byte-swapped value ComputeChecksum returns.
                            Int16 crc = buffer[22];
                            crc <<= 8;
                            crc += buffer[21];
                            Data.crc16 = (ushort)crc;
                        }

                    }
                }
            }
            return Data;
        }

        /// <summary>
        /// Payload is the local clock as one byte each: year modulo 100, month, day, weekday, hour,
        /// minute and second; the packet is 0x00, 10 bytes, 2 CRC bytes and 52 fill bytes, 65 in
        /// all.
        /// </summary>
        public static List<byte> WriteNowTime()
        {
            List<byte> Info = new List<byte>();
            byte[] write_time = new byte[10];
            UInt16 j = 0;
            write_time[j++] = (byte)'C';
            write_time[j++] = (byte)'3';
            write_time[j++] = (byte)'W';

            DateTime now = DateTime.Now;
            write_time[j++] = (byte)(now.Year % 100);
            write_time[j++] = (byte)(now.Month % 100);
            write_time[j++] = (byte)(now.Day % 100);
            // Gives 1 for Monday through 7 for Sunday, whereas the DayOfWeek enum numbers Sunday
            // as 0.
            int weekday = 0;
            switch (now.DayOfWeek.ToString())
            {
                case "Monday":
                    weekday = 1;
                    break;
                case "Tuesday":
                    weekday = 2;
                    break;
                case "Wednesday":
                    weekday = 3;
                    break;
                case "Thursday":
                    weekday = 4;
                    break;
                case "Friday":
                    weekday = 5;
                    break;
                case "Saturday":
                    weekday = 6;
                    break;
                case "Sunday":
                    weekday = 7;
                    break;
            }
            write_time[j++] = (byte)(weekday % 100);
            write_time[j++] = (byte)(now.Hour % 100);
            write_time[j++] = (byte)(now.Minute % 100);
            write_time[j++] = (byte)(now.Second % 100);



            Info.Add(0X00);
            for (j = 0; j < write_time.Length; j++)

                Info.Add(write_time[j]);
            UInt16 crc16 = Crc16.ComputeChecksum(write_time, (ushort)(write_time.Length));
            Info.Add((byte)(crc16 >> 8));
            Info.Add((byte)(crc16 & 0x00ff));

            // Index 13 is the first free position (1 lead byte, 10 payload bytes, 2 CRC bytes), so
            // the fill runs through index 64.
            for (j = (UInt16)(write_time.Length + 3); j < 65; j++)
                Info.Add(0x23);


            return Info;
        }

        /// <summary>
        /// Sends C1W with one state byte; 1 + 4 + 2 + 58 fill bytes makes 65.
        /// </summary>
        public static List<byte> USB(_LinkState state)
        {
            List<byte> Info = new List<byte>();
            byte[] usb = new byte[4];

            UInt16 j = 0;
            usb[j++] = (byte)'C';
            usb[j++] = (byte)'1';
            usb[j++] = (byte)'W';

            if (state == _LinkState.connect)
                usb[j++] = 0X01;
            else
                usb[j++] = 0X00;

            Info.Add(0X00);
            for (j = 0; j < usb.Length; j++)

                Info.Add(usb[j]);
            UInt16 crc16 = Crc16.ComputeChecksum(usb, (ushort)(usb.Length));
            Info.Add((byte)(crc16 >> 8));
            Info.Add((byte)(crc16 & 0x00ff));

            for (j = (UInt16)(usb.Length + 3); j < 65; j++)
                Info.Add(0x23);


            return Info;
        }

        public class Crc16
        {
            /// <summary>
            /// Runs the Modbus CRC-16 steps (start 0xFFFF, reflected polynomial 0xA001, no final
            /// XOR) over each byte of data, then swaps the two result bytes, so a CRC of 0x1234 is
            /// returned as 0x3412.
            /// </summary>
            public static UInt16 ComputeChecksum(byte[] data, UInt16 length)
            {
                int crc = 0xFFFF;              
                for (int i = 0; i < data.Length; ++i)
                {
                    crc = (crc ^ data[i]);

                    // Each of the eight steps shifts right one bit and XORs in the polynomial when
                    // the bit shifted out was 1.
                    for (int j = 0; j < 8; ++j, crc &= 0xFFFF)
                    {
                        int flag = (crc) & 0x1;
                        crc = crc >> 1;
                        crc &= 0x7FFF;
                        if (flag == 1)
                        {
                            crc ^= 0xA001; // POLY
                        }
                        crc &= 0xFFFF;
                    }
                }
                // Shifting the Int16 can wrap it to a negative value; the final cast to UInt16
                // keeps the same bit pattern.
                byte[] getByte = new byte[2];
                getByte[1] = (byte)(crc >> 8 & 0xff);
                getByte[0] = (byte)(crc & 0xff);

                Int16 CRC_16 = getByte[0];

                CRC_16 <<= 8;
                CRC_16 += getByte[1];
                return (UInt16)CRC_16;
            }         
        }
    }    
}
