/*
 * Tests for the Garberex.Dynamic wrappers, which reach fields, properties, methods and
 * constructors by name or by reflection info, including private, readonly and static members and
 * ref and out arguments. Counter holds the private members, and Point is a struct used to check
 * that changes land in the instance the wrapper holds. The first test runs the sample ProgramTest2
 * by reflection and compares its console lines. The "Console" collection keeps tests that redirect
 * Console.Out from overlapping.
 */
using System;
using System.IO;
using System.Reflection;
using Garberex.Dynamic;
using Garberex.Dynamic.Factories;
using Xunit;

namespace Garberex.Tests
{
    public class Counter
    {
        private static int _Calls;
        /// <summary>
        /// _Seed is readonly, yet the test writes 5 into it through the wrapper and reads 5 back.
        /// </summary>
        private readonly int _Seed = 1;
        private string _Name;

        private Counter(string name) { _Name = name; }

        public string Name { get { return _Name; } private set { _Name = value; } }

        /// <summary>
        /// Calls increments a static counter, so the test compares two successive calls (n, then n
        /// + 1) rather than fixed numbers.
        /// </summary>
        public static int Calls() { return ++_Calls; }

        /// <summary>
        /// For total 9, half becomes 4, text becomes the name followed by 4, and the method returns
        /// 5.
        /// </summary>
        public int Split(int total, ref int half, out string text)
        {
            half = total / 2;
            text = _Name + half;
            return total - half;
        }
    }

    public struct Point
    {
        public int X;
        public int Y { get; set; }
        public Point(int x) { X = x; Y = 0; }
        public int Move(int dx) { return X += dx; }
    }

    [Collection("Console")]
    public class DynamicTests
    {
        [Fact]
        public void ProgramTest2ClassAndStruct()
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            Console.SetOut(output);
            try
            {
                Type test = typeof(SimpleUser).Assembly.GetType("Garberex.ProgramTest2");
                foreach (var name in new[] { "TestClass", "TestStruct" })
                    test.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            finally { Console.SetOut(oldOut); }
            // Empty entries are dropped, so a trailing newline adds no blank line to the
            // comparison.
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "A field", "A field modify...", "A property", "Test Invoke Method...", "5", "6", "10001", "Test Invoke Method..." }, lines);
        }

        [Fact]
        public void PrivateMembersStaticMethodsAndRefOutArguments()
        {
            Type type = typeof(Counter);
            var counter = new Dynamic<Counter>(Dynamic<Counter>.Create(Types.FindConstructor(type, Types.String), "n"));
            counter.Fields["_Name"] = "m";
            counter.Fields["_Seed"] = 5;
            // The field set "m" just before, so the property read returns "m" and "m!" is written
            // back. Split therefore produces "m!4".
            counter.Properties[Types.FindProperty(type, "Name")] = counter.Properties["Name"] + "!";
            Assert.Equal(5, counter.Fields[Types.FindField(type, "_Seed")]);
            Assert.Equal(new FieldInfo[] { Types.FindField(type, "_Name") }, counter.Fields.GetFields("_Name"));

            // The args array receives the ref and out results in place: 9 stays, 0 becomes 4, and
            // null becomes "m!4".
            object[] args = { 9, 0, null };
            Assert.Equal(5, counter.Methods.Invoke("Split", args));
            Assert.Equal(new object[] { 9, 4, "m!4" }, args);
            int calls = (int)counter.Methods.Invoke(Types.FindMethod(type, "Calls"), new object[0]);
            // The factory delegate gets a null target because Calls is static.
            Assert.Equal(calls + 1, DynamicMethodFactory.Instance.Create(Types.FindMethod(type, "Calls"), type)(null, new object[0]));
        }

        [Fact]
        public void StructChangesStayInTheBox()
        {
            var point = new Dynamic<Point>(new DynamicConstructorHelper<Point>().CreateInstance(new[] { typeof(int) }, 2));
            point.Properties["Y"] = 3;
            // X starts at 2 from the constructor, so Move(3) returns 5. Instance shows 5, which
            // proves the wrapper kept one box.
            Assert.Equal(5, point.Methods.Invoke("Move", 3));
            Assert.Equal(5, point.Instance.X);
            Assert.Equal(3, point.Instance.Y);

            object boxed = new Point(1);
            // The setter delegate takes the object by ref, so the struct change is stored back
            // into boxed.
            DynamicSetPropertyFactory.Instance.Create(typeof(Point).GetProperty("Y"))(ref boxed, 8);
            Assert.Equal(8, DynamicGetPropertyFactory.Instance.Create(typeof(Point).GetProperty("Y"))(boxed));
        }

        [Fact]
        public void PropertyHelperReadsAnonymousInstances()
        {
            var helper = new DynamicPropertyHelper<object>(new { Id = 3, Name = "n" });
            PropertyInfo[] properties = helper.GetProperties();
            Assert.Equal(new object[] { 3, "n" }, Array.ConvertAll(properties, p => helper[p]));
        }
    }
}
