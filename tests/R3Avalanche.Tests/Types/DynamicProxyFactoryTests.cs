/*
 * Checks that a wrapper proxy forwards calls to whatever object is in Value: Add(2) on the proxy
 * raises the wrapped counter from 5 to 7, and the wrapped object's Count shows it.
 */
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Types
{
    public class DynamicProxyFactoryTests
    {
        public class Counter
        {
            public virtual int Count { get; set; }

            public virtual int Add(int amount)
            {
                Count += amount;
                return Count;
            }
        }

        [Fact]
        public void AClassWrapperProxySendsCallsToValue()
        {
            var wrapper = DynamicProxyFactory.CreateWrapperProxy<Counter>();
            wrapper.Value = new Counter { Count = 5 };

            Assert.Equal(7, wrapper.Proxy.Add(2));
            Assert.Equal(7, wrapper.Value.Count);
        }
    }
}
