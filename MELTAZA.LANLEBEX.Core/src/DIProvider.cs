namespace MELTAZA.LANLEBEX.Core
{
    /// <summary>
    /// Holds the app's dependency container for the libraries that cannot take their services by
    /// constructor (Bluetooth data sources, renderers).
    /// </summary>
    public static class DIProvider
    {
        /// <summary>
        /// The container set by <see cref="Init"/>; null before.
        /// </summary>
        public static IDependencyRegistrationContainer Container { get; private set; }

        public static void Init(IDependencyRegistrationContainer container)
        {
            Container = container;
        }
    }
}
