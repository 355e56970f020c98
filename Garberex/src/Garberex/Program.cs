/*
 * Compares two serializers, HignSerializer and PHPSerializer, on a flat SimpleUser record and on a
 * nested Family object graph. Main runs four passes in fixed order: write comparison, read
 * comparison, then write and read of flat versus nested data with HignSerializer alone. Every pass
 * hands CodeTimer.TimeLine a lambda to run 100000 times. Write passes add each output string's
 * length to a ref counter and print the per-call average. Read passes serialize once up front so
 * that only deserialization is timed.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Garberex.Dynamic;
using Garberex.Serialization;
using Garberex;

namespace Garberex
{
    class Program
    {
        private static Male CreateFather(Family family)
        {
            return new Male() { Family = family, Name = "LiTonk", Age = 40, Sex = 'M', Money = 12345654321M, Weight = 75, Height = 175,Title="Father" };
        }

        private static Female CreateMother(Family family)
        {
            return new Female() { Family = family, Name = "HanMeiMei", Age = 36, Sex = 'F', Money = 456541, Weight = 50, Height = 165, Title = "Mother" };
        }

        private static Male CreateSun(Family family)
        {
            return new Male() { Family = family, Name = "LiLei", Age = 16, Sex = 'M', Money = 121, Weight = 54, Height = 170, Title = "Sun" };
        }

        private static Family CreateLiLeiFamily()
        {
            // The family is created before its members so that each member can be given a
            // reference back to it; the graph therefore has cycles such as Family to Father to
            // Family.
            Family family = new Family();
            family.FamilyName = "LOVE";
            family.Father = CreateFather(family);
            family.Mother = CreateMother(family);
            family.Sun = CreateSun(family);

            return family;
        }

        /// <summary>
        /// A List&lt;string&gt; that also carries its own string property, so its state is both the
        /// list items and MyProperty.
        /// </summary>
        public class TTT : List<string>
        {
            public string MyProperty { get; set; }
        }

        static void WriteTest()
        {
            SimpleUser value = new SimpleUser()
            {
                ID = 399,
                Username = "admin",
                Password = "admin",
                Fullname = "李雷",
                Memo = "系统管理员",
            };

            HignSerializer hignSer = new HignSerializer();
            PHPSerializer phpSer = new PHPSerializer();

            long hignLength = 0;
            // A new serializer is built inside each lambda call, so construction cost is part of
            // this timing, unlike ReadTest, which reuses one instance.
            CodeTimer.TimeLine("Hign", 100000, r => WriteTest(value, new HignSerializer(), ref hignLength));
            long phpLength = 0;
            CodeTimer.TimeLine("PHP", 100000, r => WriteTest(value, new PHPSerializer(), ref phpLength));
            // Integer division gives the average length per call, for example a total of 4650000
            // characters over 100000 runs prints 46.
            Console.WriteLine("Hign Length:{0}", hignLength / 100000);
            Console.WriteLine("PHP Length:{0}", phpLength / 100000);


            Console.WriteLine();
        }


        static void ReadTest()
        {
            SimpleUser value = new SimpleUser()
            {
                ID = 399,
                Username = "admin",
                Password = "admin",
                Fullname = "李雷",
                Memo = "系统管理员",
            };

            HignSerializer hignSer = new HignSerializer();
            PHPSerializer phpSer = new PHPSerializer();

            // Serializing once outside the timer gives the input text; r1 and r2 hold single
            // round-trip results before the timed reads.
            string hignStr = WriteTest<SimpleUser>(value, hignSer);
            var r1 = hignSer.ReadString<SimpleUser>(hignStr);

            string phpStr = WriteTest<SimpleUser>(value, phpSer);
            var r2 = phpSer.ReadString<SimpleUser>(phpStr);

            // Each timed read parses the same prebuilt string again, so only ReadString cost is
            // measured.
            CodeTimer.TimeLine("Hign", 100000, r => hignSer.ReadString<SimpleUser>(hignStr));
            CodeTimer.TimeLine("PHP", 100000, r => phpSer.ReadString<SimpleUser>(phpStr));

            Console.WriteLine();
        }

        static void ReadValueTest()
        {
            HignSerializer hignSer = new HignSerializer();
            SimpleUser value = new SimpleUser()
            {
                ID = 399,
                Username = "admin",
                Password = "admin",
                Fullname = "李雷",
                Memo = "系统管理员",
            };

            Family family = CreateLiLeiFamily();

            string simpleStr = WriteTest<SimpleUser>(value, hignSer);
            string complexStr = WriteTest<Family>(family, hignSer);

            // One serializer instance reads both inputs, so the two timings differ only by the
            // shape of the data, flat versus the nested family graph.
            CodeTimer.TimeLine("Simple", 100000, c => hignSer.ReadString<SimpleUser>(simpleStr));
            CodeTimer.TimeLine("Complex", 100000, c => hignSer.ReadString<Family>(complexStr));

            Console.WriteLine();
        }

        static void WriteValueTest()
        {
            HignSerializer hignSer = new HignSerializer();
            SimpleUser simpleValue = new SimpleUser()
            {
                ID = 399,
                Username = "admin",
                Password = "admin",
                Fullname = "李雷",
                Memo = "系统管理员",
            };

            Family complexValue = CreateLiLeiFamily();

            // Both counters accumulate HignSerializer output; the Complex (Family) total is printed
            // as "PHP Length".
            long simpleLength = 0;
            CodeTimer.TimeLine("Simple", 100000, c => WriteTest(simpleValue, hignSer, ref simpleLength));
            long complexLength = 0;
            CodeTimer.TimeLine("Complex", 100000, c => WriteTest(complexValue, hignSer, ref complexLength));

            Console.WriteLine("Hign Length:{0}", simpleLength / 100000);
            Console.WriteLine("PHP Length:{0}", complexLength / 100000);


            Console.WriteLine();
        }

        static void Main()
        {
            Console.WriteLine("Write Test");
            WriteTest();
            Console.WriteLine("Read Test");
            ReadTest();
            Console.WriteLine("Write Value Test");
            WriteValueTest();
            Console.WriteLine("Read Value Test");
            ReadValueTest();

            Console.ReadLine();
        }

        /// <summary>
        /// Returns the serialized text, or null when the result reports failure, so callers must
        /// allow for a null input.
        /// </summary>
        static string WriteTest<T>(T value, SerializerBase ser)
        {
            StringResult result = ser.WriteString(value);
            if (result.Success)
            {
                return result.Value;
            }
            else return null;
        }

        /// <summary>
        /// Adds the output length only when the write succeeds; a failed write adds nothing but
        /// still counts toward the 100000 divisor, which lowers the printed average.
        /// </summary>
        static void WriteTest<T>(T value, SerializerBase ser,ref long length)
        {
            StringResult result = ser.WriteString(value);
            if (result.Success)
            {
                length += result.Value.Length;
            }
        }

        static void WriteTest<T>(T value, SerializerBase ser,string filename)
        {
            // Writes value to the named file through the serializer instead of to a string.
            Result result = ser.Write(filename, value);
            if (result.Success)
            {
            }
        }

        static void ReadTest<T>(SerializerBase ser, string filename)
        {
            // Reads a T back from the named file; the outcome is carried in the Result<T>.
            Result<T> result = ser.Read<T>(filename);
            if (result.Success)
            {
            }
        }
    }

    /// <summary>
    /// Flat test record of an int and four strings, plus a self-typed Father reference that the
    /// tests leave null.
    /// </summary>
    public class SimpleUser
    {
        public int ID
        {
            get;
            set;
        }
        public string Username
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
        public string Fullname
        {
            get;
            set;
        }

        public string Memo
        {
            get;
            set;
        }

        public SimpleUser Father { get; set; }


        /// <summary>
        /// A public field rather than a property; each instance gets its own new three-element
        /// array.
        /// </summary>
        public int[] _Fields = new int[] { 3, 4, 5 };

        public override string ToString()
        {
            // Lines are joined with CRLF; Father and _Fields are not included.
            return string.Format("ID:{0}\r\nUsername:{1}\r\nPassword:{2}\r\nFullname:{3}\r\nMemo:{4}", ID, Username, Password, Fullname, Memo);
        }
    }

    /// <summary>
    /// Base for family members; SayHello in both subclasses reads Family.FamilyName, so Family must
    /// be set before it is called or it throws NullReferenceException.
    /// </summary>
    public abstract class Person
    {
        public Family Family { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public char Sex { get; set; }
        public decimal Money { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }

        public string Title { get; set; }

        public abstract void SayHello();
    }

    public class Male : Person
    {
        public override void SayHello()
        {
            Console.WriteLine("I am a Male." + "The " + Title + " with " + Family.FamilyName + "'s Family");
        }
    }

    public class Female : Person
    {
        public override void SayHello()
        {
            Console.WriteLine("I am a Female." + "The " + Title + " with " + Family.FamilyName + "'s Family");
        }
    }

    /// <summary>
    /// Father and Sun are both typed Male, and Mother is Female, so the graph mixes two concrete
    /// Person subclasses.
    /// </summary>
    public class Family
    {
        public string FamilyName { get; set; }
        public Male Father { get; set; }
        public Female Mother { get; set; }
        public Male Sun { get; set; }
    }
}
