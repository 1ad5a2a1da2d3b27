/*
 * Pins down Analyse's wire format by rebuilding expected bytes by hand. Each request is a 0x00
 * byte, an ASCII header, a payload and a CRC sent high byte first, padded with 0x23 to 65 bytes.
 * The clock packet is rebuilt around the current time, and replies are hand-made arrays checked
 * field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PhProtocol.Tests
{
    public class AnalyseTests
    {
        // 0x00, the given bytes, then 0x23 filler up to 65 bytes.
        private static List<byte> Packet(params byte[] body)
        {
            List<byte> packet = new List<byte> { 0x00 };
            packet.AddRange(body);
            // For ReadPoint the body is five bytes, so 65 - 6 = 59 filler bytes; a body over 64
            // bytes gives a negative count and Repeat throws.
            packet.AddRange(Enumerable.Repeat((byte)0x23, 65 - packet.Count));
            return packet;
        }

        [Fact]
        public void ReadPointAsksForAReading()
        {
            Assert.Equal(Packet((byte)'C', (byte)'2', (byte)'R', 0x14, 0x89), Analyse.ReadPoint());
        }

        [Theory]
        [InlineData(Analyse._LinkState.connect, 0x01, 0xBB, 0x9F)]
        [InlineData(Analyse._LinkState.disconnect, 0x00, 0x7A, 0x5F)]
        public void UsbConnectsOrDisconnects(Analyse._LinkState state, byte flag, byte crcHigh, byte crcLow)
        {
            // The CRC covers the header and flag but not the leading 0x00: 'C','1','W',0x01 gives
            // 0xBB9F, the second Crc16 case.
            Assert.Equal(Packet((byte)'C', (byte)'1', (byte)'W', flag, crcHigh, crcLow), Analyse.USB(state));
        }

        private static List<byte> TimePacket(DateTime now)
        {
            // DayOfWeek numbers Sunday 0, so Sunday becomes 7 while Monday to Saturday stay 1 to
            // 6.
            byte weekday = (byte)(now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek);
            byte[] payload = { (byte)'C', (byte)'3', (byte)'W', (byte)(now.Year % 100), (byte)now.Month,
                (byte)now.Day, weekday, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            ushort crc = Analyse.Crc16.ComputeChecksum(payload, (ushort)payload.Length);
            return Packet(payload.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray());
        }

        [Fact]
        public void WriteNowTimeSetsTheMeterClock()
        {
            DateTime before = DateTime.Now;
            List<byte> packet = Analyse.WriteNowTime();
            DateTime after = DateTime.Now;

            // The clock is read on both sides of the call, so a second ticking over during it
            // still matches one of the two packets.
            Assert.Contains(packet, new[] { TimePacket(before), TimePacket(after) });
        }

        [Theory]
        [InlineData(0, "℃")]
        [InlineData(1, "℉")]
        [InlineData(2, null)]
        public void AnalysisRealPointParsesAReply(byte unit, string expectedUnit)
        {
            // The layout is 0x00, the header, the item, three groups of a signed big-endian 16-bit
            // value and a signed power-of-ten exponent, the unit byte, six status bytes, and a CRC
            // stored low byte first.
            byte[] reply = { 0x00, (byte)'D', (byte)'2', (byte)'W', 0x03,
                0x02, 0xBC, 0x02,   // 700 / 10^2
                0xFF, 0x38, 0x01,   // -200 / 10^1
                0x00, 0x19, 0xFF,   // 25 / 10^-1
                unit, 0x01, 0x00, 0x02, 0x01, 0xFF, 0x01, 0x34, 0x92 };

            Analyse._Member m = Analyse.AnalysisRealPoint(reply);

            Assert.Equal(3, m.Item);
            Assert.Equal(7.00f, m.Ph_data);
            Assert.Equal(-20.0f, m.mV_data);
            Assert.Equal(250f, m.Temp_data);
            Assert.Equal(expectedUnit, m.Temp_unit);
            // Only the 0x01 bytes read as true here; 0x02 and 0xFF both come out false.
            Assert.Equal(new[] { true, false, false, true, false, true },
                new[] { m.PhConncect, m.TempConnect, m.PhOver, m.mVOver, m.TempOver, m.PhAtc });
            Assert.Equal(0x9234, m.crc16);
        }

        [Fact]
        public void AnalysisRealPointIgnoresAnotherHeader()
        {
            // The third header byte is 0x01 instead of 'W', so nothing is decoded and every field
            // keeps its default.
            byte[] reply = Enumerable.Repeat((byte)0x01, 23).ToArray();
            reply[1] = (byte)'D';
            reply[2] = (byte)'2';

            Analyse._Member m = Analyse.AnalysisRealPoint(reply);

            Assert.Equal(0, m.Item);
            Assert.Equal(0f, m.Ph_data);
            Assert.Null(m.Temp_unit);
            Assert.False(m.PhConncect || m.PhAtc);
            Assert.Equal(0, m.crc16);
        }

        [Theory]
        [InlineData(new byte[] { (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9' }, 0x374B)]
        [InlineData(new byte[] { (byte)'C', (byte)'1', (byte)'W', 0x01 }, 0xBB9F)]
        public void Crc16IsModbusByteSwapped(byte[] data, int expected)
        {
            Assert.Equal(expected, Analyse.Crc16.ComputeChecksum(data, (ushort)data.Length));
        }
    }
}
