namespace Brivivel.Telemetry.Extensions
{
    public enum ComponentType
    {
        /// <summary>
        /// The web application
        /// </summary>
        Web = 0,

        /// <summary>
        /// The smart application
        /// </summary>
        SmartApp = 1,

        /// <summary>
        /// The device
        /// </summary>
        Device = 2,

        /// <summary>
        /// The background process
        /// </summary>
        BackgroundProcess = 3,

        /// <summary>
        /// The web service 
        /// </summary>
        WebService = 4,

        /// <summary>
        /// The executable
        /// </summary>
        Executable = 5,

        /// <summary>
        /// The DLL
        /// </summary>
        DynamicLinkLibrary = 6,

        /// <summary>
        /// These three have no summary, and their numbers follow on in order; keep the explicit
        /// values when adding members so stored values keep their meaning.
        /// </summary>
        JobService = 7,

        WorkflowComponent = 8,

        DataStore = 9,

        /// <summary>
        /// The other
        /// </summary>
        Other = 10
    }
}
