using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ImageProcessingTool.Algorithms
{
    /// <summary>
    /// An algorithm of the algorithm panel: its public methods declared in the derived class are
    /// the steps, run in declaration order, their parameters are edited in the panel.
    /// </summary>
    public abstract class AlgorithmsBase
    {
        public virtual string DisplayName => GetType().Name;

        /// <summary>
        /// The step methods in declaration order.
        /// </summary>
        public List<MethodInfo> Methods => GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(m => !m.IsSpecialName).OrderBy(m => m.MetadataToken).ToList();

        /// <summary>
        /// Every non abstract algorithm of the loaded assemblies, one instance each.
        /// </summary>
        public static List<AlgorithmsBase> FindAll()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        return ex.Types.Where(t => t != null).ToArray();
                    }
                })
                .Where(IsAlgorithm)
                .Select(t => (AlgorithmsBase)Activator.CreateInstance(t))
                .OrderBy(a => a.DisplayName)
                .ToList();
        }

        /// <summary>
        /// A type that can't be loaded (one naming WPF interop types under Mono, say) is none.
        /// </summary>
        private static bool IsAlgorithm(Type type)
        {
            try
            {
                return type.IsSubclassOf(typeof(AlgorithmsBase)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>
        /// The parameter's default as invariant text; without a default that of its type (empty
        /// for reference types).
        /// </summary>
        public string GetDefaultValue(ParameterInfo parameter)
        {
            var value = parameter.HasDefaultValue ? parameter.DefaultValue
                : parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
            return value == null ? string.Empty : TypeDescriptor.GetConverter(parameter.ParameterType).ConvertToInvariantString(value);
        }

        /// <summary>
        /// Runs the steps <paramref name="iterations"/> times each, with the values keyed
        /// "Method.Parameter"; a parameter without a value gets its default.
        /// </summary>
        public ExecutionResult Run(Dictionary<string, object> parameterValues, int iterations)
        {
            var result = new ExecutionResult();
            foreach (var method in Methods)
            {
                var watch = new Stopwatch();
                try
                {
                    var arguments = method.GetParameters().Select(p => parameterValues.TryGetValue($"{method.Name}.{p.Name}", out var value)
                        ? Convert(value, p.ParameterType)
                        : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                    watch.Start();
                    for (var i = 0; i < Math.Max(1, iterations); i++)
                        method.Invoke(this, arguments);
                }
                catch (Exception ex)
                {
                    result.FailureMessage = $"{method.Name}: {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}";
                    return result;
                }
                result.Times.Add(method.Name, watch.Elapsed.TotalMilliseconds / Math.Max(1, iterations));
            }
            return result;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum && value is int index)
                return Enum.GetValues(type).GetValue(index);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The outcome of a run: the mean time per step or the failure.
    /// </summary>
    public class ExecutionResult
    {
        public Dictionary<string, double> Times { get; } = new Dictionary<string, double>();

        public string FailureMessage { get; set; }

        public bool HasFailed => FailureMessage != null;

        public string ToFormattedString()
        {
            var text = new StringBuilder();
            foreach (var time in Times)
                text.AppendLine($"{time.Key}: {time.Value:0.000} ms");
            return text.ToString().TrimEnd();
        }
    }
}
