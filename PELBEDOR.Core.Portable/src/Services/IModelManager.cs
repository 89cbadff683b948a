namespace PELBEDOR.Core.Portable.Services
{
    using System.Threading.Tasks;

    using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

    public interface IModelManager
    {
        /// <summary>
        /// Refreshes the models from the device driver config.
        /// </summary>
        void DriverConfigToModels(UneDevice device);

        /// <summary>
        /// Copies values that are not sliders, such as dates and step counts, from the device into
        /// the models.
        /// </summary>
        Task NonSliderInfoToModels(IPelbedorDeviceService service);
    }
}
