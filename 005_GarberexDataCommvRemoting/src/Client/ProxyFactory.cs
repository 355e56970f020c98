/*
 * Builds client proxy types at run time. Each proxy derives from Channel, implements a channel
 * interface and routes every interface method through Channel.InvokeMethod. Register checks a URL
 * with ValidUrl and stores it per interface type, and Create<TChannel>() looks that URL up.
 * Create<TChannel>(url) emits the proxy type once per TChannel under SyncObject, caches it in
 * RemotingCacher, then constructs it with the URL. Each emitted method is appended to the shared
 * LocalMethods list, and its position there is baked into the method body as the integer passed to
 * InvokeMethod. Arguments travel as an object[], and the reply array carries the result at slot 0
 * and by-ref values from slot 1 on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;


namespace Garberex.DataComm.vRemoting.Client {
    /// <summary>
    /// 描述客户端通道创建 Remoting 服务实例的方法。
    /// </summary>
    public static class ProxyFactory {
        internal const string ChannelAssemblyName = "vChannelAssembly";
        internal const string ChannelModuleName = "vChannelModule";
        internal const TypeAttributes ChannelTypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
        /// <summary>
        /// FamANDAssem (2) OR Family (4) gives 6, the value of MethodAttributes.Public, so emitted
        /// methods are public virtual. Interface methods without an explicit override need that to
        /// be matched by name and signature.
        /// </summary>
        internal const MethodAttributes ChanneMethodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual;
        static readonly Type[] ChannelConstructorArgTypes = new Type[] { typeof(string), typeof(string) };
        static readonly Type[] ProxyConstructorArgTypes = new Type[] { typeof(string) };
        static readonly Type ChannelBaseType = typeof(Channel);
        /// <summary>
        /// Looked up once: the non-public instance InvokeMethod(int, object[]) on Channel. Every
        /// emitted body calls it and keeps its result in an object[] local, which it reads as the
        /// reply.
        /// </summary>
        static readonly MethodInfo ChannelInvokeMethod = ChannelBaseType.GetMethod("InvokeMethod", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { Types.Int32, Types.ObjectArray }, null);
        static Dictionary<Type, string> TypeUrlsCacher = new Dictionary<Type, string>();
        /// <summary>
        /// Holds one MethodImpl per emitted method across all proxy types, in emission order. An
        /// entry's position is the index compiled into its proxy method, so existing entries must
        /// keep their positions.
        /// </summary>
        internal static readonly List<MethodImpl> LocalMethods = new List<MethodImpl>(11);
        /// <summary>
        /// Held by Create&lt;TChannel&gt;(url) while it checks the type cache, emits a type and
        /// appends to LocalMethods.
        /// </summary>
        static readonly object SyncObject = new object();
        static readonly Dictionary<Type, OpCode> LdindOpCodeTypeMap;
        static readonly Dictionary<Type, OpCode> StindOpCodeTypeMap;

        /// <summary>
        /// Pairs primitive types with typed indirect load and store opcodes. Any type not listed,
        /// such as an enum, DateTime or another struct, falls back to ldobj or stobj with a type
        /// token. bool is treated as one byte (I1).
        /// </summary>
        static ProxyFactory() {
            LdindOpCodeTypeMap = new Dictionary<Type, OpCode>(12);
            LdindOpCodeTypeMap.Add(typeof(bool), OpCodes.Ldind_I1);
            LdindOpCodeTypeMap.Add(typeof(byte), OpCodes.Ldind_U1);
            LdindOpCodeTypeMap.Add(typeof(sbyte), OpCodes.Ldind_I1);
            LdindOpCodeTypeMap.Add(typeof(short), OpCodes.Ldind_I2);
            LdindOpCodeTypeMap.Add(typeof(ushort), OpCodes.Ldind_U2);
            LdindOpCodeTypeMap.Add(typeof(int), OpCodes.Ldind_I4);
            LdindOpCodeTypeMap.Add(typeof(uint), OpCodes.Ldind_U4);
            LdindOpCodeTypeMap.Add(typeof(long), OpCodes.Ldind_I8);
            LdindOpCodeTypeMap.Add(typeof(ulong), OpCodes.Ldind_I8);
            LdindOpCodeTypeMap.Add(typeof(char), OpCodes.Ldind_U2);
            LdindOpCodeTypeMap.Add(typeof(double), OpCodes.Ldind_R8);
            LdindOpCodeTypeMap.Add(typeof(float), OpCodes.Ldind_R4);

            StindOpCodeTypeMap = new Dictionary<Type, OpCode>(12);
            StindOpCodeTypeMap.Add(typeof(bool), OpCodes.Stind_I1);
            StindOpCodeTypeMap.Add(typeof(byte), OpCodes.Stind_I1);
            StindOpCodeTypeMap.Add(typeof(sbyte), OpCodes.Stind_I1);
            StindOpCodeTypeMap.Add(typeof(short), OpCodes.Stind_I2);
            StindOpCodeTypeMap.Add(typeof(ushort), OpCodes.Stind_I2);
            StindOpCodeTypeMap.Add(typeof(int), OpCodes.Stind_I4);
            StindOpCodeTypeMap.Add(typeof(uint), OpCodes.Stind_I4);
            StindOpCodeTypeMap.Add(typeof(long), OpCodes.Stind_I8);
            StindOpCodeTypeMap.Add(typeof(ulong), OpCodes.Stind_I8);
            StindOpCodeTypeMap.Add(typeof(char), OpCodes.Stind_I2);
            StindOpCodeTypeMap.Add(typeof(double), OpCodes.Stind_R8);
            StindOpCodeTypeMap.Add(typeof(float), OpCodes.Stind_R4);
        }

        internal static string ValidUrl(string url) {
            if (!url.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址起始必须是“tcp://”。");
            url = url.Remove(0, 6);
            if (!url.EndsWith(".v", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("连接地址结束必须是“.v”。");
            return url;
        }
        /// <summary>
        /// 注册指定类型使用的服务地址。
        /// </summary>
        /// <typeparam name="TChannel">通道类型。</typeparam>
        /// <param name="url">通道地址。</param>
        public static void Register<TChannel>(string url) where TChannel : class {
            Register(typeof(TChannel), url);
        }
        /// <summary>
        /// 注册指定类型使用的服务地址。
        /// </summary>
        /// <param name="type">通道类型。</param>
        /// <param name="url">通道地址。</param>
        public static void Register(Type type, string url) {
            // Runs only for validation; the stripped result is discarded and the URL is stored as
            // given.
            ValidUrl(url);
            TypeUrlsCacher[type] = url;
        }
        /// <summary>
        /// 清除已缓存的通道类型和通道连接地址的关联。
        /// </summary>
        public static void Refresh() {
            TypeUrlsCacher.Clear();
        }
        /// <summary>
        /// 从已缓存的通道类型中和通道连接地址的关联中移除指定的通道类。
        /// </summary>
        /// <typeparam name="TChannel">通道类型，必须是引用型。</typeparam>
        public static bool Unregister<TChannel>() where TChannel : class {
            return Unregister(typeof(TChannel));
        }
        /// <summary>
        /// 从已缓存的通道类型中和通道连接地址的关联中移除指定的通道类。
        /// </summary>
        /// <param name="type">通道类型。</param>
        public static bool Unregister(Type type) {
            return TypeUrlsCacher.Remove(type);
        }
        /// <summary>
        /// 创建指定类型的通道。
        /// </summary>
        /// <typeparam name="TChannel">通道类型，必须是引用型。</typeparam>
        public static TChannel Create<TChannel>() where TChannel : class {
            Type channelType = typeof(TChannel);
            string url;
            // A type that was never registered, or was removed by Unregister or Refresh, throws
            // KeyNotFoundException.
            if (TypeUrlsCacher.TryGetValue(channelType, out url)) return Create<TChannel>(url);
            else throw new KeyNotFoundException(string.Concat("类型 ", channelType.FullName, " 尚未注册到 Garberex.DataComm.vRemoting.Client.RemotingServices。"));
        }
        /// <summary>
        /// 创建指定类型的通道。
        /// </summary>
        /// <typeparam name="TChannel">通道类型，必须是引用型。</typeparam>
        /// <param name="url">获取访问远程对象的 url。</param>
        public static TChannel Create<TChannel>(string url) where TChannel : class {
            #region
            // The whole build runs under the lock while the cache slot is null, so concurrent
            // first calls for one TChannel emit a single type. Later calls skip straight to
            // construction.
            lock (SyncObject) {
                if (RemotingCacher<TChannel, Type>.Instance2 == null) {
                    Type channelType = typeof(TChannel);
                    TypeBuilder typeBuilder = NewTypeBuilder(channelType);
                    MethodInfo[] ms = channelType.GetMethods();
                    // Methods declared on the interface itself get no explicit override and are
                    // matched by name and signature.
                    foreach (MethodInfo mi in ms) DefineChannelMethod(typeBuilder, mi);
                    // GetInterfaces returns the interfaces TChannel inherits. Their methods are
                    // bound with DefineMethodOverride.
                    Type[] typeInterfaces = channelType.GetInterfaces();
                    foreach (Type type in typeInterfaces) {
                        ms = type.GetMethods();
                        Dictionary<MethodInfo, MethodBuilder> builders = new Dictionary<MethodInfo, MethodBuilder>();
                        // Each method builder is kept under its interface MethodInfo, so the
                        // property loop below can attach accessors defined in this pass.
                        foreach (MethodInfo mi in ms) typeBuilder.DefineMethodOverride(builders[mi] = DefineChannelMethod(typeBuilder, mi), mi);

                        PropertyInfo[] pis = type.GetProperties();
                        foreach (PropertyInfo pi in pis) {
                            // Properties reuse the accessor methods defined from GetMethods, so each
                            // accessor has one LocalMethods slot.
                            PropertyBuilder pb = typeBuilder.DefineProperty(pi.Name, PropertyAttributes.None, pi.PropertyType, null);
                            if (pi.CanRead) {
                                pb.SetGetMethod(builders[pi.GetGetMethod()]);
                            }
                            if (pi.CanWrite) {
                                pb.SetSetMethod(builders[pi.GetSetMethod()]);
                            }
                        }
                    }
                    // Type creation happens only once every method and property has been defined.
                    // No more members can be added after this point.
                    RemotingCacher<TChannel, Type>.Instance2 = typeBuilder.CreateType();
                }
            }
            try {
                // Calls the emitted single-string constructor, which forwards the URL and the
                // interface's full name to Channel's (string, string) constructor.
                return (TChannel)RemotingCacher<TChannel, Type>.Instance2.GetConstructor(ProxyConstructorArgTypes).Invoke(new object[] { url });
            }
            catch (Exception ex) {
                // The cached type is dropped on failure, so the next call emits it again.
                // Reflection wraps constructor exceptions in TargetInvocationException, so the
                // wrapped exception is rethrown when there is one.
                RemotingCacher<TChannel, Type>.Instance2 = null;
                if (ex.InnerException != null) throw ex.InnerException;
                else throw;
            }
            #endregion
        }

        /// <summary>
        /// Appends every public method of the type, then the getter and setter of each readable or
        /// writable property, to the caller's list.
        /// </summary>
        static void FindTypeMethods(List<MethodInfo> methods, Type type) {
            methods.AddRange(type.GetMethods());
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis) {
                if (pi.CanRead) methods.Add(pi.GetGetMethod());
                if (pi.CanWrite) methods.Add(pi.GetSetMethod());
            }
        }

        #region Emit

        /// <summary>
        /// Names the proxy after the interface, dropping a leading 'I': IOrderService becomes
        /// OrderServiceProxy. Each call defines a fresh run-only dynamic assembly and module to
        /// hold the type.
        /// </summary>
        static TypeBuilder NewTypeBuilder(Type channelType) {
            string sName = channelType.Name + "Proxy";
            if (sName[0] == 'I') sName = sName.Remove(0, 1);
            AppDomain ad = System.Threading.Thread.GetDomain();
            AssemblyBuilder ab = ad.DefineDynamicAssembly(new AssemblyName(ChannelAssemblyName), AssemblyBuilderAccess.Run);
            ModuleBuilder mb = ab.DefineDynamicModule(ChannelModuleName, true);
            TypeBuilder typeBuilder = mb.DefineType(sName, ChannelTypeAttributes, ChannelBaseType);
            typeBuilder.AddInterfaceImplementation(channelType);
            ConstructorBuilder newctor = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis, ProxyConstructorArgTypes);
            ConstructorInfo baseCtor = ChannelBaseType.GetConstructor(ChannelConstructorArgTypes);
            ILGenerator cIL = newctor.GetILGenerator();
            cIL.Emit(OpCodes.Ldarg_0);
            cIL.Emit(OpCodes.Ldarg_1);
            // The interface's full name is the second argument of the base constructor, after the
            // URL.
            cIL.Emit(OpCodes.Ldstr, channelType.FullName);
            cIL.Emit(OpCodes.Call, baseCtor);
            cIL.Emit(OpCodes.Ret);
            return typeBuilder;
        }
        static MethodBuilder DefineChannelMethod(TypeBuilder typeBuilder, MethodInfo methodInfo) {
            ParameterInfo[] pis = methodInfo.GetParameters();
            int valueLength = pis.Length;
            Type[] argSeq = new Type[valueLength];
            for (int i = 0; i < valueLength; i++) {
                argSeq[i] = pis[i].ParameterType;
            }
            Type returnType = methodInfo.ReturnType;
            MethodBuilder method = typeBuilder.DefineMethod(methodInfo.Name, ChanneMethodAttributes, returnType, argSeq);
            ILGenerator mIL = method.GetILGenerator();
            // The count is read before the Add, so it equals the new entry's position. That
            // position is the number the method body passes to InvokeMethod.
            int index = LocalMethods.Count;
            LocalMethods.Add(new MethodImpl(methodInfo));
            GenerateILCodeForMethod(index, mIL, returnType, argSeq);
            return method;
        }
        /// <summary>
        /// Emits the mapped typed opcode when the type is listed. Otherwise it emits the fallback
        /// opcode with the type as its operand.
        /// </summary>
        private static void LoadOrStoreIndexByType(ILGenerator mIL, Type type, Dictionary<Type, OpCode> dict, OpCode def) {
            OpCode oc;
            if (dict.TryGetValue(type, out oc)) {
                mIL.Emit(oc);
            }
            else {
                mIL.Emit(def, type);
            }
        }
        static void LoadIndexByType(ILGenerator mIL, Type type) {
            LoadOrStoreIndexByType(mIL, type, LdindOpCodeTypeMap, OpCodes.Ldobj);
        }
        static void StoreIndexByType(ILGenerator mIL, Type type) {
            LoadOrStoreIndexByType(mIL, type, StindOpCodeTypeMap, OpCodes.Stobj);
        }

        /// <summary>
        /// Emits this, methodIndex and a new object[argsCount] holding the boxed arguments, then
        /// calls InvokeMethod and keeps the reply array. Example: for bool TryGet(int key, out
        /// string value) at index 3, it packs {box key, *value}, calls InvokeMethod(3, args),
        /// writes (string)reply[2] into value, then returns reply[0] unboxed as bool.
        /// </summary>
        static void GenerateILCodeForMethod(int methodIndex, ILGenerator mIL, Type returnType, Type[] parameterTypes) {
            int argsCount = parameterTypes.Length;
            LocalBuilder valuePack = mIL.DeclareLocal(typeof(object[]));
            mIL.Emit(OpCodes.Ldarg_0);
            mIL.Emit(OpCodes.Ldc_I4, methodIndex);
            mIL.Emit(OpCodes.Ldc_I4, argsCount);
            mIL.Emit(OpCodes.Newarr, typeof(object));
            for (int index = 0; index < argsCount; index++) {
                // For a by-ref parameter such as ref int, the packed value has the element type,
                // int.
                Type type = parameterTypes[index].IsByRef ? parameterTypes[index].GetElementType() : parameterTypes[index];
                mIL.Emit(OpCodes.Dup);
                mIL.Emit(OpCodes.Ldc_I4, index);
                // Argument 0 is this, so parameter i is loaded as argument i + 1.
                mIL.Emit(OpCodes.Ldarg, (short)(index + 1));
                // The current value behind a ref or out address is read and sent, so out
                // parameters also send whatever they held.
                if (parameterTypes[index].IsByRef) {
                    if (type.IsValueType) {
                        LoadIndexByType(mIL, type);
                        mIL.Emit(OpCodes.Box, type);
                    }
                    else mIL.Emit(OpCodes.Ldind_Ref);
                }
                else {
                    if (parameterTypes[index].IsValueType) mIL.Emit(OpCodes.Box, parameterTypes[index]);
                }
                mIL.Emit(OpCodes.Stelem_Ref);
            }
            mIL.Emit(OpCodes.Call, ChannelInvokeMethod);
            // The reply is stored even for void methods with no by-ref parameters, where it is
            // never read again.
            mIL.Emit(OpCodes.Stloc, valuePack);
            for (int index = 0; index < argsCount; index++) {
                if (parameterTypes[index].IsByRef) {
                    Type type = parameterTypes[index].GetElementType();
                    mIL.Emit(OpCodes.Ldarg, (short)(index + 1));
                    mIL.Emit(OpCodes.Ldloc, valuePack);
                    // By-ref results sit one slot after their parameter index, because slot 0 is
                    // reserved for the return value.
                    mIL.Emit(OpCodes.Ldc_I4, index + 1);
                    mIL.Emit(OpCodes.Ldelem_Ref);
                    if (type.IsValueType) {
                        // Unbox yields the address of the boxed value. The typed load then store
                        // copies it into the caller's variable.
                        mIL.Emit(OpCodes.Unbox, type);
                        LoadIndexByType(mIL, type);
                        StoreIndexByType(mIL, type);
                    }
                    else {
                        mIL.Emit(OpCodes.Castclass, type);
                        mIL.Emit(OpCodes.Stind_Ref);
                    }
                }
            }
            // The return value comes from slot 0. For a value-type return, a null there makes
            // unbox throw NullReferenceException.
            if (returnType != Types.Void) {
                mIL.Emit(OpCodes.Ldloc, valuePack);
                mIL.Emit(OpCodes.Ldc_I4, 0);
                mIL.Emit(OpCodes.Ldelem_Ref);
                if (returnType.IsValueType) {
                    mIL.Emit(OpCodes.Unbox, returnType);
                    LoadIndexByType(mIL, returnType);
                }
                else
                    mIL.Emit(OpCodes.Castclass, returnType);
            }
            mIL.Emit(OpCodes.Ret);
        }

        #endregion
    }
}
