using System;
using DownLoadManager.Diagnostics;
using DownLoadManagerDAL;
using Xunit;

namespace Tests
{
    [Collection("form")]
    public class DbBaseTests
    {
        // Built without a diagnostic, a setting that does not read ends in the wrapped error.
        [Fact]
        public void FailureWithoutDiagnosticIsWrapped()
        {
            Environment.SetEnvironmentVariable("RETRY_COUNT", "three");
            try
            {
                Assert.IsType<FormatException>(Assert.Throws<DownLoadManagerException>(() => new DbBase()).InnerException);
            }
            finally
            {
                Environment.SetEnvironmentVariable("RETRY_COUNT", null);
            }
        }
    }
}
