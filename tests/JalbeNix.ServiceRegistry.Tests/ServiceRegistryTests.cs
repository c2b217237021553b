/*
 * Checks the service registry's rounds of initialization and its handling of late registration.
 * DependentService registers itself in its constructor and reports itself initialized only once
 * the service it depends on is found in the registry. The registry indexer returns null for a
 * service that is not yet initialized. The first test traces the rounds and call counts that come
 * from this, and the second test registers services after the registry has finished initializing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.ServiceRegistry.Tests
{
    public class ServiceRegistryTests
    {
        /// <summary>
        /// Registers itself like the product's services and initializes once its dependency is
        /// available in the registry.
        /// </summary>
        private class DependentService : IInitializableService
        {
            /// <summary>
            /// Null means no dependency, so Initialize always succeeds.
            /// </summary>
            private readonly ServiceType? m_Needs;

            public DependentService(ServiceType type, ServiceType? needs)
            {
                ServiceType = type;
                m_Needs = needs;
                // Registering in the constructor means creating the object is enough to put it
                // into the registry.
                this.Register();
            }

            public ServiceType ServiceType { get; }
            public bool Initialized { get; private set; }
            public int Calls { get; private set; }

            public void Initialize()
            {
                Calls++;
                // The indexer gives null for a registered but uninitialized service (see the
                // RollCounter assertion below), so this succeeds only once the dependency itself
                // has initialized.
                Initialized = m_Needs == null || ServiceExtensions.Services[m_Needs.Value] != null;
            }
        }

        [Fact]
        public void Initialize_RunsRoundsUntilNothingMoreInitializes_AndReportsTheServiceThatFails()
        {
            Isolated.Run(_ =>
            {
                var lane = new DependentService(ServiceType.Lane, ServiceType.Distortion);
                var distortion = new DependentService(ServiceType.Distortion, null);
                var broken = new DependentService(ServiceType.RollCounter, ServiceType.Pharma);
                var initialized = new List<IService>();
                ServiceExtensions.Services.ServiceInitialized += s => initialized.AddRange(s);

                Assert.False(ServiceExtensions.Services.Initialize());

                // Round 1: lane fails because Distortion is not initialized yet, distortion
                // succeeds, broken fails. Round 2: lane succeeds, broken fails. Round 3: broken
                // fails and nothing new initializes, so the rounds stop. This gives lane 2 calls,
                // distortion 1 and broken 3.
                Assert.Equal((2, 1), (lane.Calls, distortion.Calls));
                Assert.True(lane.Initialized);
                Assert.Equal(3, broken.Calls);
                Assert.Same(lane, ServiceExtensions.Services[ServiceType.Lane]);
                Assert.Null(ServiceExtensions.Services[ServiceType.RollCounter]);
                Assert.Equal("RollCounter", ServiceExtensions.Services.UninitializedServices);
                Assert.False(ServiceExtensions.Services.Initialized);
                // ServiceInitialized is not raised while any service fails.
                Assert.Empty(initialized);

                // Once the missing dependency is there, the next Initialize completes.
                new DependentService(ServiceType.Pharma, null);
                Assert.True(ServiceExtensions.Services.Initialize());
                Assert.True(broken.Initialized);
                // After a complete run the event carries all four services, including those that
                // initialized in the earlier, failed call.
                Assert.Equal(4, initialized.Count);
            });
        }

        [Fact]
        public void RegisteringIntoAnInitializedRegistry_InitializesAtOnce_OrThrowsAndRejectsDuplicates()
        {
            Isolated.Run(_ =>
            {
                new DependentService(ServiceType.Distortion, null);
                Assert.True(ServiceExtensions.Services.Initialize());

                // In an already initialized registry, registration initializes the new service at
                // once.
                var late = new DependentService(ServiceType.Lane, ServiceType.Distortion);
                Assert.True(late.Initialized);
                Assert.Same(late, ServiceExtensions.Services[ServiceType.Lane]);

                // A late service whose dependency is missing throws, and the registry does not
                // keep it.
                Assert.Throws<InvalidOperationException>(() => new DependentService(ServiceType.RollCounter, ServiceType.Pharma));
                Assert.Null(ServiceExtensions.Services[ServiceType.RollCounter]);
                // A second service of an existing type is refused with false, both from its
                // constructor's Register and from this one, and no exception is thrown.
                Assert.False(((IService)new DependentService(ServiceType.Lane, null)).Register());
            });
        }
    }
}
