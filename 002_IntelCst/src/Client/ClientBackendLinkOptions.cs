/*
 * Holds the retry limit for a client-to-backend link. The limit is checked once when the object is
 * built and cannot change afterwards.
 */
using System;


namespace Intel.Cst.Client
{
    /// <summary>
    /// Link options
    /// </summary>
    internal class ClientBackendLinkOptions
    {
        public const int DEFAULT_MAX_RETRIES = 5;

        public readonly uint MaxRetries;

        public ClientBackendLinkOptions(uint maxRetries = DEFAULT_MAX_RETRIES)
        {
            // Zero is rejected, so at least one attempt is always allowed.
            if (maxRetries < 1)
            {
                throw new ArgumentException("maxRetries must be at least 1!");
            }
            this.MaxRetries = maxRetries;
        }
    }

}
