/*
 * Builds callable delegates for reflected members by compiling expression trees, once per member.
 * Each factory subclass supplies Build, and the shared base caches the result so later calls
 * return the same delegate. The delegates take and return object, so the trees convert arguments
 * to the member's types on the way in and box results on the way out. Target and Box do the
 * instance and return-value parts for every factory. Each factory is used through its static
 * Instance, so its cache is shared across the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Garberex.Dynamic.Factories
{
    /// <summary>Calls a method on instance (ignored for static methods); ref/out values are written back into args.</summary>
    public delegate object DynamicMethodHandler(object instance, object[] args);

    /// <summary>Reads a field or property of instance.</summary>
    public delegate object DynamicGetMemberHandler(object instance);

    /// <summary>Writes a field or property of instance; a boxed struct is changed in place.</summary>
    public delegate void DynamicSetMemberHandler(ref object instance, object value);

    /// <summary>Calls a constructor with args.</summary>
    public delegate object DynamicConstructorHandler(object[] args);

    /// <summary>Compiles one handler per member and keeps it.</summary>
    public abstract class DynamicFactoryBase<TMember, THandler> where TMember : MemberInfo
    {
        private readonly ConcurrentDictionary<TMember, THandler> _Handlers = new ConcurrentDictionary<TMember, THandler>();

        public THandler Create(TMember member)
        {
            if (member == null) throw new ArgumentNullException("member");
            // GetOrAdd may run Build more than once when two threads ask for the same member at
            // the same moment. Only one delegate is stored, and both threads get that one.
            return _Handlers.GetOrAdd(member, Build);
        }

        protected abstract THandler Build(TMember member);

        /// <summary>The instance as declaringType; a struct is unboxed in place, so changes stay in the box.</summary>
        protected static Expression Target(Expression instance, MemberInfo member, bool isStatic)
        {
            if (isStatic) return null;
            Type type = member.DeclaringType;
            // Unbox yields a reference into the box rather than a copy. So a setter or method that
            // changes a struct changes the boxed value the caller holds, whereas a plain
            // conversion would act on a copy and the change would be lost.
            return type.IsValueType ? Expression.Unbox(instance, type) : Expression.Convert(instance, type);
        }

        protected static Expression Box(Expression value)
        {
            // A void call has no value to convert, so it is wrapped in a block whose last
            // expression, null, becomes the result.
            return value.Type == typeof(void) ? (Expression)Expression.Block(value, Expression.Constant(null)) : Expression.Convert(value, typeof(object));
        }
    }

    public sealed class DynamicMethodFactory : DynamicFactoryBase<MethodInfo, DynamicMethodHandler>
    {
        public static readonly DynamicMethodFactory Instance = new DynamicMethodFactory();

        /// <summary>serviceType is the type of the instances the handler gets; the call goes through method's own declaring type.</summary>
        public DynamicMethodHandler Create(MethodInfo method, Type serviceType)
        {
            return Create(method);
        }

        protected override DynamicMethodHandler Build(MethodInfo method)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var args = Expression.Parameter(typeof(object[]), "args");
            var parameters = method.GetParameters();
            var locals = new ParameterExpression[parameters.Length];
            var body = new List<Expression>();
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                // A ref or out parameter's type is ByRef, so the local takes the element type.
                // Passing that local to the call lets the method write into it.
                locals[i] = Expression.Variable(type.IsByRef ? type.GetElementType() : type);
                // Out parameters are not read from args, so their slot may hold anything,
                // including null.
                if (!parameters[i].IsOut) body.Add(Expression.Assign(locals[i], Expression.Convert(Expression.ArrayIndex(args, Expression.Constant(i)), locals[i].Type)));
            }
            var result = Expression.Variable(typeof(object));
            body.Add(Expression.Assign(result, Box(Expression.Call(Target(instance, method, method.IsStatic), method, locals))));
            for (int i = 0; i < parameters.Length; i++)
            {
                // Every ref and out value is copied back into args after the call. Example: for
                // bool TryParse(string s, out int n) with args {"5", null}, the handler returns
                // boxed true and leaves args[1] as boxed 5.
                if (parameters[i].ParameterType.IsByRef) body.Add(Expression.Assign(Expression.ArrayAccess(args, Expression.Constant(i)), Box(locals[i])));
            }
            body.Add(result);
            var variables = new List<ParameterExpression>(locals) { result };
            return Expression.Lambda<DynamicMethodHandler>(Expression.Block(variables, body), instance, args).Compile();
        }
    }

    public sealed class DynamicGetPropertyFactory : DynamicFactoryBase<PropertyInfo, DynamicGetMemberHandler>
    {
        public static readonly DynamicGetPropertyFactory Instance = new DynamicGetPropertyFactory();

        protected override DynamicGetMemberHandler Build(PropertyInfo property)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            // GetGetMethod(true) also finds a non-public getter, so whether the property is static
            // is judged for private properties too.
            var target = Target(instance, property, property.GetGetMethod(true).IsStatic);
            return Expression.Lambda<DynamicGetMemberHandler>(Box(Expression.Property(target, property)), instance).Compile();
        }
    }

    public sealed class DynamicSetPropertyFactory : DynamicFactoryBase<PropertyInfo, DynamicSetMemberHandler>
    {
        public static readonly DynamicSetPropertyFactory Instance = new DynamicSetPropertyFactory();

        protected override DynamicSetMemberHandler Build(PropertyInfo property)
        {
            // The instance parameter is by reference to match DynamicSetMemberHandler. Together
            // with Target's Unbox, the assignment lands in the caller's boxed struct.
            var instance = Expression.Parameter(typeof(object).MakeByRefType(), "instance");
            var value = Expression.Parameter(typeof(object), "value");
            var target = Target(instance, property, property.GetSetMethod(true).IsStatic);
            var assign = Expression.Assign(Expression.Property(target, property), Expression.Convert(value, property.PropertyType));
            return Expression.Lambda<DynamicSetMemberHandler>(assign, instance, value).Compile();
        }
    }

    public sealed class DynamicGetFieldFactory : DynamicFactoryBase<FieldInfo, DynamicGetMemberHandler>
    {
        public static readonly DynamicGetFieldFactory Instance = new DynamicGetFieldFactory();

        protected override DynamicGetMemberHandler Build(FieldInfo field)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            // Static fields get a null target, so the instance passed in is ignored for them.
            return Expression.Lambda<DynamicGetMemberHandler>(Box(Expression.Field(Target(instance, field, field.IsStatic), field)), instance).Compile();
        }
    }

    public sealed class DynamicSetFieldFactory : DynamicFactoryBase<FieldInfo, DynamicSetMemberHandler>
    {
        public static readonly DynamicSetFieldFactory Instance = new DynamicSetFieldFactory();

        protected override DynamicSetMemberHandler Build(FieldInfo field)
        {
            // Expressions cannot assign readonly or const-like fields; reflection can.
            if (field.IsInitOnly) return (ref object instance, object value) => field.SetValue(instance, value);
            var instance = Expression.Parameter(typeof(object).MakeByRefType(), "instance");
            var value = Expression.Parameter(typeof(object), "value");
            var assign = Expression.Assign(Expression.Field(Target(instance, field, field.IsStatic), field), Expression.Convert(value, field.FieldType));
            return Expression.Lambda<DynamicSetMemberHandler>(assign, instance, value).Compile();
        }
    }

    public sealed class DynamicConstructorFactory : DynamicFactoryBase<ConstructorInfo, DynamicConstructorHandler>
    {
        public static readonly DynamicConstructorFactory Instance = new DynamicConstructorFactory();

        protected override DynamicConstructorHandler Build(ConstructorInfo constructor)
        {
            var args = Expression.Parameter(typeof(object[]), "args");
            var parameters = constructor.GetParameters();
            var values = new Expression[parameters.Length];
            for (int i = 0; i < values.Length; i++) values[i] = Expression.Convert(Expression.ArrayIndex(args, Expression.Constant(i)), parameters[i].ParameterType);
            // Arguments are converted one per constructor parameter with no write-back for ref
            // parameters, and a struct result is boxed.
            return Expression.Lambda<DynamicConstructorHandler>(Box(Expression.New(constructor, values)), args).Compile();
        }
    }
}
