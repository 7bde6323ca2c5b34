// Stand-in for Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling (not served by NuGet
// here): the detection strategy contract and a retry policy with an incremental wait, written
// from how DbBase and AppTransientErrorDetectionStrategy call them.
using System;
using System.Threading;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    /// <summary>
    /// Runs an action and, while the strategy calls its error transient, runs it again up to
    /// retryCount more times, waiting initialInterval, then one increment longer each time.
    /// </summary>
    public class RetryPolicy<T> where T : ITransientErrorDetectionStrategy, new()
    {
        private readonly int retryCount;
        private readonly TimeSpan initialInterval;
        private readonly TimeSpan increment;
        private readonly T strategy = new T();

        public RetryPolicy(int retryCount, TimeSpan initialInterval, TimeSpan increment)
        {
            this.retryCount = retryCount;
            this.initialInterval = initialInterval;
            this.increment = increment;
        }

        public void ExecuteAction(Action action)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex) when (attempt < retryCount && strategy.IsTransient(ex))
                {
                    Thread.Sleep(initialInterval + TimeSpan.FromTicks(increment.Ticks * attempt));
                }
            }
        }
    }
}
