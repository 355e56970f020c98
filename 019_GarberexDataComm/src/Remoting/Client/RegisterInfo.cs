/*
 * Builds, at run time, a class that implements a registered interface by forwarding each call to
 * RemotingClient.InvokeMethod, and creates instances of that class. CreateInstance emits the class
 * into an in-memory dynamic module and records each emitted method as a MethodImpl whose Ident is
 * its position in the contract list. Each emitted body passes that Ident and the boxed arguments
 * to InvokeMethod, then writes results back to ref and out arguments and to the return value. The
 * built type and its method list are cached per interface and shared by all RegisterInfo objects
 * for it, under one static lock.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary>
    /// 类型代理对应的方法
    /// </summary>
    public class MethodImpl
    {

        /// <summary>
        /// 索引号
        /// </summary>
        public readonly int Ident;

        /// <summary>
        /// 方法信息
        /// </summary>
        public readonly MethodInfo MethodInfo;

        /// <summary>
        /// 方法名称
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The value -1 means not yet resolved. A failed search also stores -1, so an unmatched
        /// method is searched again on each call, while a match is cached.
        /// </summary>
        private int _syncMethodIdent = -1;

        internal MethodImpl(int ident, MethodInfo methodInfo)
        {
            this.Ident = ident;
            this.MethodInfo = methodInfo;
            this.Name = methodInfo.Name;
        }

        /// <summary>
        /// Looks for the entry in syncMethods with the same name and parameter count whose
        /// parameter types have equal full names position by position, and returns that entry's
        /// MethodIdent. For Add(int, string), an entry named Add with System.Int32 and
        /// System.String matches, but an entry Add(int) does not.
        /// </summary>
        internal int GetMethodIndex(List<MethodSyncInfo> syncMethods)
        {
            if (_syncMethodIdent == -1)
            {
                var mPars = MethodInfo.GetParameters();
                var index = -1;
                foreach (var syncMethodInfo in syncMethods)
                {
                    if (syncMethodInfo.MethodName == Name && mPars.Length == syncMethodInfo.ParameterTypes.Length)
                    {
                        var isMatch = true;
                        if (mPars.Length > 0)
                        {
                            for (int i = 0; i < mPars.Length; i++)
                            {
                                if (mPars[i].ParameterType.FullName.Equals(syncMethodInfo.ParameterTypes[i].FullName) == false)
                                {
                                    isMatch = false;
                                    break;
                                }
                            }
                        }
                        if (isMatch)
                        {
                            index = syncMethodInfo.MethodIdent;
                            break;
                        }
                    }
                }
                this._syncMethodIdent = index;
            }
            return _syncMethodIdent;
        }
    }


    /// <summary>
    /// 注册信息
    /// </summary>
    public class RegisterInfo
    {

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        private string _Name;

        /// <summary>
        /// 地址
        /// </summary>
        public string Address
        {
            get
            {
                return _Address;
            }
        }

        private string _Address;

        /// <summary>
        /// 用户名
        /// </summary>
        public string Username
        {
            get
            {
                return _Username == null ? string.Empty : _Username;
            }
            set
            {
                _Username = value;
            }
        }

        private string _Username;

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get
            {
                return _Password == null ? string.Empty : _Password;
            }
            set
            {
                _Password = value;
            }
        }
        private string _Password;

        /// <summary>
        /// 类型
        /// </summary>
        public Type ChannelType
        {
            get
            {
                return _ChannelType;
            }
        }

        private Type _ChannelType;

        /// <summary>
        /// The generated proxy class, taken from the shared cache or emitted by CreateInstance. It
        /// is reset to null when construction fails.
        /// </summary>
        private Type DynamicType;

        /// <summary>
        /// Methods in the order they were emitted. Each entry's Ident equals its index, which is
        /// the number the generated code passes to InvokeMethod.
        /// </summary>
        private List<MethodImpl> _ContractMethods;

        /// <summary>
        /// 方法集合
        /// </summary>
        public IEnumerable<MethodImpl> ContractMethods
        {
            get
            {
                return _ContractMethods;
            }
        }


        /// <summary>
        /// Compares by MethodInfo reference and returns the list position, which equals that
        /// MethodImpl's Ident, or -1 when absent. It reads _ContractMethods, which CreateInstance
        /// fills.
        /// </summary>
        internal int FindMethodIdent(MethodInfo methodInfo)
        {
            for (int i = 0; i < _ContractMethods.Count; i++)
            {
                if (_ContractMethods[i].MethodInfo == methodInfo)
                    return i;
            }
            return -1;
        }


        /// <summary>
        /// <see cref="RegisterInfo"/> 构造函数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="channelType">类型</param>
        /// <param name="address">通信地址</param>
        public RegisterInfo(string name, Type channelType, string address)
            : this(name, channelType, address, null, null)
        {

        }

        /// <summary>
        /// <see cref="RegisterInfo"/> 构造函数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="channelType">类型</param>
        /// <param name="address">通信地址</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public RegisterInfo(string name, Type channelType, string address, string username, string password)
        {
            _Name = name;
            _Address = address;
            _Username = username;
            _Password = password;
            _ChannelType = channelType;
        }


        private const TypeAttributes ChannelTypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
        /// <summary>
        /// The access bits FamANDAssem (2) ORed with Family (4) give 6, the value of
        /// MethodAttributes.Public. The emitted methods are therefore public and virtual, which an
        /// interface implementation needs.
        /// </summary>
        private const MethodAttributes ChanneMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual;

        /// <summary>
        /// The generated class has one constructor taking the RegisterInfo, which it passes
        /// straight on to the RemotingClient constructor with the same signature.
        /// </summary>
        private static readonly Type[] ChannelConstructorArgTypes = new Type[] { typeof(RegisterInfo) };
        private static readonly Type ChannelBaseType = typeof(RemotingClient);
        /// <summary>
        /// Looked up as the non-public instance method InvokeMethod(int, object[]); every generated
        /// method body calls it.
        /// </summary>
        private static readonly MethodInfo ChannelInvokeMethod = ChannelBaseType.GetMethod("InvokeMethod", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { Types.Int32, Types.ObjectArray }, null);

        /// <summary>
        /// 加载IL及调用参数
        /// </summary>
        private static readonly Dictionary<Type, OpCode> LdindOpCodeTypeMap = new Dictionary<Type, OpCode>(12)
        {
            { typeof(bool),OpCodes.Ldind_I1 },
            { typeof(byte),OpCodes.Ldind_U1 },
            { typeof(sbyte),OpCodes.Ldind_I1 },
            { typeof(short),OpCodes.Ldind_I2 },
            { typeof(ushort),OpCodes.Ldind_U2 },
            { typeof(int),OpCodes.Ldind_I4 },
            { typeof(uint),OpCodes.Ldind_U4 },
            { typeof(long),OpCodes.Ldind_I8 },
            { typeof(ulong),OpCodes.Ldind_I8 },
            { typeof(char),OpCodes.Ldind_U2 },
            { typeof(double),OpCodes.Ldind_R8 },
            { typeof(float),OpCodes.Ldind_R4 }
        };
        /// <summary>
        /// The store counterparts of the load table, covering the same twelve primitive types.
        /// Stores only need the width, so signed and unsigned types share one opcode, while the
        /// loads keep the sign, for example Ldind_U1 for byte and Ldind_I1 for sbyte. Types absent
        /// from either table fall back to Stobj or Ldobj.
        /// </summary>
        private static readonly Dictionary<Type, OpCode> StindOpCodeTypeMap = new Dictionary<Type, OpCode>(12)
        {
            { typeof(bool),OpCodes.Stind_I1 },
            { typeof(byte),OpCodes.Stind_I1 },
            { typeof(sbyte),OpCodes.Stind_I1 },
            { typeof(short),OpCodes.Stind_I2 },
            { typeof(ushort),OpCodes.Stind_I2 },
            { typeof(int),OpCodes.Stind_I4 },
            { typeof(uint),OpCodes.Stind_I4 },
            { typeof(long),OpCodes.Stind_I8 },
            { typeof(ulong),OpCodes.Stind_I8 },
            { typeof(char),OpCodes.Stind_I2 },
            { typeof(double),OpCodes.Stind_R8 },
            { typeof(float),OpCodes.Stind_R4 }
        };

        internal MethodImpl GetMethod(int index)
        {
            return _ContractMethods[index];
        }


        private static readonly object LocalMethodsSyncObject = new object();
        /// <summary>
        /// Built proxy types and method lists keyed by interface type and shared by every
        /// RegisterInfo, so an interface's type is emitted once and then reused.
        /// </summary>
        private static readonly Dictionary<Type, TypeInfo> TypeCahers = new Dictionary<Type, TypeInfo>();

        private static readonly AppDomain DynamicDomain = Thread.GetDomain();
        /// <summary>
        /// All proxy types go into one run-only dynamic assembly and module in the current domain.
        /// The module is created with symbol information enabled.
        /// </summary>
        private static readonly AssemblyBuilder DynamicAssemblyBuilder = DynamicDomain.DefineDynamicAssembly(new AssemblyName("vChannelAssembly"), AssemblyBuilderAccess.Run);
        private static readonly ModuleBuilder DynamicModuleBuilder = DynamicAssemblyBuilder.DefineDynamicModule("vChannelModule", true);

        internal object CreateInstance()
        {
            // The lock covers both the cache lookup and the type emission, so two threads creating
            // the first proxy for an interface do not both define the type.
            lock (LocalMethodsSyncObject)
            {
                if (DynamicType == null)
                {
                    TypeInfo typeInfo;
                    // Another registration for the same interface may already have built the type;
                    // if so, its type and method list are reused.
                    if (TypeCahers.TryGetValue(_ChannelType, out typeInfo))
                    {
                        this.DynamicType = typeInfo.ServiceType;
                        this._ContractMethods = typeInfo.ContractMethods;
                    }
                    else
                    {
                        typeInfo = new TypeInfo();
                        var typeBuilder = NewTypeBuilder(this._ChannelType, this);
                        this._ContractMethods = new List<MethodImpl>(11);

                        // Methods declared directly on the interface, property accessors included,
                        // are emitted with matching names and signatures, which is enough for them
                        // to implement the interface without an explicit override.
                        foreach (var methodInfo in _ChannelType.GetMethods())
                        {
                            DefineChannelMethod(typeBuilder, methodInfo, this._ContractMethods);
                        }

                        // Methods inherited from base interfaces each get an explicit
                        // DefineMethodOverride onto the base interface's method. Their properties
                        // are also declared on the new type, using the emitted accessors.
                        foreach (var type in _ChannelType.GetInterfaces())
                        {
                            foreach (var methodInfo in type.GetMethods())
                            {
                                typeBuilder.DefineMethodOverride(
                                    (MethodInfo)DefineChannelMethod(typeBuilder, methodInfo, this._ContractMethods), methodInfo);
                            }
                            foreach (var propertyInfo in type.GetProperties())
                            {
                                var property = typeBuilder.DefineProperty(propertyInfo.Name, PropertyAttributes.None, propertyInfo.PropertyType, null);
                                if (propertyInfo.CanRead)
                                    property.SetGetMethod(DefineChannelMethod(typeBuilder, propertyInfo.GetGetMethod(), this._ContractMethods));
                                if (propertyInfo.CanWrite)
                                    property.SetSetMethod(DefineChannelMethod(typeBuilder, propertyInfo.GetSetMethod(), this._ContractMethods));
                            }
                        }
                        // CreateType finishes the type; the type and method list are stored in the
                        // cache only after it succeeds.
                        this.DynamicType = typeBuilder.CreateType();

                        typeInfo.ServiceType = this.DynamicType;
                        typeInfo.ContractMethods = this._ContractMethods;
                        TypeCahers.Add(_ChannelType, typeInfo);
                    }
                }
            }

            object result;
            try
            {
                result = DynamicType.GetConstructor(ChannelConstructorArgTypes).Invoke(new[] { this });
            }
            catch (Exception ex)
            {
                // Clearing DynamicType makes the next call pass through the lock again and take
                // the type from the cache. Reflection wraps constructor exceptions in a
                // TargetInvocationException, so the inner exception is rethrown when there is one.
                DynamicType = null;
                if (ex.InnerException != null)
                    throw ex.InnerException;
                else
                    throw;
            }
            return result;
        }
        /// <summary>
        /// Collects the type's public methods, plus the get and set accessors of its readable and
        /// writable properties, into methods.
        /// </summary>
        private static void FindTypeMethods(List<MethodInfo> methods, Type type)
        {
            methods.AddRange(type.GetMethods());
            foreach (var property in type.GetProperties())
            {
                if (property.CanRead)
                    methods.Add(property.GetGetMethod());
                if (property.CanWrite)
                    methods.Add(property.GetSetMethod());
            }
        }

        private static TypeBuilder NewTypeBuilder(Type channelType, RegisterInfo registerInfo)
        {
            // Derives the type name from the interface name by dropping a leading I, so
            // ICalculator becomes CalculatorProxy.
            var name = channelType.Name + "Proxy";
            if (name[0] == 'I') name = name.Remove(0, 1);
            var typeBuilder = DynamicModuleBuilder.DefineType(name, ChannelTypeAttributes, ChannelBaseType);
            typeBuilder.AddInterfaceImplementation(channelType);

            var ctorBuilder = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis, ChannelConstructorArgTypes);
            var ctorBaseInfo = ChannelBaseType.GetConstructor(ChannelConstructorArgTypes);

            var mIL = ctorBuilder.GetILGenerator();

            mIL.Emit(OpCodes.Ldarg_0);
            mIL.Emit(OpCodes.Ldarg_1);
            mIL.Emit(OpCodes.Call, ctorBaseInfo);
            mIL.Emit(OpCodes.Ret);

            return typeBuilder;
        }


        private static MethodBuilder DefineChannelMethod(TypeBuilder typeBuilder, MethodInfo methodInfo, List<MethodImpl> contractMethods)
        {
            var methodParameters = methodInfo.GetParameters();
            var parameterCount = methodParameters.Length;
            var parameterTypes = new Type[parameterCount];
            for (int i = 0; i < parameterCount; i++)
            {
                parameterTypes[i] = methodParameters[i].ParameterType;
            }
            var returnType = methodInfo.ReturnType;

            // Uses the same name, return type and parameter types as the contract method so that
            // it satisfies the interface.
            var methodBuilder = typeBuilder.DefineMethod(methodInfo.Name, ChanneMethodAttributes, returnType, parameterTypes);
            var mIL = methodBuilder.GetILGenerator();

            // The ident is the list count before the add, so the first method gets 0, the next
            // gets 1, and so on, matching list positions.
            var methodTokenMetadata = contractMethods.Count; ;
            contractMethods.Add(new MethodImpl(methodTokenMetadata, methodInfo));

            GenerateILCodeForMethod(methodTokenMetadata, mIL, returnType, parameterTypes);
            return methodBuilder;

        }

        /// <summary>
        /// Emits the short load or store opcode for a primitive type when the table has one.
        /// Otherwise it emits the general Ldobj or Stobj opcode with the type as operand, as for a
        /// struct such as DateTime or decimal.
        /// </summary>
        private static void LoadOrStoreIndexByType(ILGenerator mIL, Type type, Dictionary<Type, OpCode> dict, OpCode def)
        {
            OpCode code;
            if (dict.TryGetValue(type, out code))
            {
                mIL.Emit(code);
            }
            else
            {
                mIL.Emit(def, type);
            }
        }

        private static void LoadIndexByType(ILGenerator mIL, Type type)
        {
            LoadOrStoreIndexByType(mIL, type, LdindOpCodeTypeMap, OpCodes.Ldobj);
        }

        private static void StoreIndexByType(ILGenerator mIL, Type type)
        {
            LoadOrStoreIndexByType(mIL, type, StindOpCodeTypeMap, OpCodes.Stobj);
        }

        /// <summary>
        /// Emits a body that calls this.InvokeMethod(ident, args), where args is a new object array
        /// holding each argument in order. Value types are boxed, and arguments passed by ref are
        /// read through the reference. The returned array is expected to hold the return value at
        /// index 0 and the final value of parameter i at index i + 1. For int Add(int a, ref string
        /// b), args is { boxed a, current b }; afterwards result[2] is cast to string and stored
        /// through b, and result[0] is unboxed to int and returned.
        /// </summary>
        private static void GenerateILCodeForMethod(int ident, ILGenerator mIL, Type returnType, Type[] parameterTypes)
        {
            var parameterCount = parameterTypes.Length;

            var mInvokeMethod = ChannelInvokeMethod;

            // Local that keeps the object array returned by InvokeMethod for the write-back and
            // return steps below.
            var parameter = mIL.DeclareLocal(Types.ObjectArray);
            // Pushes this and the ident first; they stay on the stack beneath the array until the
            // call consumes all three.
            mIL.Emit(OpCodes.Ldarg_0);
            mIL.Emit(OpCodes.Ldc_I4, ident);
            mIL.Emit(OpCodes.Ldc_I4, parameterCount);
            mIL.Emit(OpCodes.Newarr, Types.Object);

            for (int i = 0; i < parameterCount; i++)
            {
                var type = parameterTypes[i].IsByRef ? parameterTypes[i].GetElementType() : parameterTypes[i];

                // Dup keeps the array reference on the stack after Stelem_Ref stores element i.
                // The code loads argument i + 1 because argument 0 is this.
                mIL.Emit(OpCodes.Dup);
                mIL.Emit(OpCodes.Ldc_I4, i);
                mIL.Emit(OpCodes.Ldarg, i + 1);

                if (parameterTypes[i].IsByRef)
                {
                    // A ref or out argument arrives as an address, so its current value is loaded
                    // through that address and boxed if it is a value type.
                    if (type.IsValueType)
                    {
                        LoadIndexByType(mIL, type);
                        mIL.Emit(OpCodes.Box, type);
                    }
                    else
                    {
                        mIL.Emit(OpCodes.Ldind_Ref);
                    }
                }
                else if (parameterTypes[i].IsValueType)
                {
                    mIL.Emit(OpCodes.Box, parameterTypes[i]);
                }
                mIL.Emit(OpCodes.Stelem_Ref);
            }

            mIL.Emit(OpCodes.Call, mInvokeMethod);
            mIL.Emit(OpCodes.Stloc, parameter.LocalIndex);

            for (int i = 0; i < parameterCount; i++)
            {
                if (parameterTypes[i].IsByRef)
                {
                    var type = parameterTypes[i].GetElementType();
                    // Stind takes the destination address first, so the address is pushed before
                    // the value taken from the result array at i + 1.
                    mIL.Emit(OpCodes.Ldarg, i + 1);
                    mIL.Emit(OpCodes.Ldloc, parameter.LocalIndex);
                    mIL.Emit(OpCodes.Ldc_I4, i + 1);
                    mIL.Emit(OpCodes.Ldelem_Ref);
                    if (type.IsValueType)
                    {
                        // Unbox yields the address of the boxed value; the load reads the value
                        // and the store writes it through the caller's reference.
                        mIL.Emit(OpCodes.Unbox, type);
                        LoadIndexByType(mIL, type);
                        StoreIndexByType(mIL, type);
                    }
                    else
                    {
                        mIL.Emit(OpCodes.Castclass, type);
                        mIL.Emit(OpCodes.Stind_Ref);
                    }
                }
            }

            if (returnType != Types.Void)
            {
                mIL.Emit(OpCodes.Ldloc, parameter.LocalIndex);
                mIL.Emit(OpCodes.Ldc_I4, 0);
                mIL.Emit(OpCodes.Ldelem_Ref);

                if (returnType.IsValueType)
                {
                    // Unbox followed by an indirect load copies the value out of the box, so a
                    // boxed int at index 0 becomes the int that is returned.
                    mIL.Emit(OpCodes.Unbox, returnType);
                    LoadIndexByType(mIL, returnType);
                }
                else
                    mIL.Emit(OpCodes.Castclass, returnType);
            }
            mIL.Emit(OpCodes.Ret);
        }


        class TypeInfo
        {
            public Type ServiceType;
            public List<MethodImpl> ContractMethods;
        }

    }
}
