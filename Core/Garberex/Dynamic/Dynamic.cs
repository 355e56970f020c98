using System;
using System.Reflection;
using Garberex.Dynamic.Factories;

namespace Garberex.Dynamic
{
    /// <summary>
    /// Reaches the fields, properties and methods of one instance, private ones too, through compiled handlers.
    /// A struct is held boxed, so values set through Fields and Properties stick; Instance gives it back.
    /// </summary>
    public class Dynamic<T>
    {
        private object _Instance;

        public Dynamic(T instance)
        {
            _Instance = instance;
            Fields = new FieldAccessor(this);
            Properties = new PropertyAccessor(this);
            Methods = new MethodAccessor(this);
        }

        public T Instance { get { return (T)_Instance; } }

        public FieldAccessor Fields { get; private set; }

        public PropertyAccessor Properties { get; private set; }

        public MethodAccessor Methods { get; private set; }

        /// <summary>Creates a T through the given constructor.</summary>
        public static T Create(ConstructorInfo constructor, params object[] args)
        {
            return (T)DynamicConstructorFactory.Instance.Create(constructor)(args);
        }

        public class FieldAccessor
        {
            private readonly Dynamic<T> _Owner;

            internal FieldAccessor(Dynamic<T> owner) { _Owner = owner; }

            public object this[string name]
            {
                get { return this[Types.FindField(typeof(T), name)]; }
                set { this[Types.FindField(typeof(T), name)] = value; }
            }

            public object this[FieldInfo field]
            {
                get { return DynamicGetFieldFactory.Instance.Create(field)(_Owner._Instance); }
                set { DynamicSetFieldFactory.Instance.Create(field)(ref _Owner._Instance, value); }
            }

            /// <summary>The fields of T with these names (null where T has none).</summary>
            public FieldInfo[] GetFields(params string[] names)
            {
                return Array.ConvertAll(names, name => Types.FindField(typeof(T), name));
            }
        }

        public class PropertyAccessor
        {
            private readonly Dynamic<T> _Owner;

            internal PropertyAccessor(Dynamic<T> owner) { _Owner = owner; }

            public object this[string name]
            {
                get { return this[Types.FindProperty(typeof(T), name)]; }
                set { this[Types.FindProperty(typeof(T), name)] = value; }
            }

            public object this[PropertyInfo property]
            {
                get { return DynamicGetPropertyFactory.Instance.Create(property)(_Owner._Instance); }
                set { DynamicSetPropertyFactory.Instance.Create(property)(ref _Owner._Instance, value); }
            }
        }

        public class MethodAccessor
        {
            private readonly Dynamic<T> _Owner;

            internal MethodAccessor(Dynamic<T> owner) { _Owner = owner; }

            /// <summary>Calls the method of T with this name that takes the arguments' types (the only one of that name when an argument is null).</summary>
            public object Invoke(string name, params object[] args)
            {
                Type[] types = Array.ConvertAll(args, arg => arg == null ? null : arg.GetType());
                return Invoke(Array.IndexOf(types, null) < 0 ? Types.FindMethod(typeof(T), name, types) : Types.FindMethod(typeof(T), name), args);
            }

            /// <summary>Calls method; a void method gives null.</summary>
            public object Invoke(MethodInfo method, params object[] args)
            {
                return DynamicMethodFactory.Instance.Create(method, typeof(T))(_Owner._Instance, args);
            }
        }
    }

    /// <summary>Creates T through the constructor that takes the given parameter types.</summary>
    public class DynamicConstructorHelper<T>
    {
        public T CreateInstance(Type[] parameterTypes, params object[] args)
        {
            return Dynamic<T>.Create(Types.FindConstructor(typeof(T), parameterTypes), args);
        }
    }

    /// <summary>Reads the public properties of one instance (for example an anonymous one).</summary>
    public class DynamicPropertyHelper<T>
    {
        private readonly T _Instance;

        public DynamicPropertyHelper(T instance) { _Instance = instance; }

        public PropertyInfo[] GetProperties()
        {
            return _Instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }

        public object this[PropertyInfo property]
        {
            get { return DynamicGetPropertyFactory.Instance.Create(property)(_Instance); }
        }
    }
}
