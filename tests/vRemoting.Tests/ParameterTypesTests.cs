/*
 * Sends a mixed set of values through ParameterTypes.SendParameters and reads them back with
 * ReceiveParameters from the same MemoryStream. It checks that each value returns with its exact
 * runtime type and value. It also checks that the reader consumes only the bytes the parameters
 * took, and that bad input fails with a specific exception.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using vRemotingTest.Comm;
using Xunit;

namespace Garberex.DataComm.vRemoting.Tests
{
    public class ParameterTypesTests
    {
        class Plain { }

        [Fact]
        public void EveryValueKindKeepsItsExactTypeAndTheReaderStopsAtItsOwnBytes()
        {
            DateTime local = new DateTime(2024, 2, 29, 13, 14, 15, DateTimeKind.Local);
            // The set covers null, DBNull, a lone surrogate char, every integral width including
            // sign edges, NaN, a decimal with a trailing zero, a Local DateTime, non-ASCII text,
            // an enum, an array and a serializable struct.
            object[] values = { null, DBNull.Value, true, '\uD800', (sbyte)-8, (byte)200, (short)-300, (ushort)60000, -70000, 4000000000u,
                -5000000000L, ulong.MaxValue, 1.5f, double.NaN, 1.10m, local, "文字 text", DayOfWeek.Friday, new[] { 2, 3 }, new Rectangle(3, 4) { Area = 12 } };
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            ParameterTypes.SendParameters(writer, values);
            writer.Write((byte)0x5A);
            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);

            object[] read = ParameterTypes.ReceiveParameters(reader);

            Assert.Equal(0x5A, reader.ReadByte());
            Assert.Equal(values.Length, read.Length);
            for (int i = 0; i < values.Length; i++)
            {
                // Equality alone is not enough here: the type check makes sure (byte)200 comes
                // back as a byte and not as a wider integer.
                Assert.Equal(values[i]?.GetType(), read[i]?.GetType());
                Assert.Equal(values[i], read[i]);
            }
            // 1.10m equals 1.1m, so the decimal scale is checked through its text.
            Assert.Equal("1.10", read[14].ToString());
            // DateTime equality ignores Kind, so Kind is checked on its own.
            Assert.Equal(DateTimeKind.Local, ((DateTime)read[15]).Kind);
        }

        [Fact]
        public void BrokenStreamsAndUnserializableValuesFail()
        {
            // ReceiveParameters must reject these five bytes with InvalidDataException instead of
            // returning values.
            Assert.Throws<InvalidDataException>(() => ParameterTypes.ReceiveParameters(new BinaryReader(new MemoryStream(new byte[] { 1, 0, 0, 0, 99 }))));
            MemoryStream stream = new MemoryStream();
            ParameterTypes.SendParameters(new BinaryWriter(stream), new object[] { new[] { 1, 2, 3 } });
            // Dropping the last byte of a valid one-array message must make the reader run out
            // (EndOfStreamException) rather than return a partial array.
            byte[] cut = new byte[stream.Length - 1];
            Array.Copy(stream.ToArray(), cut, cut.Length);
            Assert.Throws<EndOfStreamException>(() => ParameterTypes.ReceiveParameters(new BinaryReader(new MemoryStream(cut))));
            // Plain has no [Serializable], so sending it must fail on the writing side.
            Assert.Throws<SerializationException>(() => ParameterTypes.SendParameters(new BinaryWriter(new MemoryStream()), new object[] { new Plain() }));
        }
    }
}
