namespace DownLoadManager.Common.Constants
{
    /// <summary>
    /// Values of the current launch that every layer reads: the business process being run and
    /// the caller's identity sent with each API request.
    /// </summary>
    public static class GenericConstants
    {
        public static string BusinessProcessName { get; set; }

        public static string Token { get; set; }

        public static string CustomerId { get; set; }

        public static string Puid { get; set; }

        public static string Guid { get; set; }
    }
}
