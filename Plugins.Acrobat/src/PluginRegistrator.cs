namespace Plugins.Acrobat
{
    using Finkit.ManicTime.Shared.Plugins;

    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>
    /// The adobe registrator.
    /// </summary>
    [Plugin]
    public class PluginRegistrator
    {
        /// <summary>
        /// Registration of adobe retreiver as standard plugin.
        /// </summary>
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AcrobatRetreiver());
        }
    }
}
