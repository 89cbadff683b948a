/*
 * Declares checks that accept or reject a body height in cm, weight in kg or knee-to-ground
 * distance in mm for a user information model.
 */
using PELBEDOR.Core.Portable.Models;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IValidationService
    {
        bool ValidateBodyHeightInCm(IUserInformationModel model, int value);
        bool ValidateBodyWeightInKg(IUserInformationModel model, int value);
        bool ValidateKneeToGroundDistInMm(IUserInformationModel model, int value);
    }
}
