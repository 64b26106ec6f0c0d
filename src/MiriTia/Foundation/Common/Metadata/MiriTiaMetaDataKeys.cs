namespace MiriTia.Foundation.Common.Metadata
{
    public static class MiriTiaMetaDataKeys
    {
        /// <summary>
        /// Name of the licence whose status is cached in application state.
        /// </summary>
        public const string CryptoKey = "MiriTiaCryptoKey";
    }
}
