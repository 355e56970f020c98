/*
 * Holds a channel's name, address, credentials and interface type, and builds at run time a sealed
 * proxy class that derives from RemotingClient and implements that interface. Every method of the
 * interface and of the interfaces it inherits gets an emitted body that packs the arguments into
 * an object array, calls the base InvokeMethod with the method's number, then copies ref/out
 * values and the return value back out of the returned array. Generated types and their method
 * lists are cached per interface type in a static dictionary under a lock. CreateInstance must run
 * before GetMethod, FindMethodIdent or ContractMethods are used, because it is what fills
 * _ContractMethods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace Garberex.DataComm.Remoting.Client
{
    /// <summary> 客户端模块 </summary>
    public class RegisterInfo
    {
        #region 父类型常量

        /// <summary> 构造函数的参数列表 </summary>
        private readonly static Type[] ChannelConstructorArgTypes = new Type[] { typeof(RegisterInfo) };

        /// <summary> 标识父类类型 </summary>
        private readonly static Type ChannelBaseType = typeof(RemotingClient);

        /// <summary> 标识Invoke方法 </summary> 
        private readonly static MethodInfo ChannelInvokeMethod = ChannelBaseType.GetMethod("InvokeMethod", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { Types.Int32, Types.ObjectArray }, null);

        /// <summary> 类型为接口的代理类型的属性 </summary>
        private const TypeAttributes ChannelTypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;

        /// <summary> 类型为接口的代理类型的方法的属性 </summary>
        private const MethodAttributes ChanneMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual;

        #endregion 父类型常量

        #region 加载运算符映射表

        /// <summary> load运算符映射表 </summary>
        private readonly static Dictionary<Type, OpCode> LdindOpCodeTypeMap = new Dictionary<Type, OpCode>(12) {
            { typeof(bool), OpCodes.Ldind_I1 },
            { typeof(byte), OpCodes.Ldind_U1 },
            { typeof(sbyte), OpCodes.Ldind_I1 },
            { typeof(short), OpCodes.Ldind_I2 },
            { typeof(ushort), OpCodes.Ldind_U2 },
            { typeof(int), OpCodes.Ldind_I4 },
            { typeof(uint), OpCodes.Ldind_U4 },
            { typeof(long), OpCodes.Ldind_I8 },
            { typeof(ulong), OpCodes.Ldind_I8 },
            { typeof(char), OpCodes.Ldind_U2 },
            { typeof(double), OpCodes.Ldind_R8 },
            { typeof(float), OpCodes.Ldind_R4 },
        };

        /// <summary> store运算符映射表 </summary>
        private readonly static Dictionary<Type, OpCode> StindOpCodeTypeMap = new Dictionary<Type, OpCode>(12) {
            { typeof(bool), OpCodes.Stind_I1 },
            { typeof(byte), OpCodes.Stind_I1 },
            { typeof(sbyte), OpCodes.Stind_I1 },
            { typeof(short), OpCodes.Stind_I2 },
            { typeof(ushort), OpCodes.Stind_I2 },
            { typeof(int), OpCodes.Stind_I4 },
            { typeof(uint), OpCodes.Stind_I4 },
            { typeof(long), OpCodes.Stind_I8 },
            { typeof(ulong), OpCodes.Stind_I8 },
            { typeof(char), OpCodes.Stind_I2 },
            { typeof(double), OpCodes.Stind_R8 },
            { typeof(float), OpCodes.Stind_R4 },
        };

        #endregion 加载运算符映射表

        #region 构造函数

        /// <summary> 本地模块的名挂 </summary>
        private string _Name;

        /// <summary> 请求的服务器地址 </summary>
        private string _Address;

        /// <summary>
        /// Both stay null when the three-argument constructor is used; the properties below turn
        /// null into an empty string.
        /// </summary>
        private string _Username;
        private string _Password;

        /// <summary> 接口类型 </summary>
        private Type _ChannelType;

        /// <summary> 本地模块的名挂 </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary> 请求的服务器地址 </summary>
        public string Address
        {
            get { return _Address; }
        }

        public string Username
        {
            // Callers never see null here, only the stored string or string.Empty.
            get { return _Username == null ? string.Empty : _Username; }
            set { _Username = value; }
        }

        public string Password
        {
            get { return _Password == null ? string.Empty : _Password; }
            set { _Password = value; }
        }

        /// <summary> 接口类型 </summary>
        public Type ChannelType
        {
            get { return _ChannelType; }
        }

        /// <summary> 合同方法的实现数组 </summary>
        private List<MethodImpl> _ContractMethods;

        /// <summary> 合同方法的实现数组 </summary>
        public IEnumerable<MethodImpl> ContractMethods
        {
            // Null until CreateInstance has run.
            get { return _ContractMethods; }
        }

        /// <summary>
        /// Returns the position of the recorded MethodImpl whose MethodInfo compares equal with ==,
        /// which is also its Ident because DefineChannelMethod numbers methods by list position;
        /// returns -1 when none matches.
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

        /// <summary> 创建注册信息 </summary>
        /// <param name="name">channel的名称</param>
        /// <param name="channelType"></param>
        public RegisterInfo(string name, Type channelType, string address)
            : this(name, channelType, address, null, null)
        {
        }

        /// <summary> 创建注册信息 </summary>
        /// <param name="name">channel的名称</param>
        /// <param name="channelType"></param>
        /// <param name="address"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public RegisterInfo(string name, Type channelType, string address, string username, string password)
        {
            _Name = name;
            _Address = address;

            _Username = username;
            _Password = password;

            // No type is generated here; that is deferred to CreateInstance.
            _ChannelType = channelType;
        }

        #endregion 构造函数

        #region 获取远程方法的描述信息,以便发送

        /// <summary> 获取远程方法的描述信息,以便发送 </summary>
        /// <param name="index"> 远程方法的识别符 </param>
        internal MethodImpl GetMethod(int index)
        {
            // index is the number the generated method passed to InvokeMethod; a value outside the
            // list throws ArgumentOutOfRangeException.
            return _ContractMethods[index];
        }

        #endregion 获取远程方法的描述信息,以便发送

        #region 创建实例

        /// <summary> 类型缓存 </summary>
        private class TypeInfo
        {
            /// <summary>
            /// One entry is shared by every RegisterInfo that uses the same interface, so they
            /// share the same MethodImpl objects and therefore their cached method numbers.
            /// </summary>
            public Type ServiceType;
            public List<MethodImpl> ContractMethods;
        }

        /// <summary> 类型缓存的锁对象 </summary>
        private readonly static object LocalMethodsSyncObject = new object();

        /// <summary> 类型缓存 </summary>
        private readonly static Dictionary<Type, TypeInfo> TypeCahers = new Dictionary<Type, TypeInfo>();

        /// <summary> 动态程序域 </summary>
        private readonly static AppDomain DynamicDomain = Thread.GetDomain();

        /// <summary> 动态程序集 </summary>
        private readonly static AssemblyBuilder DynamicAssemblyBuilder = DynamicDomain.DefineDynamicAssembly(new AssemblyName("vChannelAssembly"), AssemblyBuilderAccess.Run);

        /// <summary> 动态模块 </summary>
        private readonly static ModuleBuilder DynamicModuleBuilder = DynamicAssemblyBuilder.DefineDynamicModule("vChannelModule", true);

        /// <summary> 动态类型 </summary>
        private Type DynamicType;

        /// <summary> 新建动态类定义器 </summary>
        private static TypeBuilder NewTypeBuilder(Type channelType, RegisterInfo registerInfo)
        {
            string moduleName = channelType.Name + "Proxy";
            if (moduleName[0] == 'I') moduleName = moduleName.Remove(0, 1);
            if (!string.IsNullOrEmpty(channelType.Namespace)) moduleName = channelType.Namespace + "." + moduleName;
            TypeBuilder typeBuilder = DynamicModuleBuilder.DefineType(moduleName, ChannelTypeAttributes, ChannelBaseType);
            typeBuilder.AddInterfaceImplementation(channelType);
            // define ctor
            ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis, ChannelConstructorArgTypes);
            // base ctor
            ConstructorInfo constructorInfo = ChannelBaseType.GetConstructor(ChannelConstructorArgTypes);
            // The emitted constructor only forwards its RegisterInfo argument to
            // RemotingClient(RegisterInfo): ldarg.0 loads this, ldarg.1 the argument, then the
            // base constructor is called.
            ILGenerator mIL = constructorBuilder.GetILGenerator();
            mIL.Emit(OpCodes.Ldarg_0);
            mIL.Emit(OpCodes.Ldarg_1);
            mIL.Emit(OpCodes.Call, constructorInfo);
            mIL.Emit(OpCodes.Ret);
            return typeBuilder;
        }

        /// <summary> 创建实例 </summary>
        internal object CreateInstance()
        {
            // 在当前程序域内不存在动态类
            lock (LocalMethodsSyncObject)
                if (DynamicType == null)
                {
                    // The lock covers the cache lookup and the whole type generation, so two
                    // threads cannot define the same proxy type twice; creating the instance
                    // further down runs outside it.
                    TypeInfo typeInfo;
                    // 在通用集内存在这个动态类型
                    if (TypeCahers.TryGetValue(_ChannelType, out typeInfo))
                    {
                        // Reuses the type and the method list built earlier for the same
                        // interface, possibly by another RegisterInfo.
                        DynamicType = typeInfo.ServiceType;
                        _ContractMethods = typeInfo.ContractMethods;
                    }
                    // 在通用集内也不存在这个动态类型
                    else
                    {
                        // 缓存这个动态类型
                        // 开始动态生成动态类型
                        typeInfo = new TypeInfo();
                        // 在模块中生成类型,这个类型扩展自RemotingClient
                        TypeBuilder typeBuilder = NewTypeBuilder(_ChannelType, this);

                        // The list is shared by the direct and the inherited interface methods, so
                        // their numbers run on in one sequence.
                        _ContractMethods = new List<MethodImpl>(11);
                        // GetMethods on an interface returns only its own methods, including
                        // property accessors, but not those of inherited interfaces, which the
                        // next loop adds.
                        MethodInfo[] typeMethods = _ChannelType.GetMethods();
                        foreach (MethodInfo methodInfo in typeMethods)
                        {
                            DefineChannelMethod(typeBuilder, methodInfo, _ContractMethods);
                        }

                        // interface methods
                        Type[] typeInterfaces = _ChannelType.GetInterfaces();
                        // Maps each inherited interface method to its generated builder so that
                        // the property loop can attach accessor builders; property accessors
                        // appear in GetMethods, so their entries are already present.
                        Dictionary<MethodInfo, MethodBuilder> interfaceMethodBuilders = new Dictionary<MethodInfo, MethodBuilder>();
                        foreach (Type typeInterface in typeInterfaces)
                        {
                            typeMethods = typeInterface.GetMethods();
                            foreach (MethodInfo methodInfo in typeMethods)
                            {
                                MethodBuilder methodBuilder = DefineChannelMethod(typeBuilder, methodInfo, _ContractMethods);
                                interfaceMethodBuilders[methodInfo] = methodBuilder;
                                // Inherited interface methods are bound explicitly to the
                                // generated bodies with DefineMethodOverride.
                                typeBuilder.DefineMethodOverride(methodBuilder, methodInfo);
                            }

                            foreach (PropertyInfo propertyInfo in typeInterface.GetProperties())
                            {
                                PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(propertyInfo.Name, PropertyAttributes.None, propertyInfo.PropertyType, null);
                                if (propertyInfo.CanRead) propertyBuilder.SetGetMethod(interfaceMethodBuilders[propertyInfo.GetGetMethod()]);
                                if (propertyInfo.CanWrite) propertyBuilder.SetSetMethod(interfaceMethodBuilders[propertyInfo.GetSetMethod()]);
                            }
                        }
                        // CreateType completes the type; because of the cache this happens at most
                        // once per interface type in this process.
                        DynamicType = typeBuilder.CreateType();
                        typeInfo.ServiceType = DynamicType;
                        typeInfo.ContractMethods = _ContractMethods;
                        // Add cannot meet a duplicate key here, since the TryGetValue above ran
                        // under the same lock.
                        TypeCahers.Add(_ChannelType, typeInfo);
                    }
                }
            
            
            // Reflection wraps a constructor's exception in an outer exception; the catch rethrows
            // the inner one when present. DynamicType is cleared so the next call looks again in
            // the cache, which still holds the type, so it is not generated again.
            try
            {
                return DynamicType.GetConstructor(ChannelConstructorArgTypes).Invoke(new object[] { this });
            }
            catch (Exception e)
            {
                DynamicType = null;
                if (e.InnerException != null) throw e.InnerException;
                throw;
            }
        }

        /// <summary> 查找通讯的所有方法 </summary>
        /// <param name="methods"> 返回通讯方法 </param>
        /// <param name="type"> 进行查找的类型 </param>
        private static void FindTypeMethods(List<MethodInfo> methods, Type type)
        {
            // Appends to the caller's list: the type's public methods, then the public getter and
            // setter of each readable or writable property.
            methods.AddRange(type.GetMethods());
            foreach (PropertyInfo propertyInfo in type.GetProperties())
            {
                if (propertyInfo.CanRead) methods.Add(propertyInfo.GetGetMethod());
                if (propertyInfo.CanWrite) methods.Add(propertyInfo.GetSetMethod());
            }
        }

        /// <summary> 定义通道方法 </summary>
        private static MethodBuilder DefineChannelMethod(TypeBuilder typeBuilder, MethodInfo methodInfo, List<MethodImpl> contractMethods)
        {
            // The parameter types, including by-ref types, are copied as they stand so the
            // generated method has exactly the interface method's signature.
            ParameterInfo[] parameterInfos = methodInfo.GetParameters();
            int parameterLength = parameterInfos.Length;
            Type[] parameterTypes = new Type[parameterLength];
            for (int i = 0; i < parameterLength; i++)
            {
                parameterTypes[i] = parameterInfos[i].ParameterType;
            }
            Type returnType = methodInfo.ReturnType;
            // create extern method define
            MethodBuilder methodBuilder = typeBuilder.DefineMethod(methodInfo.Name, ChanneMethodAttributes, returnType, parameterTypes);
            ILGenerator mIL = methodBuilder.GetILGenerator();
            // The number is the list count before the add, so it equals the method's list
            // position; the third method defined gets 2, which GetMethod(2) later returns.
            int methodIdent = contractMethods.Count;
            contractMethods.Add(new MethodImpl(methodIdent, methodInfo));
            GenerateILCodeForMethod(methodIdent, mIL, returnType, parameterTypes);
            return methodBuilder;
        }

        /// <summary> 在IL上调入或调出索引值 </summary>
        /// <param name="mIL"> </param>
        /// <param name="type"> 指定类型 </param>
        /// <param name="dict"> 操作符字典 </param>
        /// <param name="def"> 默认的值 </param>
        private static void LoadOrStoreIndexByType(ILGenerator mIL, Type type, Dictionary<Type, OpCode> dict, OpCode def)
        {
            OpCode opCode;
            // Primitive types have their own ldind/stind opcode; any other value type, such as an
            // enum or a struct, falls back to ldobj/stobj with a type token.
            if (dict.TryGetValue(type, out opCode))
            {
                // 唯一实现方式
                mIL.Emit(opCode);
            }
            else
            {
                // 所有情况的实现方式
                mIL.Emit(def, type);
            }
        }

        /// <summary> 在IL上调入索引值 </summary>
        /// <param name="mIL"> </param>
        /// <param name="type"> 指定类型 </param>
        private static void LoadIndexByType(ILGenerator mIL, Type type)
        {
            LoadOrStoreIndexByType(mIL, type, LdindOpCodeTypeMap, OpCodes.Ldobj);
        }

        /// <summary> 在IL上调出索引值 </summary>
        /// <param name="mIL"> </param>
        /// <param name="type"> 指定类型 </param>
        private static void StoreIndexByType(ILGenerator mIL, Type type)
        {
            LoadOrStoreIndexByType(mIL, type, StindOpCodeTypeMap, OpCodes.Stobj);
        }

        /// <summary> 在IL上生成函数实现方式 </summary>
        /// <param name="ident"> </param>
        /// <param name="mIL"> </param>
        /// <param name="returnType"> </param>
        /// <param name="parameterTypes"> </param>
        private static void GenerateILCodeForMethod(int ident, ILGenerator mIL, Type returnType, Type[] parameterTypes)
        {
            // The emitted body pushes this, the method number and a new object[parameter count],
            // fills the array, calls InvokeMethod(int, object[]) and keeps its object[] result in
            // a local. It then copies back by-ref parameters and returns element 0.
            int parameterLength = parameterTypes.Length;

            LocalBuilder localObjectArray = mIL.DeclareLocal(Types.ObjectArray);
            mIL.Emit(OpCodes.Ldarg_0);
            mIL.Emit(OpCodes.Ldc_I4, ident);
            mIL.Emit(OpCodes.Ldc_I4, parameterLength);
            mIL.Emit(OpCodes.Newarr, Types.Object);
            for (int parameterIndex = 0; parameterIndex < parameterLength; parameterIndex++)
            {
                // 这个地方不会生成Nullable<>的数组,因为ref [Nullable<>]是不被支持的
                Type parameterType = parameterTypes[parameterIndex].IsByRef ? parameterTypes[parameterIndex].GetElementType() : parameterTypes[parameterIndex];
                // Dup keeps a copy of the array under the three operands that stelem.ref consumes,
                // so the array is still on the stack for the next parameter and finally becomes
                // InvokeMethod's second argument.
                mIL.Emit(OpCodes.Dup);// 复制栈顶的本地变量-数组
                mIL.Emit(OpCodes.Ldc_I4, parameterIndex);
                // Argument 0 is this, so parameter i is argument i + 1; the short cast selects the
                // Emit overload with the 16-bit operand that ldarg expects.
                mIL.Emit(OpCodes.Ldarg, (short)(parameterIndex + 1));
                if (parameterTypes[parameterIndex].IsByRef)
                {
                    // A by-ref argument is an address: for a value type it is dereferenced with
                    // ldind/ldobj and boxed, for a reference type ldind.ref loads the reference it
                    // points to.
                    if (parameterType.IsValueType)
                    {
                        LoadIndexByType(mIL, parameterType);
                        mIL.Emit(OpCodes.Box, parameterType);
                    }
                    else mIL.Emit(OpCodes.Ldind_Ref);
                }
                else
                {
                    if (parameterTypes[parameterIndex].IsValueType) mIL.Emit(OpCodes.Box, parameterTypes[parameterIndex]);
                }
                mIL.Emit(OpCodes.Stelem_Ref);
            }
            // The result array is read as element 0 for the return value and element i + 1 for
            // parameter i; for int F(ref int a, string b), result[1] is copied back into a, while
            // result[2] is ignored because b is not by-ref.
            mIL.Emit(OpCodes.Call, ChannelInvokeMethod);
            mIL.Emit(OpCodes.Stloc, localObjectArray);
            for (int parameterIndex = 0; parameterIndex < parameterLength; parameterIndex++)
            {
                // 这个地方不会生成Nullable<>的数组,因为ref [Nullable<>]是不被支持的
                if (parameterTypes[parameterIndex].IsByRef)
                {
                    Type parameterType = parameterTypes[parameterIndex].GetElementType();
                    // 如果是REF类型
                    mIL.Emit(OpCodes.Ldarg, (short)(parameterIndex + 1));
                    mIL.Emit(OpCodes.Ldloc, localObjectArray);
                    mIL.Emit(OpCodes.Ldc_I4, parameterIndex + 1);
                    mIL.Emit(OpCodes.Ldelem_Ref);
                    if (parameterType.IsValueType)
                    {
                        // unbox yields the address of the boxed value, ldind reads it, and stind
                        // writes it through the ref argument; a null element makes unbox throw.
                        mIL.Emit(OpCodes.Unbox, parameterType);
                        LoadIndexByType(mIL, parameterType);
                        StoreIndexByType(mIL, parameterType);
                    }
                    else
                    {
                        // castclass checks the element's type before stind.ref stores it through
                        // the ref; a null element passes the check and stores null.
                        mIL.Emit(OpCodes.Castclass, parameterType);
                        mIL.Emit(OpCodes.Stind_Ref);
                    }
                }
            }
            // For void methods the result array is not read for a return value at all.
            if (returnType != Types.Void)
            {
                mIL.Emit(OpCodes.Ldloc, localObjectArray);
                mIL.Emit(OpCodes.Ldc_I4, 0);
                mIL.Emit(OpCodes.Ldelem_Ref);
                if (returnType.IsValueType)
                {
                    // unbox plus ldind pushes a copy of the boxed value as the method's return
                    // value.
                    mIL.Emit(OpCodes.Unbox, returnType);
                    LoadIndexByType(mIL, returnType);
                }
                else mIL.Emit(OpCodes.Castclass, returnType);
            }
            mIL.Emit(OpCodes.Ret);
        }

        #endregion 创建实例
    }
}
