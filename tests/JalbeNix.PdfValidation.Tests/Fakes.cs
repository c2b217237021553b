/*
 * Test helpers for the validation tests. Fake makes Castle DynamicProxy interface proxies whose
 * property getters return preset answers, and registers them as services or settings. Isolated
 * runs a test body on its own thread and rethrows its failure on the caller. TestPdf writes a
 * small PDF file with a matching cross-reference table from literal object bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.PdfValidation.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: answers what it was told (Initialized is
    /// true), defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        /// <summary>
        /// Keys are getter method names; Initialized starts true, so every fake reports itself as
        /// initialized.
        /// </summary>
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object> { ["get_Initialized"] = true };

        public object Proxy { get; private set; }

        public static Fake Service(ServiceType type, Type contract)
        {
            // Services also expose IInitializableService, answer ServiceType, and are registered
            // at once.
            var fake = Of(contract, typeof(IInitializableService)).Answer("ServiceType", type);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public static Fake Settings(SettingsType type, Type contract)
        {
            // Settings answer Types with a one-element array holding the given type.
            var fake = Of(contract, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        /// <summary>
        /// Passing the contract twice adds no extra interface.
        /// </summary>
        public static object Plain(Type contract) => Of(contract, contract).Proxy;

        private static Fake Of(Type main, Type more)
        {
            var fake = new Fake();
            // The extra interface is added only when main does not already include it.
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more.IsAssignableFrom(main) ? new Type[0] : new[] { more }, fake);
            return fake;
        }

        public Fake Answer(string property, object value)
        {
            // A later answer for the same property replaces the earlier one; returning this allows
            // chaining.
            m_Answers["get_" + property] = value;
            return this;
        }

        public void Intercept(IInvocation invocation)
        {
            // Answered getters return their value, and other members returning a value type get
            // its default. Everything else, setters included, returns null or nothing, so setting
            // a property on a fake does not change what its getter returns.
            if (m_Answers.TryGetValue(invocation.Method.Name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    public static class Isolated
    {
        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new
        /// thread.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            // Exceptions are caught on the thread, because an unhandled one there would end the
            // test process instead of failing the test.
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // Rethrown on the calling thread with its original stack trace; this runs after Join,
            // so error is final.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// Writes a PDF file from object bodies numbered from 1 (null leaves a number free).
    /// </summary>
    public static class TestPdf
    {
        public static string Write(params string[] objects)
        {
            var pdf = new StringBuilder("%PDF-1.5\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // The offset is kept even for a null body, so offsets[i] stays aligned with object
                // i + 1.
                offsets.Add(pdf.Length);
                if (objects[i] != null)
                    pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // One subsection from 0: entry 0 is the required free head, followed by one line per
            // object, marked free for null bodies.
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
                pdf.Append(objects[i] != null ? $"{offsets[i]:D10} 00000 n \n" : "0000000000 65535 f \n");
            // The trailer names object 1 as Root, so the first body must be the catalog.
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            // Offsets are string lengths, so they equal byte positions only while each character
            // is written as one byte.
            File.WriteAllBytes(file, Encoding.GetEncoding(28591).GetBytes(pdf.ToString()));
            return file;
        }

        /// <summary>
        /// Length counts the characters of data; empty data gives /Length 0 and an empty stream.
        /// </summary>
        public static string Stream(string dictionary, string data) => $"<< {dictionary} /Length {data.Length} >>\nstream\n{data}\nendstream";
    }
}
