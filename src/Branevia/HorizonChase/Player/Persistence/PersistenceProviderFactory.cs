namespace Branevia.HorizonChase.Player.Persistence
{
    using UnityEngine;
    using Branevia.HorizonChase.Player.Persistence;

    /// <summary>
    /// Class Factory for a persistence provider
    /// </summary>
    public static class PersistenceProviderFactory
    {
        /// <summary>
        /// Instance of a IPersistenceProvider choices between all available providers
        /// </summary>
        private static IUserProfilePersistenceProvider _cachedProvider;

        /// <summary>
        /// This method gets a persistence provider and caches it in a static variable
        /// </summary>
        /// <returns>An instance of an IPersistenceProvider</returns>
        public static IUserProfilePersistenceProvider GetPersistenceProvider()
        {
            // Update this method according to the plataforms
            if (_cachedProvider == null)
            {
                // Always creates the Steam provider; the first instance is cached and returned on
                // every later call.
                _cachedProvider = new SteamPersistenceProvider();
            }

            return _cachedProvider;
        }
    }
}
