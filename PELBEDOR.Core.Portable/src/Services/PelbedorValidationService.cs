/*
 * Checks body height, body weight and knee-to-ground distance against the minimum and maximum the
 * model provides, with both bounds inclusive; for example, with Min 100 and Max 200, both 100 and
 * 200 pass and 201 fails.
 */
using PELBEDOR.Core.Portable.Models;

namespace PELBEDOR.Core.Portable.Services
{
    public class PelbedorValidationService : IValidationService
    {
        public bool ValidateBodyHeightInCm(IUserInformationModel model, int value)
        {
            return value >= model.BodyHeight.Min && value <= model.BodyHeight.Max;
        }

        public bool ValidateBodyWeightInKg(IUserInformationModel model, int value)
        {
            return value >= model.BodyWeight.Min && value <= model.BodyWeight.Max;
        }

        public bool ValidateKneeToGroundDistInMm(IUserInformationModel model, int value)
        {
            return value >= model.KneeToGroundDistance.Min && value <= model.KneeToGroundDistance.Max;
        }
    }
}
