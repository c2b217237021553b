/*
 * Test helpers for the QLink tests. Fake answers interface calls through a Castle dynamic proxy
 * and records each call. Isolated gives a temporary base folder per test run, fresh subfolders,
 * bodies run on their own thread, polling, and ready-made roll tickets. Fake.Service and
 * Fake.Settings build a proxy, set its answers and only then call Register on it, so the answers
 * are in place when registration runs. Isolated's static constructor points the command-line path
 * argument at the base folder before any of its members is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions.CommandLineParser;
using Castle.DynamicProxy;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;

namespace JalbeNix.QLink.Tests
{
    /// <summary>
    /// Stand-in for a service or settings interface: answers what it was told (Initialized is
    /// true) and defaults otherwise; every call is recorded.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        /// <summary>
        /// Answers are keyed by method name, so overloads share one answer; property getters show
        /// up as get_X. Initialized starts out true, so every fake looks ready unless a test
        /// replaces that answer.
        /// </summary>
        private readonly Dictionary<string, Func<object[], object>> m_Answers = new Dictionary<string, Func<object[], object>> { ["get_Initialized"] = a => true };

        public object Proxy { get; private set; }

        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static Fake Service(ServiceType type, Type contract)
        {
            // ServiceType is answered before Register is called, so registration already sees the
            // given type.
            var fake = Of(contract, typeof(IInitializableService)).Answer("ServiceType", type);
            ((IService)fake.Proxy).Register();
            return fake;
        }

        public static Fake Settings(SettingsType type, Type contract)
        {
            var fake = Of(contract, typeof(ISettings)).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        public static Fake Of(Type main, Type more)
        {
            var fake = new Fake();
            // If main already implements the extra interface (for example when both are the same
            // type), it is not passed again and the proxy implements main alone.
            fake.Proxy = s_Generator.CreateInterfaceProxyWithoutTarget(main, more.IsAssignableFrom(main) ? new Type[0] : new[] { more }, fake);
            return fake;
        }

        /// <summary>
        /// The value is wrapped in a function that ignores the arguments and is stored under the
        /// getter's name.
        /// </summary>
        public Fake Answer(string property, object value) => Returns("get_" + property, a => value);

        public Fake Returns(string method, Func<object[], object> answer)
        {
            m_Answers[method] = answer;
            return this;
        }

        public void Intercept(IInvocation invocation)
        {
            // Calls is added to under a lock on itself because the code under test may call the
            // proxy from another thread; readers take the same lock.
            lock (Calls) Calls.Add((invocation.Method.Name, invocation.Arguments));
            // Without an answer, a value-type result gets its default (false, 0) because a null
            // ReturnValue cannot stand for a value type; void methods and reference types are left
            // at null.
            if (m_Answers.TryGetValue(invocation.Method.Name, out var answer)) invocation.ReturnValue = answer(invocation.Arguments);
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    public static class Isolated
    {
        /// <summary>
        /// The program's base folder (Directories.PathBase) for the whole test run.
        /// </summary>
        public static readonly string Base = Path.Combine(Path.GetTempPath(), "JalbeNix.QLink.Tests", Guid.NewGuid().ToString("N"));

        static Isolated()
        {
            Directory.CreateDirectory(Base);
            // Registers a switch that takes one value and evaluates it as if /path followed by
            // Base had been given on the command line.
            Arguments.Instance.AddArgument("path", 1);
            Arguments.Instance.EvaluateArguments(new[] { "/path", Base });
        }

        public static string NewFolder(string name)
        {
            // Eight hex digits of a GUID keep apart folders that share a name.
            string dir = Path.Combine(Base, name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Registry and settings service are per thread under tests, so each body runs on a new
        /// thread.
        /// </summary>
        public static void Run(Action body)
        {
            // Written on the worker thread and read only after Join has returned.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // Rethrown through ExceptionDispatchInfo, so the failure keeps the worker's stack
            // trace and fails the test on the calling thread.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static bool WaitFor(Func<bool> condition)
        {
            // Polls at most 100 times with 100 ms sleeps, about ten seconds in all.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            // Checked once more, so a condition that became true during the last sleep still
            // counts.
            return condition();
        }

        /// <summary>
        /// A pending three-lane roll ticket in the given ticket folder.
        /// </summary>
        public static RollTicket Ticket(string ticketDir, string rollId)
        {
            var ticket = new RollTicket(ticketDir)
            {
                RollID = rollId,
                OrderID = "ORDER1",
                ArticleID = "ART7",
                RollUniqueID = "SN1_" + rollId,
                RelativeDirectory = Path.Combine("..", "Data", rollId),
                RepeatConfig = new RepeatConfig(250, 2500, 0, 300, 3000, 0.1, 3, 2, false, new IWebLane[0], 0, 0, true),
            };
            // The state is changed after the initializer, so the ticket starts out pending.
            ticket.ChangeState(RollState.Pending);
            return ticket;
        }
    }
}
