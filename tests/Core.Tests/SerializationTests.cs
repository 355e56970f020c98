/*
 * Tests for Garberex.Serialization. HignSerializer and PHPSerializer write text,
 * FastBinarySerializer writes bytes, and every read returns a Result that is failed, rather than
 * an exception, on bad input. Envelope and Holder carry the shapes under test: private state with
 * no [Serializable], object-typed members whose runtime type must survive, shared and cyclic
 * references, and fields marked [NonSerialized] or [Ignore]. SimpleUser, Family and the sample
 * Program come from the library assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Garberex.Serialization;
using Xunit;

namespace Garberex.Tests
{
    /// <summary>
    /// The explicit values 1 and 7 make a wrong enum value, or an enum read back as a plain number,
    /// fail the comparisons.
    /// </summary>
    public enum Channel { Tcp = 1, Udp = 7 }

    /// <summary>Shaped like the Remoting messages: not [Serializable], private fields, a private constructor.</summary>
    public class Envelope
    {
        private long _Token;
        private object[] _Parameters;
        private object _Value;
        private List<string> _Names;
        private Dictionary<string, object> _Items;
        /// <summary>
        /// The public constructor writes "changed", yet the test reads "cache" after a round trip.
        /// The field is not restored, and the new instance still runs the initializer.
        /// </summary>
        [NonSerialized] private string _Cache = "cache";
        /// <summary>
        /// There is no initializer and the value is not written, so this field reads back as null.
        /// </summary>
        [Ignore] private string _Session;

        private Envelope() { }

        public Envelope(long token, object[] parameters, object value)
        {
            _Token = token; _Parameters = parameters; _Value = value; _Session = "s";
            _Names = new List<string> { "a", null };
            _Items = new Dictionary<string, object> { { "k", Channel.Udp } };
            _Cache = "changed";
        }

        public long Token => _Token;
        public object[] Parameters => _Parameters;
        public object Value => _Value;
        public List<string> Names => _Names;
        public Dictionary<string, object> Items => _Items;
        public string Cache => _Cache;
        public string Session => _Session;
    }

    /// <summary>
    /// Holder's object-typed members test runtime types. Other and Same pointing at one instance
    /// test that a shared reference comes back as a single object.
    /// </summary>
    public class Holder
    {
        public object Any { get; set; }
        public object[] List { get; set; }
        public Holder Other { get; set; }
        public Holder Same;
    }

    [Collection("Console")]
    public class SerializationTests
    {
        private static SimpleUser User()
        {
            return new SimpleUser { ID = 399, Username = "admin", Password = "admin", Fullname = "李雷", Memo = "系统管理员" };
        }

        [Fact]
        public void RoundTrips()
        {
            // Both text serializers go through the same SerializerBase calls. WriteString gives
            // text in Value, and ReadString gives the object.
            foreach (SerializerBase serializer in new SerializerBase[] { new HignSerializer(), new PHPSerializer() })
            {
                var text = serializer.WriteString(User());
                var user = serializer.ReadString<SimpleUser>(text.Value).Value;
                Assert.Equal(User().ToString(), user.ToString());
                // User() never sets _Fields, so 3, 4, 5 is SimpleUser's own content, and it must
                // survive each round trip.
                Assert.Equal(new[] { 3, 4, 5 }, user._Fields);
            }

            Family family = new Family { FamilyName = "LOVE" };
            // Father and Mother both point back to family, which forms a cycle. Sun is left unset
            // and must read back as null.
            family.Father = new Male { Family = family, Name = "LiTonk", Sex = 'M', Money = 12345654321M, Height = 175.5 };
            family.Mother = new Female { Family = family, Name = "HanMeiMei" };
            var hign = new HignSerializer();
            var read = hign.ReadString<Family>(hign.WriteString(family).Value).Value;
            Assert.Same(read, read.Father.Family);
            Assert.Same(read, read.Mother.Family);
            Assert.True(read.Father.Sex == 'M' && read.Father.Money == 12345654321M && read.Father.Height == 175.5 && read.Sun == null);

            var binary = new FastBinarySerializer();
            // The parameters mix an int, a string and null, and Value holds a decimal, all in
            // object-typed fields.
            var envelope = binary.FastReadBytes<Envelope>(binary.FastWriteBytes(new Envelope(42, new object[] { 1, "two", null }, 2.5m)));
            Assert.Equal(42, envelope.Token);
            Assert.Equal(new object[] { 1, "two", null }, envelope.Parameters);
            Assert.Equal(2.5m, envelope.Value);

            // The closing brace is missing, so the read fails.
            Assert.True(hign.ReadString<SimpleUser>("{ID:399,Username:\"admin\"").IsFailed);
        }

        [Fact]
        public void ProgramMainPrintsEveryTest()
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            Console.SetOut(output);
            // One empty input line is supplied so that a console read in Main gets an answer
            // instead of waiting.
            Console.SetIn(new StringReader(Environment.NewLine));
            try
            {
                typeof(SimpleUser).Assembly.GetType("Garberex.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            finally { Console.SetOut(oldOut); }
            string text = output.ToString();
            foreach (var title in new[] { "Write Test", "Read Test", "Write Value Test", "Read Value Test", "Hign ", "PHP ", "Simple ", "Complex " })
                Assert.Contains(title, text);
            // "Length:0" must not appear, so none of the printed writes may be empty.
            Assert.DoesNotContain("Length:0", text);
        }

        [Fact]
        public void BinaryKeepsRuntimeTypesAndSkipsMarkedFields()
        {
            var binary = new FastBinarySerializer();
            var stamp = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // 7 and 7L must stay int and long, and the char, enum, UTC DateTime, arrays and null
            // must each keep their runtime type.
            object[] parameters = { 7, 7L, 'c', Channel.Udp, stamp, new byte[] { 1, 2 }, new[] { "x" }, null };
            var read = binary.FastReadBytes<Envelope>(binary.FastWriteBytes(new Envelope(1, parameters, new Holder { Any = (short)3 })));

            Assert.Equal(parameters.Select(p => p == null ? null : p.GetType()), read.Parameters.Select(p => p == null ? null : p.GetType()));
            Assert.Equal(parameters, read.Parameters);
            Assert.Equal(DateTimeKind.Utc, ((DateTime)read.Parameters[4]).Kind);
            // A short inside a Holder inside an object field checks that nested runtime types
            // survive too.
            Assert.Equal((short)3, ((Holder)read.Value).Any);
            Assert.Equal(new List<string> { "a", null }, read.Names);
            Assert.Equal(Channel.Udp, read.Items["k"]);
            Assert.Equal("cache", read.Cache);
            Assert.Null(read.Session);
        }

        [Fact]
        public void BinaryReadsFramesFilesAndUntypedWrites()
        {
            var binary = new FastBinarySerializer(System.Text.Encoding.Default);
            byte[] frame = binary.FastWriteBytes((object)new Envelope(5, new object[0], "v"));
            byte[] buffer = new byte[frame.Length + 20];
            // The frame sits at offset 10 of a larger buffer. The stream exposes only that window,
            // so the read must start at the stream's own position.
            Array.Copy(frame, 0, buffer, 10, frame.Length);
            Assert.Equal(5, binary.Read<Envelope>(new MemoryStream(buffer, 10, frame.Length)).Value.Token);

            string path = Path.GetTempFileName();
            try
            {
                Assert.True(binary.Write(path, new Envelope(6, null, null)).IsSucceed);
                var fromFile = binary.Read<Envelope>(path);
                Assert.True(fromFile.IsSucceed && fromFile.Value.Token == 6 && fromFile.Value.Parameters == null);
            }
            finally { File.Delete(path); }
            // The file was deleted in finally, so reading the path now gives a failed result
            // instead of throwing.
            Assert.True(binary.Read<Envelope>(path).IsFailed);
        }

        [Fact]
        public void HignKeepsRuntimeTypesAndSharedObjects()
        {
            var hign = new HignSerializer();
            var shared = new Holder { Any = "x" };
            // The string mixes a comma, bracket, quote and backslash to test escaping. Other and
            // Same are the same instance.
            var value = new Holder { Any = 'q', List = new object[] { 1.5m, "a,b]\"c\\", null }, Other = shared, Same = shared };
            var read = hign.ReadString<Holder>(hign.WriteString(value).Value).Value;
            Assert.Equal('q', read.Any);
            Assert.Equal(value.List, read.List);
            Assert.Same(read.Other, read.Same);
        }

        [Fact]
        public void PhpTextUsesUtf8ByteLengthsAndReadsPhpOutput()
        {
            var php = new PHPSerializer();
            // PHP lengths count UTF-8 bytes: the two characters take three bytes each, so the
            // length is 6.
            Assert.Equal("s:6:\"李雷\";", php.WriteString("李雷").Value);
            // Text as written by PHP: an object with 3 members, where _Fields is an array with key
            // 0 and value 9.
            var user = php.ReadString<SimpleUser>("O:10:\"SimpleUser\":3:{s:2:\"ID\";i:7;s:8:\"Fullname\";s:6:\"李雷\";s:7:\"_Fields\";a:1:{i:0;i:9;}}").Value;
            Assert.True(user.ID == 7 && user.Fullname == "李雷" && user._Fields.SequenceEqual(new[] { 9 }));
        }

        [Fact]
        public void MalformedInputGivesFailedResults()
        {
            var hign = new HignSerializer();
            var php = new PHPSerializer();
            var binary = new FastBinarySerializer();
            // These bytes are used twice: truncated by three bytes below, and read as an unrelated
            // type.
            byte[] bytes = binary.FastWriteBytes(new Envelope(1, new object[] { 1 }, null));

            Assert.True(hign.ReadString<int[]>("[1}").IsFailed);                               // wrong closing bracket
            Assert.True(hign.ReadString<SimpleUser>("{Nobody:1}").IsFailed);                  // unknown member
            Assert.True(hign.ReadString<SimpleUser>("{ID:1}x").IsFailed);                     // text after the value
            Assert.True(php.ReadString<string>("s:2:\"李\";").IsFailed);                       // char count instead of bytes
            Assert.True(php.ReadString<string>("s:999999:\"x\";").IsFailed);                  // length past the end
            Assert.True(binary.Read<Envelope>(new MemoryStream(bytes, 0, bytes.Length - 3)).IsFailed);
            Assert.True(binary.Read<SimpleUser>(new MemoryStream(bytes)).IsFailed);           // another type
            // Binary ReadString expects base64 text, so this input fails.
            Assert.True(binary.ReadString<Envelope>("not base64!").IsFailed);
        }
    }
}
