// Stand-in for Rhino.Mocks 3.5, which no package registry serves. It holds only the members the
// tests call: stubs of interfaces and classes built with Castle DynamicProxy, Stub(..).Return(..),
// IgnoreArguments() and AssertWasCalled(..).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Castle.DynamicProxy;

namespace Rhino.Mocks
{
    public class MockRepository
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static T GenerateStub<T>() where T : class
        {
            var interceptor = new StubInterceptor();
            if (typeof(T).IsInterface)
                return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), interceptor);
            return (T)Generator.CreateClassProxy(typeof(T), interceptor);
        }
    }

    public interface IMethodOptions<T>
    {
        IMethodOptions<T> Return(T objToReturn);

        IMethodOptions<T> IgnoreArguments();
    }

    public static class RhinoMocksExtensions
    {
        public static IMethodOptions<R> Stub<T, R>(this T mock, Func<T, R> action) where T : class
        {
            return new MethodOptions<R>(AddExpectation(mock, m => action(m)));
        }

        public static IMethodOptions<object> Stub<T>(this T mock, Action<T> action) where T : class
        {
            return new MethodOptions<object>(AddExpectation(mock, action));
        }

        public static void AssertWasCalled<T>(this T mock, Action<T> action) where T : class
        {
            AssertWasCalled(mock, action, options => { });
        }

        public static void AssertWasCalled<T>(this T mock, Action<T> action,
                                              Action<IMethodOptions<object>> setupConstraints) where T : class
        {
            StubInterceptor interceptor = InterceptorOf(mock);
            var expected = new Call(interceptor.Record(mock, action));
            setupConstraints(new MethodOptions<object>(expected));
            // A missing call throws InvalidOperationException here, whereas Rhino Mocks throws its
            // own ExpectationViolationException.
            if (!interceptor.WasCalled(expected))
                throw new InvalidOperationException("Expected call to " + expected.Method + " was not made.");
        }

        private static Call AddExpectation<T>(T mock, Action<T> action) where T : class
        {
            StubInterceptor interceptor = InterceptorOf(mock);
            var expectation = new Call(interceptor.Record(mock, action));
            lock (interceptor.Expectations)
                interceptor.Expectations.Add(expectation);
            return expectation;
        }

        private static StubInterceptor InterceptorOf(object mock)
        {
            var accessor = mock as IProxyTargetAccessor;
            if (accessor == null)
                throw new InvalidOperationException("The object is not a stub made by MockRepository.");
            return accessor.GetInterceptors().OfType<StubInterceptor>().First();
        }
    }

    internal class MethodOptions<T> : IMethodOptions<T>
    {
        private readonly Call _call;

        public MethodOptions(Call call)
        {
            _call = call;
        }

        public IMethodOptions<T> Return(T objToReturn)
        {
            _call.ReturnValue = objToReturn;
            return this;
        }

        public IMethodOptions<T> IgnoreArguments()
        {
            _call.IgnoreArguments = true;
            return this;
        }
    }

    internal class Call
    {
        public readonly MethodInfo Method;
        public readonly object[] Arguments;
        public object ReturnValue;
        public bool IgnoreArguments;

        public Call(MethodInfo method, object[] arguments)
        {
            Method = method;
            Arguments = arguments;
        }

        public Call(Call recorded) : this(recorded.Method, recorded.Arguments)
        {
        }

        public bool Matches(Call actual)
        {
            if (Method != actual.Method &&
                (Method.DeclaringType != actual.Method.DeclaringType || Method.ToString() != actual.Method.ToString()))
                return false;
            return IgnoreArguments || Arguments.SequenceEqual(actual.Arguments, new ArgumentComparer());
        }

        private class ArgumentComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                if (x is Array && y is Array)
                    return ((Array)x).Cast<object>().SequenceEqual(((Array)y).Cast<object>());
                return object.Equals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return 0;
            }
        }
    }

    internal class StubInterceptor : IInterceptor
    {
        public readonly List<Call> Expectations = new List<Call>();
        private readonly List<Call> _calls = new List<Call>();
        private Call _recorded;

        public Call Record<T>(T mock, Action<T> action)
        {
            lock (this)
            {
                _recorded = null;
                action(mock);
                if (_recorded == null)
                    throw new InvalidOperationException("The action made no call on the stub.");
                return _recorded;
            }
        }

        public bool WasCalled(Call expected)
        {
            lock (_calls)
                return _calls.Any(expected.Matches);
        }

        public void Intercept(IInvocation invocation)
        {
            var call = new Call(invocation.GetConcreteMethod(), invocation.Arguments);
            Type returnType = call.Method.ReturnType;
            invocation.ReturnValue = returnType.IsValueType && returnType != typeof(void)
                                         ? Activator.CreateInstance(returnType)
                                         : null;
            // Property setters are only recorded as plain calls, so a value assigned to a stub
            // property is not returned by its getter, unlike Rhino Mocks stubs, which keep
            // property values.
            if (Monitor.IsEntered(this) && _recorded == null)
            {
                _recorded = call;
                return;
            }

            lock (_calls)
                _calls.Add(call);

            Call expectation;
            lock (Expectations)
                expectation = Expectations.FirstOrDefault(e => e.Matches(call));
            if (expectation != null)
                invocation.ReturnValue = expectation.ReturnValue;
        }
    }
}
