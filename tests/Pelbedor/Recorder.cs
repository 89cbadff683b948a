/*
 * Stands in for any interface T in tests: Create builds a DispatchProxy whose every call reaches
 * Invoke, which logs the method name and arguments in Calls, then returns the answer set in
 * Answers for that name, or else a default value. Tests read Calls to see what the code under test
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Tests.Pelbedor
{
    /// <summary>
    /// An implementation of any interface that records each call and answers with a completed
    /// task of the default value, or with the answer set for the method's name.
    /// </summary>
    public class Recorder<T> : DispatchProxy where T : class
    {
        public List<(string Method, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public Dictionary<string, Func<object>> Answers { get; } = new Dictionary<string, Func<object>>();

        public static (T Instance, Recorder<T> Recorder) Create()
        {
            var instance = DispatchProxy.Create<T, Recorder<T>>();
            // The proxy's generated type derives from Recorder<T> and implements T, so one object
            // serves as both; the cast goes through object because T has no conversion to
            // Recorder<T>.
            return (instance, (Recorder<T>)(object)instance);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Locked so that calls made from several threads are not lost.
            lock (Calls)
                Calls.Add((targetMethod.Name, args));
            // Answers are keyed by name only, so overloads of a method share one answer.
            if (Answers.TryGetValue(targetMethod.Name, out var answer))
                return answer();
            var type = targetMethod.ReturnType;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // Task<X> gets a completed Task.FromResult of default X, built by reflection
                // because X is known only at run time.
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            // Other value types get their default; void and reference types get null.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
