/*
 * Exercises the Garberex.Dynamic wrapper on a private class and a private struct. Each test looks
 * up a string constructor, fields, properties and methods by name through Types. It builds an
 * instance with Dynamic<T>.Create passing 张三 and wraps it in a Dynamic<T>. It then reads, writes
 * and invokes members through the wrapper's Fields, Properties and Methods, printing a label
 * before each step. ClassTest also goes through the members labelled static, while StructTest
 * covers only instance members, and both end by waiting for a console line.
 */
using System;
namespace GarberexDemo1.Test
{
    /// <summary>
    /// 动态访问功能测试类
    /// </summary>
    class DynamicTester
    {
        private class TestClass
        {
            #region 无参构造
            /// <summary>
            /// Chains to the string constructor, so an instance made this way has the name 无名.
            /// </summary>
            public TestClass() : this("无名") { }
            #endregion

            #region 带参构造
            public TestClass(string name)
            {
                _Name = name;
            }
            #endregion

            #region 字段
            /// <summary>
            /// This is an instance field with an initializer, so each TestClass starts with 静态张三.
            /// Only StaticPrintName is declared static.
            /// </summary>
            private string _StaticName = "静态张三";
            private string _Name;
            #endregion

            #region 属性
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            public string StaticName
            {
                get { return _StaticName; }
                set { _StaticName = value; }
            }
            #endregion

            #region 静态方法
            public static void StaticPrintName()
            {
                Console.WriteLine("Static Print");
            }
            #endregion

            #region 方法
            /// <summary>
            /// Writes the current name and returns it with a prefix. With _Name 王五 it prints Print
            /// 王五 and returns Return 王五.
            /// </summary>
            public string PrintName()
            {
                Console.WriteLine("Print {0}", _Name);
                return "Return " + _Name;
            }
            #endregion
        }

        private struct TestStruct
        {
            #region 带参构造
            /// <summary>
            /// Sets the only field. A default TestStruct leaves _Name null.
            /// </summary>
            public TestStruct(string name)
            {
                _Name = name;
            }
            #endregion

            #region 字段
            private string _Name;
            #endregion

            #region 属性
            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }
            #endregion

            #region 方法
            public string PrintName()
            {
                Console.WriteLine("Print {0}", _Name);
                return "Return " + _Name;
            }
            #endregion
        }

        #region ClassTest - 类动态访问功能测试
        public static void ClassTest()
        {
            Type type = typeof(TestClass);
            // The constructor found for type and Types.String is passed to Create together with
            // the argument 张三.
            TestClass instance = Garberex.Dynamic.Dynamic<TestClass>.Create(Types.FindConstructor(type, Types.String), "张三");
            Garberex.Dynamic.Dynamic<TestClass> dynamicInstance = new Garberex.Dynamic.Dynamic<TestClass>(instance);

            Console.WriteLine("[Get Instance Field]");
            Console.WriteLine(dynamicInstance.Fields[Types.FindField(type, "_Name")]);
            Console.WriteLine("[Set Instance Field]");
            dynamicInstance.Fields[Types.FindField(type, "_Name")] = "李四";

            Console.WriteLine("[Get Instance Property]");
            // Runs after the field write above, so it shows 李四 if that write reached the wrapped
            // object.
            Console.WriteLine(dynamicInstance.Properties[Types.FindProperty(type, "Name")]);
            Console.WriteLine("[Set Instance Property]");
            dynamicInstance.Properties[Types.FindProperty(type, "Name")] = "王五";

            Console.WriteLine("[Invoke Instance Method]");
            Console.WriteLine(dynamicInstance.Methods.Invoke(Types.FindMethod(type, "PrintName"), new object[] { }));

            Console.WriteLine("[Get Static Field]");
            // _StaticName and StaticName are instance members, so these static-labelled steps go
            // through the wrapped instance like the ones above.
            Console.WriteLine(dynamicInstance.Fields[Types.FindField(type, "_StaticName")]);
            Console.WriteLine("[Set Static Field]");
            dynamicInstance.Fields[Types.FindField(type, "_StaticName")] = "静态李四";

            Console.WriteLine("[Get Static Property]");
            Console.WriteLine(dynamicInstance.Properties[Types.FindProperty(type, "StaticName")]);
            Console.WriteLine("[Set Static Property]");
            dynamicInstance.Properties[Types.FindProperty(type, "StaticName")] = "静态王五";

            Console.WriteLine("[Invoke Static Method]");
            // StaticPrintName is the one static member here. It prints a fixed line and returns
            // void, so whatever Invoke returns for it is what gets printed.
            Console.WriteLine(dynamicInstance.Methods.Invoke(Types.FindMethod(type, "StaticPrintName"), new object[] { }));

            // Holds the console open until Enter is pressed.
            Console.ReadLine();
        }
        #endregion

        #region StructTest - 结构访问功能测试
        public static void StructTest()
        {
            Type type = typeof(TestStruct);
            TestStruct instance = Garberex.Dynamic.Dynamic<TestStruct>.Create(Types.FindConstructor(type, Types.String), "张三");
            // The struct is passed by value, so writes made through the wrapper never change the
            // local instance variable.
            Garberex.Dynamic.Dynamic<TestStruct> dynamicInstance = new Garberex.Dynamic.Dynamic<TestStruct>(instance);

            Console.WriteLine("[Get Instance Field]");
            Console.WriteLine(dynamicInstance.Fields[Types.FindField(type, "_Name")]);
            Console.WriteLine("[Set Instance Field]");
            dynamicInstance.Fields[Types.FindField(type, "_Name")] = "李四";

            Console.WriteLine("[Get Instance Property]");
            Console.WriteLine(dynamicInstance.Properties[Types.FindProperty(type, "Name")]);
            Console.WriteLine("[Set Instance Property]");
            dynamicInstance.Properties[Types.FindProperty(type, "Name")] = "王五";

            Console.WriteLine("[Invoke Instance Method]");
            // Reports the name held by the wrapped value, not by the local instance.
            Console.WriteLine(dynamicInstance.Methods.Invoke(Types.FindMethod(type, "PrintName"), new object[] { }));

            Console.ReadLine();
        }
        #endregion
    }
}
