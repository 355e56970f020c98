/*
 * Tests the Garberex.Dynamic reflection helpers against both a class and a struct.
 * DynamicConstructorHelper picks a constructor from a list of parameter types and builds an
 * instance. Dynamic<T> then wraps that instance to read and write fields and properties by name
 * and to invoke a method by name. Main2 prints assembly-qualified type names, one for a nested
 * generic.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Garberex.Dynamic;
using Garberex.Serialization;

namespace Garberex
{
    class ProgramTest2
    {
        public class MyClass
        {
            public string MyField;
            public string MyProperty { get; set; }

            public MyClass()
            {
            }

            public MyClass(string field)
            {
                MyField = field;
            }

            public void MyMethod(string name)
            {
                Console.WriteLine(name);
            }
        }

        public struct MyStruct
        {
            public int MyField;

            private int _MyProperty;

            /// <summary>
            /// Every struct field must be assigned before the constructor returns, which is why
            /// _MyProperty is set to zero here.
            /// </summary>
            public MyStruct(int field)
            {
                this.MyField = field;
                _MyProperty = 0;
            }

            public int MyProperty
            {
                get { return _MyProperty; }
                set { _MyProperty = value; }
            }

            public void MyMethod(string name)
            {
                Console.WriteLine(name);
            }
        }

        static void TestClass()
        {
            DynamicConstructorHelper<MyClass> helper = new DynamicConstructorHelper<MyClass>();
            // The Type array selects the MyClass(string) constructor, and the trailing argument is
            // passed to it.
            MyClass m = helper.CreateInstance(new Type[] { typeof(string) }, "A field");
            Console.WriteLine(m.MyField);

            Dynamic<MyClass> dm = new Dynamic<MyClass>(m);
            dm.Fields["MyField"] = "A field modify...";
            Console.WriteLine(dm.Fields["MyField"]);
            dm.Properties["MyProperty"] = "A property";
            Console.WriteLine(dm.Properties["MyProperty"]);
            dm.Methods.Invoke("MyMethod", "Test Invoke Method...");
        }

        static void TestStruct()
        {
            DynamicConstructorHelper<MyStruct> helper = new DynamicConstructorHelper<MyStruct>();
            // The Type array selects MyStruct(int), so MyField starts as 5.
            MyStruct m = helper.CreateInstance(new Type[] { typeof(int) }, 5);
            Console.WriteLine(m.MyField);

            // MyStruct is a value type, so m is copied when passed in; later writes through dm do
            // not change the local m.
            Dynamic<MyStruct> dm = new Dynamic<MyStruct>(m);
            var fi =dm.Fields.GetFields("MyField");
            dm.Fields["MyField"] = 6;
            Console.WriteLine(dm.Fields["MyField"]);
            dm.Properties["MyProperty"] = 10001;
            Console.WriteLine(dm.Properties["MyProperty"]);
            dm.Methods.Invoke("MyMethod", "Test Invoke Method...");
        }

        static void Main2()
        {
            Console.WriteLine(typeof(string).AssemblyQualifiedName);
            // Shows how nested generic arguments appear in an assembly-qualified name.
            Console.WriteLine(typeof(Dictionary<string, List<List<string>>>).AssemblyQualifiedName);

            Console.ReadLine();
        }
    }
}
