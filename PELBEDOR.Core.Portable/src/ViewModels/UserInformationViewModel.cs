/*
 * Collects a user's body parameters on one wizard page and sends each accepted value to the
 * connected device as a slider write. Those values are body height (centimetres, or feet and
 * inches), body weight (kilograms or pounds), two angles picked from lists, knee-to-ground
 * distance (centimetres, or inches plus a fraction) and a bilateral switch. A write that succeeds
 * is copied into the model's Act value and sets one bit in model.AreUserParamsDefaults; the whole
 * mask is then written to SL_APPDATA1. OnResetPropertyAfterBtFailure puts a slider's old value
 * back, and UpdateViewModel rebuilds every field from the model. The validity flags and both
 * angles decide, through CheckIsEnabledState, whether navigation to Calibration is enabled and
 * what the wizard's permission service records.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Storage.Core;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class UserInformationViewModel : WizardControlTemplateViewModel
    {
        //Services 
        readonly IStorageService storageService;
        /// <summary>
        /// Gives access to CurrentlyRegisteredUserId, which selects this user's SessionData row
        /// when not in demo mode.
        /// </summary>
        readonly IUserManagementService userManagementService;
        /// <summary>
        /// Builds the localized "below minimum" and "above maximum" messages used by the three
        /// Update*Error methods.
        /// </summary>
        readonly ITextParsingService textParsingService;
        /// <summary>
        /// Used only in InitPage, where IdleSettings(true) runs before any data is loaded.
        /// </summary>
        readonly ISystemService systemService;

        //SessionData
        SessionData currentSessionData;

        //Models
        readonly IUserInformationModel model;
        /// <summary>
        /// Read only in UpdateWizard, which copies IsSuccessfullyCalibrated into the wizard's
        /// permission service each time the enabled state is checked.
        /// </summary>
        readonly ICalibrationModel calibModel;
        /// <summary>
        /// Holds LengthUnitIndex and WeightUnitIndex. They choose which input path (metric text or
        /// imperial pick lists) and which error text apply, and they are overwritten from stored
        /// session data in InitDatabaseAndUserData.
        /// </summary>
        readonly IAppSettingsModel appSettingsModel;

        /// <summary>
        /// Backing field for CanExecuteNavigate; it is false until CheckIsEnabledState finds every
        /// required value valid.
        /// </summary>
        bool canExecuteNavigate;

        /// <summary>
        /// These pick lists come straight from the model. Each entry pairs the text shown in a
        /// dialog (Key) with the number sent to the device or used in a conversion (Value).
        /// </summary>
        public List<KeyValuePair<string, int>> KneeExtensionAngles { get { return model.KneeExtensionAngles; } }
        public List<KeyValuePair<string, int>> BodyHeightFeetEntries { get { return model.BodyHeightFeetPartEntries; } }
        public List<KeyValuePair<string, int>> BodyHeightInchEntries { get { return model.BodyHeightInchPartEntries; } }
        public List<KeyValuePair<string, int>> FrontAngles { get { return model.FrontAngles; } }
        public List<KeyValuePair<string, int>> KneeToGroundDistanceInchEntries { get { return model.KneeToGroundDistanceInchPartEntries; } }
        public List<KeyValuePair<string, double>> KneeToGroundDistanceFractionEntries { get { return model.KneeToGroundDistanceFractionPartEntries; } }

        /// <summary>
        /// Only stores the services and models and wires the page actions; no data is read until
        /// OnAppearing runs.
        /// </summary>
        public UserInformationViewModel(IStorageService storageService,
                                        IOBNavigationService navService,
                                        IPelbedorDeviceService service,
                                        IUserInformationModel model, 
                                        ITranslator translator,  
                                        IOBDialogService dialogService, 
                                        IUserManagementService userManagementService,
                                        ITextParsingService textParsingService,
                                        IConnectionManager connectionManager,
                                        IValidationService validationService,
                                        IWizardViewModel wizardViewModel,
                                        IUIStateModel iuiStateModel,
                                        ISystemService systemService,
                                        IBurgerMenuStatesService burgerMenuStates,
                                        IKeyboardService keyboardService,
                                        ICalibrationModel calibModel,
                                        IUserManagementService userManagement,
                                        IAppSettingsModel appSettingsModel) : base(connectionManager,
                                                                                    dialogService,
                                                                                    validationService,
                                                                                    translator, 
                                                                                    navService,
                                                                                    wizardViewModel,
                                                                                    service,
                                                                                    iuiStateModel,
                                                                                    burgerMenuStates,
                                                                                    keyboardService,
                                                                                    userManagement)
        {
            this.model = model;
            this.userManagementService = userManagementService;
            this.textParsingService = textParsingService;
            this.storageService = storageService;
            this.systemService = systemService;
            this.calibModel = calibModel;
            this.appSettingsModel = appSettingsModel;

            pageKey = "User Information";
            // InitPage is async void, so whoever invokes OnAppearing does not wait for the
            // database read to finish.
            OnAppearing = InitPage;
            OnDisappearing = ShouldExecuteOnDisappearing;
        }

        /// <summary>
        /// Outside code can set or invoke these actions; the constructor fills them with InitPage
        /// and the base ShouldExecuteOnDisappearing.
        /// </summary>
        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }

        /// <summary>
        /// Metric body height as typed. It is also written directly by UpdateViewModel and
        /// OnResetPropertyAfterBtFailure, which bypasses the setter logic below.
        /// </summary>
        string bodyHeightCm;

        /// <summary>
        /// Metric entry path: an empty string resets the height selection state and marks the
        /// height invalid; other text is rounded to whole centimetres, validated against the model,
        /// and sent to the device when valid.
        /// </summary>
        public string BodyHeightCm
        {
            get
            {
                return bodyHeightCm;
            }
            set
            {
                // Returning on an unchanged value stops repeated binding updates from sending the
                // same slider write again.
                if (bodyHeightCm == value)
                    return;
                bodyHeightCm = value;
                
                // Only the empty string takes this branch; null goes on to the parsing branch
                // below.
                if(bodyHeightCm == string.Empty)
                {
                    ClearTheDbFields(UserParamsKeys.Parameter.Height);
                    IsBodyHeightValid = false;
                    UpdateBodyHeightError();
                    CheckIsEnabledState();
                }
                else
                {
                    // The value is rounded to whole centimetres before validation, so a parsed
                    // 170.6 is checked and sent as 171.
                    int parsedInt = (int)Math.Round(model.ToDouble(bodyHeightCm));
                    
                    // When validation fails nothing is sent to the device, and
                    // model.BodyHeight.Act keeps its earlier value.
                    if (!validationService.ValidateBodyHeightInCm(model, parsedInt))
                    {
                        IsBodyHeightValid = false;
                        CheckIsEnabledState();
                    }
                    else
                    {
                        // Sets the slider, marks the height valid and rechecks the navigation
                        // state in a single call.
                        ReactOnBodyHeightValueUpdate(parsedInt);
                    }

                    // The error text is refreshed on both the valid and the invalid path.
                    UpdateBodyHeightError();
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Text of the chosen feet entry. The numeric part lives in
        /// currentlySelectedBodyHeightFeet, which the dialog sets before it assigns this property.
        /// </summary>
        string bodyHeightFeetPart;
        KeyValuePair<string, int> currentlySelectedBodyHeightFeet;
        /// <summary>
        /// Imperial height converted to centimetres. Both imperial setters reset it to 0, and
        /// UpdateBodyHeightError compares it with the model limits when the length unit is
        /// imperial.
        /// </summary>
        double bodyHeightCmDouble = 0;
        /// <summary>
        /// Imperial entry path, feet part: the height is rebuilt from the stored feet and inch
        /// selections, not from this text, so the matching KeyValuePair field has to be set first,
        /// as OpenDialogForBodyHeightFeetEntry does.
        /// </summary>
        public string BodyHeightFeetPart
        {
            get
            {
                return bodyHeightFeetPart;
            }
            set
            {
                // Null is ignored here, so a null pushed by a binding neither clears nor
                // revalidates the height.
                if (bodyHeightFeetPart == value || value == null)
                    return;

                bodyHeightFeetPart = value;
                // Resetting here means an empty feet selection leaves the centimetre value at 0
                // for the imperial error check.
                bodyHeightCmDouble = 0;

                if (bodyHeightFeetPart == string.Empty)
                {
                    // Clearing the feet selection does not change validity or the navigation
                    // state; only the stored pair is reset.
                    currentlySelectedBodyHeightFeet = new KeyValuePair<string, int>("", 0);
                }
                else
                {
                    // Both parts are combined into inches and converted to centimetres. For
                    // example, a 5 ft and 10 in selection gives 70 in before the conversion,
                    // assuming ParseBodyHeightToInches adds twelve inches per foot.
                    bodyHeightCmDouble = model.ParseBodyHeightToInches(currentlySelectedBodyHeightFeet.Value, currentlySelectedBodyHeightInch.Value) * CommonConsts.CM_TO_INCH_FACTOR;

                    // Validation takes the centimetre value rounded to an integer, while
                    // ReactOnBodyHeightValueUpdate receives the unrounded double and rounds it
                    // again itself.
                    if (!validationService.ValidateBodyHeightInCm(model, (int)Math.Round(bodyHeightCmDouble)))
                    {
                        IsBodyHeightValid = false;
                        CheckIsEnabledState();
                    }
                    else
                    {
                        ReactOnBodyHeightValueUpdate(bodyHeightCmDouble);
                    }

                    UpdateBodyHeightError();
                    RaisePropertyChanged();
                }

                // In demo mode the model's feet part is written at once, whatever the validation
                // result; outside demo mode SetBodyHeightSlider writes it only after a successful
                // slider write.
                if (service.InDemoMode)
                {
                    model.BodyHeightFeetPart = currentlySelectedBodyHeightFeet.Value;
                }
            }
        }

        string bodyHeightInchPart;
        KeyValuePair<string, int> currentlySelectedBodyHeightInch;
        /// <summary>
        /// Imperial entry path, inch part: it mirrors BodyHeightFeetPart and also reads both stored
        /// selections, so either picker recomputes the same combined height.
        /// </summary>
        public string BodyHeightInchPart
        {
            get
            {
                return bodyHeightInchPart;
            }
            set
            {
                if (bodyHeightInchPart == value || value == null)
                    return;
                bodyHeightInchPart = value;
                bodyHeightCmDouble = 0;

                if (bodyHeightInchPart == string.Empty)
                {
                    currentlySelectedBodyHeightInch = new KeyValuePair<string, int>("", 0);
                }
                else
                {
                    // The same conversion as in the feet setter; currentlySelectedBodyHeightInch
                    // has already been updated by the dialog, so the new inch value is included.
                    bodyHeightCmDouble = model.ParseBodyHeightToInches(currentlySelectedBodyHeightFeet.Value, currentlySelectedBodyHeightInch.Value) * CommonConsts.CM_TO_INCH_FACTOR;

                    if (!validationService.ValidateBodyHeightInCm(model, (int)Math.Round(bodyHeightCmDouble)))
                    {
                        IsBodyHeightValid = false;
                        CheckIsEnabledState();
                    }
                    else
                    {
                        ReactOnBodyHeightValueUpdate(bodyHeightCmDouble);
                    }

                    UpdateBodyHeightError();
                    RaisePropertyChanged();
                }

                // Demo mode writes only the inch part to the model, leaving the feet part as the
                // feet setter last stored it.
                if (service.InDemoMode)
                {
                    model.BodyHeightInchPart = currentlySelectedBodyHeightInch.Value;
                }
            }
        }

        bool isMetricLengthUnit;
        /// <summary>
        /// Set from the stored length unit in InitDatabaseAndUserData; it raises a change only when
        /// the value differs.
        /// </summary>
        public bool IsMetricLengthUnit
        {
            get { return isMetricLengthUnit; }
            set
            {
                if (isMetricLengthUnit == value)
                    return;
                isMetricLengthUnit = value;
                RaisePropertyChanged();
            }
        }

        string bodyWeightAct;
        /// <summary>
        /// Body weight rounded to whole kilograms, whatever unit was typed. The weight error checks
        /// and validation compare this value, not the text.
        /// </summary>
        int bodyWeightKgInt;
        /// <summary>
        /// Weight text in the unit chosen by WeightUnitIndex. Only text that int.TryParse accepts
        /// is converted, validated and normalized; other non-empty text is stored without a
        /// notification or a revalidation.
        /// </summary>
        public string BodyWeightAct
        {
            get
            {
                return bodyWeightAct;
            }
            set
            {
                if (bodyWeightAct == value)
                    return;

                bodyWeightAct = value;
                // Reset before parsing, so empty or rejected text leaves the kilogram value at 0
                // for the error check.
                bodyWeightKgInt = 0;

                // An empty string clears the weight's stored selection state and marks it invalid;
                // the error method then shows no message for empty text.
                if (bodyWeightAct == string.Empty)
                {
                    ClearTheDbFields(UserParamsKeys.Parameter.Weight);
                    IsBodyWeightValid = false;

                    UpdateBodyWeightError();
                    CheckIsEnabledState();
                }
                else if (int.TryParse(bodyWeightAct, out int parsedWeight))
                {
                    // The model converts the text from the current weight unit into kilograms; the
                    // unrounded result is passed on to the slider method as well.
                    double bodyWeightInKg = model.GetBodyWeightInKg(appSettingsModel.WeightUnitIndex, bodyWeightAct);
                    // The device receives whole kilograms, so for example 70.6 kg is validated and
                    // sent as 71.
                    bodyWeightKgInt = (int)Math.Round(bodyWeightInKg);

                    // Only a valid weight is sent; an invalid one just clears the flag and leaves
                    // model.BodyWeight.Act as it was.
                    if (validationService.ValidateBodyWeightInKg(model, bodyWeightKgInt))
                    {
                        // Fire-and-forget: the slider write finishes later, while
                        // IsBodyWeightValid becomes true at once.
                        SetBodyWeightSlider(bodyWeightKgInt, bodyWeightInKg);
                        IsBodyWeightValid = true;
                    }
                    else
                    {
                        IsBodyWeightValid = false;
                    }

                    // The text is rewritten as a rounded number, so input such as "075" or "+75",
                    // which int.TryParse accepts, is displayed as "75".
                    bodyWeightAct = string.IsNullOrEmpty(bodyWeightAct) ? "" : Math.Round(model.ToDouble(bodyWeightAct)).ToString();
                    UpdateBodyWeightError();
                    CheckIsEnabledState();
                    RaisePropertyChanged();
                }
            }
        }

        string bodyWeightUnitLabel;
        /// <summary>
        /// The unit label is taken from WeightUnitOptions, indexed by the weight unit, during page
        /// initialization.
        /// </summary>
        public string BodyWeightUnitLabel
        {
            get
            {
                return bodyWeightUnitLabel;
            }
            set
            {
                if (bodyWeightUnitLabel == value)
                    return;

                bodyWeightUnitLabel = value;
                RaisePropertyChanged();
            }
        }


        string kneeExtensionAngle;
        KeyValuePair<string, int> currentlySelectedKneeExtensionAngle;
        /// <summary>
        /// Text of the chosen knee extension angle. The number sent to the device is the Value of
        /// currentlySelectedKneeExtensionAngle, which the dialog or UpdateViewModel has already
        /// set.
        /// </summary>
        public string KneeExtensionAngle
        {
            get
            {
                return kneeExtensionAngle;
            }
            set
            {
                if (kneeExtensionAngle == value)
                    return;

                kneeExtensionAngle = value;

                // Null or empty resets the selection. The model's Act value and the device keep
                // their last values, but navigation becomes disabled because CheckIsEnabledState
                // needs this text.
                if (string.IsNullOrEmpty(kneeExtensionAngle))
                {
                    currentlySelectedKneeExtensionAngle = new KeyValuePair<string, int>("", 0);
                }
                else
                {
                    // Sends the angle from the stored selection, not a parse of the text.
                    SetKneeExtensionAngle(currentlySelectedKneeExtensionAngle.Value);
                }
                // Runs on every change, since an empty angle alone is enough to block navigation.
                CheckIsEnabledState();
                RaisePropertyChanged();
            }
        }

        string frontAngle;
        KeyValuePair<string, int> currentlySelectedFrontAngle;
        /// <summary>
        /// Same pattern as KneeExtensionAngle: the text is what is shown, and
        /// currentlySelectedFrontAngle.Value is what SetFrontAngle sends.
        /// </summary>
        public string FrontAngle
        {
            get
            {
                return frontAngle;
            }
            set
            {
                if (frontAngle == value)
                    return;

                frontAngle = value;

                if (string.IsNullOrEmpty(frontAngle))
                {
                    currentlySelectedFrontAngle = new KeyValuePair<string, int>("", 0);
                }
                else
                {
                    // Fire-and-forget write; model.FrontAngle.Act changes only after the device
                    // accepts it.
                    SetFrontAngle(currentlySelectedFrontAngle.Value);
                }
                CheckIsEnabledState();
                RaisePropertyChanged();
            }
        }

        string kneeToGroundDistanceCm;

        /// <summary>
        /// Metric knee-to-ground entry in centimetres. It is converted to whole millimetres,
        /// because the model limits and the device value are in millimetres.
        /// </summary>
        public string KneeToGroundDistanceCm
        {
            get
            {
                return kneeToGroundDistanceCm;
            }
            set
            {
                if (kneeToGroundDistanceCm == value)
                    return;
                kneeToGroundDistanceCm = value;
                // Reset first, so empty, negative or unparseable input is treated as 0 mm by
                // validation and by the error check.
                kneeToGroundDistancMmInt = 0;

                if(string.IsNullOrEmpty(kneeToGroundDistanceCm))
                {
                    ClearTheDbFields(UserParamsKeys.Parameter.KneeToGroundDistance);
                    IsKneeToGroundDistanceValid = false;
                    UpdateKneeToGroundError();
                    CheckIsEnabledState();
                }
                else
                {
                    // Parsing is tested on the raw text, before ConvertKneeToGroundDistance
                    // reformats it; a failed parse forces 0 mm below.
                    var parsingOk = double.TryParse(kneeToGroundDistanceCm, out double kneeToGroundDistance);
                    // Any text containing a minus sign is replaced by an empty string and 0 mm
                    // instead of being converted.
                    if (!kneeToGroundDistanceCm.Contains("-"))
                    {
                        //Fix conversion error when we stop typing during a conversion.
                        kneeToGroundDistanceCm = model.ConvertKneeToGroundDistance(kneeToGroundDistanceCm);

                        // If the conversion yields null, the setter stops before validation and
                        // raises no change notification.
                        if (kneeToGroundDistanceCm == null)
                            return;

                        if (parsingOk)
                        {
                            // Centimetres become rounded millimetres; for example 45.3 cm gives
                            // 453 mm.
                            kneeToGroundDistancMmInt = (int)Math.Round(model.ToDouble(kneeToGroundDistanceCm) * 10);
                        }
                        else
                        {
                            kneeToGroundDistancMmInt = 0;
                        }
                    }
                    else
                    {
                        // The field is emptied without a notification at this point; the
                        // RaisePropertyChanged below sends the empty value to the view.
                        kneeToGroundDistanceCm = "";
                        kneeToGroundDistancMmInt = 0;
                    }

                    // Validation is in millimetres. Because 0 mm is passed for cleared input, that
                    // input is judged by the model's limits like any other value.
                    if (!validationService.ValidateKneeToGroundDistInMm(model, kneeToGroundDistancMmInt))
                    {
                        IsKneeToGroundDistanceValid = false;
                        CheckIsEnabledState();
                    }
                    else
                    {
                        ReactOnKneeToGroundDistanceValueUpdate(kneeToGroundDistancMmInt);
                    }

                    UpdateKneeToGroundError();
                    RaisePropertyChanged();
                }
            }
        }
        
        /// <summary>
        /// Display text of the inch and fraction picks; their numbers live in the two
        /// currentlySelected fields that follow.
        /// </summary>
        string kneeToGroundDistanceInchPart, kneeToGroundDistanceFractionPart;
        KeyValuePair<string, int> currentlySelectedKneeToGroundDistanceInch;
        KeyValuePair<string, double> currentlySelectedKneeToGroundDistanceFraction;
        /// <summary>
        /// Converted distance as invariant-culture centimetre text, shared by the inch and fraction
        /// setters.
        /// </summary>
        string kneeToGroundDistanceCmDouble;
        /// <summary>
        /// Imperial knee-to-ground path, inch part: the distance is rebuilt from the stored inch
        /// and fraction selections, so the dialog must set
        /// currentlySelectedKneeToGroundDistanceInch before assigning this property.
        /// </summary>
        public string KneeToGroundDistanceInchPart
        {
            get
            {
                return kneeToGroundDistanceInchPart;
            }
            set
            {
                if (kneeToGroundDistanceInchPart == value || value == null)
                    return;

                kneeToGroundDistanceInchPart = value;
                // Reset here, like bodyHeightCmDouble; this setter does not read it again.
                kneeToGroundDistanceMmDouble = 0;

                if (kneeToGroundDistanceInchPart == string.Empty)
                {
                    currentlySelectedKneeToGroundDistanceInch = new KeyValuePair<string, int>("", 0);
                }
                else
                {
                    // Inches plus the fraction are converted to centimetres and formatted with the
                    // invariant culture, then run through ConvertKneeToGroundDistance, whose
                    // invariant text is parsed back. For example, 17 + 0.5 in is 44.45 cm.
                    kneeToGroundDistanceCmDouble = model.ConvertKneeToGroundDistance((model.ParseKneeToGroundDistanceToInches(currentlySelectedKneeToGroundDistanceInch.Value, currentlySelectedKneeToGroundDistanceFraction.Value) * CommonConsts.CM_TO_INCH_FACTOR).ToString(CultureInfo.InvariantCulture));

                    // When the converted text is not an invariant number, the setter returns
                    // early, and the demo-mode model update at the end is skipped as well.
                    if (!Double.TryParse(kneeToGroundDistanceCmDouble, NumberStyles.Float, CultureInfo.InvariantCulture, out double kneeToGroundDistanceCmDoubleOut))
                        return;

                    // The cast truncates, while the metric setter rounds: 44.46 cm becomes 444 mm
                    // here but 445 mm there.
                    kneeToGroundDistancMmInt = (int)(kneeToGroundDistanceCmDoubleOut * 10);

                    if (!validationService.ValidateKneeToGroundDistInMm(model, kneeToGroundDistancMmInt))
                    {
                        IsKneeToGroundDistanceValid = false;
                        CheckIsEnabledState();
                    }
                    else
                    {
                        ReactOnKneeToGroundDistanceValueUpdate(kneeToGroundDistancMmInt);
                    }

                    UpdateKneeToGroundError();
                    RaisePropertyChanged();
                }

                // Demo mode stores both imperial parts in the model directly, with no slider
                // write.
                if (service.InDemoMode)
                {
                    model.KneeToGroundDistanceInchPart = currentlySelectedKneeToGroundDistanceInch.Value;
                    model.KneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Value;
                }
            }
        }
        /// <summary>
        /// Knee-to-ground distance in whole millimetres. It is shared by both entry paths and
        /// UpdateKneeToGroundError, and it is the value sent to SL_KNGND.
        /// </summary>
        int kneeToGroundDistancMmInt;
        double kneeToGroundDistanceMmDouble;
        /// <summary>
        /// Imperial knee-to-ground path, fraction part: it recomputes the distance from the stored
        /// inch and fraction selections, so either picker yields the same total.
        /// </summary>
        public string KneeToGroundDistanceFractionPart
        {
            get
            {
                return kneeToGroundDistanceFractionPart;
            }
            set
            {
                if (kneeToGroundDistanceFractionPart == value || value == null)
                    return;

                kneeToGroundDistanceFractionPart = value;
                kneeToGroundDistanceMmDouble = 0;

                if (kneeToGroundDistanceFractionPart == string.Empty)
                {
                    currentlySelectedKneeToGroundDistanceFraction = new KeyValuePair<string, double>("", 0);
                }
                else
                {
                    // Unlike the inch setter, this ToString uses the current culture; a decimal
                    // comma becomes a point in ConvertKneeToGroundDistance, whose invariant text
                    // the TryParse below reads.
                    kneeToGroundDistanceCmDouble = model.ConvertKneeToGroundDistance((model.ParseKneeToGroundDistanceToInches(currentlySelectedKneeToGroundDistanceInch.Value, currentlySelectedKneeToGroundDistanceFraction.Value) * CommonConsts.CM_TO_INCH_FACTOR).ToString());

                    // NumberStyles.Float accepts a leading sign and an exponent; a failed parse
                    // returns without validation or notification.
                    if (!Double.TryParse(kneeToGroundDistanceCmDouble, NumberStyles.Float, CultureInfo.InvariantCulture, out double kneeToGroundDistanceCmDoubleOut))
                        return;

                    // Truncates to whole millimetres, the same as the inch setter, so both pickers
                    // give identical values for the same selection.
                    kneeToGroundDistancMmInt = (int)(kneeToGroundDistanceCmDoubleOut * 10);

                    if (!validationService.ValidateKneeToGroundDistInMm(model, kneeToGroundDistancMmInt))
                    {
                        IsKneeToGroundDistanceValid = false;
                        CheckIsEnabledState();
                    }
                    else
                    {
                        ReactOnKneeToGroundDistanceValueUpdate(kneeToGroundDistancMmInt);
                    }

                    UpdateKneeToGroundError();
                    RaisePropertyChanged();
                }

                // Unlike the inch setter, demo mode here stores only the fraction part.
                if (service.InDemoMode)
                {
                    model.KneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Value;
                }
            }
        }
        
        bool bilateral;
        /// <summary>
        /// The device write is not awaited and its result is not checked: the model and the field
        /// change at once, and a failed write relies on OnResetPropertyAfterBtFailure to restore
        /// the old state.
        /// </summary>
        public bool Bilateral
        {
            get { return bilateral; }
            set
            {
                if (bilateral == value)
                    return;

                bilateral = value;
                // The bool is passed as the slider value; OnResetPropertyAfterBtFailure reads an
                // old value of 1 back as true.
                service.SetSliderValueAsync("SL_BILATERAL", bilateral, TimeSpan.FromMilliseconds(500), OnSliderFailure);
                model.Bilateral = bilateral;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Passed straight through from the model for the view to display.
        /// </summary>
        public List<string> BilateralFunctionNames { get { return model.BilateralFunctionNames; } }
        
        bool isBodyHeightValid;
        /// <summary>
        /// Set to true only after validation succeeds and to false on empty or invalid input;
        /// CheckIsEnabledState reads the backing field.
        /// </summary>
        public bool IsBodyHeightValid
        {
            get { return isBodyHeightValid; }
            set
            {
                if (isBodyHeightValid == value)
                    return;
                isBodyHeightValid = value;
                RaisePropertyChanged();
            }
        }
        bool isBodyWeightValid;
        public bool IsBodyWeightValid
        {
            get { return isBodyWeightValid; }
            set
            {
                if (isBodyWeightValid == value)
                    return;
                isBodyWeightValid = value;
                RaisePropertyChanged();
            }
        }
        bool isKneeToGroundDistanceValid;
        public bool IsKneeToGroundDistanceValid
        {
            get { return isKneeToGroundDistanceValid; }
            set
            {
                if (isKneeToGroundDistanceValid == value)
                    return;
                isKneeToGroundDistanceValid = value;
                RaisePropertyChanged();
            }
        }

        string bodyHeightError;
        /// <summary>
        /// Localized range message for body height, rebuilt by UpdateBodyHeightError. That method
        /// raises its own notification, so a change event fires even when the text is the same.
        /// </summary>
        public string BodyHeightError
        {
            get
            {
                return bodyHeightError;
            }
            set
            {
                if (bodyHeightError == value)
                    return;

                bodyHeightError = value;
                RaisePropertyChanged();
            }
        }

        string bodyWeightError;
        public string BodyWeightError
        {
            get
            {
                return bodyWeightError;
            }
            set
            {
                if (bodyWeightError == value)
                    return;

                bodyWeightError = value;
                RaisePropertyChanged();
            }
        }

        string kneeToGroundDistanceError;
        public string KneeToGroundDistanceError
        {
            get
            {
                return kneeToGroundDistanceError;
            }
            set
            {
                if (kneeToGroundDistanceError == value)
                    return;

                kneeToGroundDistanceError = value;
                RaisePropertyChanged();
            }
        }

        RelayCommand navigationCommand;
        /// <summary>
        /// Created on first access and reused afterwards, so the RaiseCanExecuteChanged call in
        /// CanExecuteNavigate reaches the instance the view is bound to.
        /// </summary>
        public RelayCommand NavigationCommand
        {
            get
            {
                // The can-execute delegate reads CanExecuteNavigate at call time, so the command
                // follows every later change to it.
                return navigationCommand ?? (navigationCommand = new RelayCommand(ExecuteNavigate, () => CanExecuteNavigate));
            }
        }

        RelayCommandAsync openDialogForKneeExtensionAngleEntryCommand;
        /// <summary>
        /// Each picker command is created lazily and runs its dialog method asynchronously.
        /// </summary>
        public RelayCommandAsync OpenDialogForKneeExtensionAngleEntryCommand
        {
            get
            {
                return openDialogForKneeExtensionAngleEntryCommand ?? (openDialogForKneeExtensionAngleEntryCommand = new RelayCommandAsync(OpenDialogForKneeExtensionAngleEntry));
            }
        }

        RelayCommandAsync openDialogForFrontAngleEntryCommand;
        public RelayCommandAsync OpenDialogForFrontAngleEntryCommand
        {
            get
            {
                return openDialogForFrontAngleEntryCommand ?? (openDialogForFrontAngleEntryCommand = new RelayCommandAsync(OpenDialogForFrontAngleEntry));
            }
        }

        RelayCommandAsync openDialogForBodyHeightFeetEntryCommand;
        public RelayCommandAsync OpenDialogForBodyHeightFeetEntryCommand
        {
            get
            {
                return openDialogForBodyHeightFeetEntryCommand ?? (openDialogForBodyHeightFeetEntryCommand = new RelayCommandAsync(OpenDialogForBodyHeightFeetEntry));
            }
        }

        RelayCommandAsync openDialogForBodyHeightInchEntryCommand;
        public RelayCommandAsync OpenDialogForBodyHeightInchEntryCommand
        {
            get
            {
                return openDialogForBodyHeightInchEntryCommand ?? (openDialogForBodyHeightInchEntryCommand = new RelayCommandAsync(OpenDialogForBodyHeightInchEntry));
            }
        }
        RelayCommandAsync openDialogForKneeToGroundDistanceInchEntryCommand;
        public RelayCommandAsync OpenDialogForKneeToGroundDistanceInchEntryCommand
        {
            get
            {
                return openDialogForKneeToGroundDistanceInchEntryCommand ?? (openDialogForKneeToGroundDistanceInchEntryCommand = new RelayCommandAsync(OpenDialogForKneeGroundDistanceInchEntry));
            }
        }
        RelayCommandAsync openDialogForKneeToGroundDistanceFractionEntryCommand;
        /// <summary>
        /// The public property name differs from the backing field name and the method name;
        /// bindings must use this property name.
        /// </summary>
        public RelayCommandAsync OpenDialogForKneeGroundDistanceFractionEntryCommand
        {
            get
            {
                return openDialogForKneeToGroundDistanceFractionEntryCommand ?? (openDialogForKneeToGroundDistanceFractionEntryCommand = new RelayCommandAsync(OpenDialogForKneeToGroundDistanceFractionEntryCommand));
            }
        }
        /// <summary>
        /// Set by CheckIsEnabledState and ExecuteNavigate. A change calls RaiseCanExecuteChanged,
        /// which may create the command on first use.
        /// </summary>
        public bool CanExecuteNavigate
        {
            get
            {
                return canExecuteNavigate;
            }
            set
            {
                if (canExecuteNavigate == value)
                    return;

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Page-appearing sequence: idle settings first, then the awaited session load, then the
        /// base ShouldExecuteOnAppearing, and finally unit notifications, so the view shows units
        /// that InitDatabaseAndUserData may have changed.
        /// </summary>
        async void InitPage()
        {
            systemService.IdleSettings(true);
            // Exceptions are caught and logged inside InitDatabaseAndUserData, so the steps below
            // still run after a database failure.
            await InitDatabaseAndUserData();
            ShouldExecuteOnAppearing();
            RaisePropertyChanged("IsMetricLengthUnit");
            RaisePropertyChanged("BodyWeightUnitLabel");
        }
        /// <summary>
        /// Loads the current user's SessionData and copies its stored units into the app settings;
        /// with no session data it resets the selection state and takes the units from the app
        /// settings. Errors are logged to App Center and are not rethrown.
        /// </summary>
        async Task InitDatabaseAndUserData()
        {
            try
            {
                // Every stored SessionData row is read, and the matching row is then picked in
                // memory.
                var storedSessionData = await storageService.ReadAllFromDatabaseAsync<SessionData>();

                // In demo mode no row is looked up, so currentSessionData keeps whatever value it
                // already had.
                if (!service.InDemoMode)
                {
                    // FirstOrDefault gives null when no row has the registered user's id, which
                    // leads into the reset branch below.
                    currentSessionData = storedSessionData.FirstOrDefault(a => a.Id == userManagementService.CurrentlyRegisteredUserId);

                    //Get and update units if entries are found
                    if(currentSessionData != null)
                    {
                        appSettingsModel.LengthUnitIndex = currentSessionData.LengthUnitIndex;
                        appSettingsModel.WeightUnitIndex = currentSessionData.WeightUnitIndex;
                        
                        // The stored unit index is compared with LengthUnit.Meter; any other index
                        // sets the flag to false.
                        IsMetricLengthUnit = (currentSessionData.LengthUnitIndex == (int)LengthUnit.Meter);
                        // The label is indexed by the stored weight unit; an index outside
                        // WeightUnitOptions throws, and the general catch below logs it.
                        BodyWeightUnitLabel = appSettingsModel.WeightUnitOptions[currentSessionData.WeightUnitIndex];
                    }
                } 

                //Set empty entry fields when current session data has no entries
                if (currentSessionData == null)
                {
                    // With currentSessionData null, ClearTheDbFields returns at once, so these
                    // three calls reset nothing here.
                    ClearTheDbFields(UserParamsKeys.Parameter.Height);
                    ClearTheDbFields(UserParamsKeys.Parameter.Weight);
                    ClearTheDbFields(UserParamsKeys.Parameter.KneeToGroundDistance);

                    // The angle selections are reset directly, so the next picker dialog opens
                    // with no entry preselected.
                    currentlySelectedKneeExtensionAngle = new KeyValuePair<string, int>("", 0);
                    currentlySelectedFrontAngle = new KeyValuePair<string, int>("", 0);
                    
                    // Without session data the units come from the app settings as they are.
                    IsMetricLengthUnit = (appSettingsModel.LengthUnitIndex == (int)LengthUnit.Meter);
                    BodyWeightUnitLabel = appSettingsModel.WeightUnitOptions[appSettingsModel.WeightUnitIndex];
                }

                // Errors are refreshed for whichever branch ran, using the unit indexes just set.
                UpdateBodyHeightError();
                UpdateBodyWeightError();
                UpdateKneeToGroundError();
            }
            catch (SQLiteException ex)
            {
                // The more specific SQLite failure is caught first; both handlers log an analytics
                // event and a crash report and then continue.
                Analytics.TrackEvent("InitDatabaseAndUserData UserInformationViewModel SQLiteException " + ex.Message);
                Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("InitDatabaseAndUserData UserInformationViewModel " + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows the feet list with the current pick preselected, displaying each entry's Key.
        /// Cancel or any result other than OK leaves everything unchanged.
        /// </summary>
        async Task OpenDialogForBodyHeightFeetEntry()
        {
            // The title joins the translated field name with the translated unit in square
            // brackets and ends with a colon.
            var dialogResult = await dialogService.ShowSelectionDialog(BodyHeightFeetEntries, translator.Translate("ph_body_height") + " [" + translator.Translate("str_length_imperial_ft") + "]:", translator.Translate("str_ok"), translator.Translate("str_cancel"), currentlySelectedBodyHeightFeet, nameof(KeyValuePair<string, int>.Key));

            if (dialogResult.SelectionResultType != SelectionResultType.OK)
            {
                return;
            }

            // The selection is stored before the text is assigned, because the setter reads this
            // field's Value to compute the height.
            currentlySelectedBodyHeightFeet = (KeyValuePair<string, int>)dialogResult.SelectedItem;
            BodyHeightFeetPart = currentlySelectedBodyHeightFeet.Key;
        }
        /// <summary>
        /// Same flow as the feet dialog, for the inch part of the body height.
        /// </summary>
        async Task OpenDialogForBodyHeightInchEntry()
        {
            var dialogResult = await dialogService.ShowSelectionDialog(BodyHeightInchEntries, translator.Translate("ph_body_height") + " [" + translator.Translate("str_length_imperial_in") + "]:", translator.Translate("str_ok"), translator.Translate("str_cancel"), currentlySelectedBodyHeightInch, nameof(KeyValuePair<string, int>.Key));

            if (dialogResult.SelectionResultType != SelectionResultType.OK)
            {
                return;
            }

            currentlySelectedBodyHeightInch = (KeyValuePair<string, int>)dialogResult.SelectedItem;
            BodyHeightInchPart = currentlySelectedBodyHeightInch.Key;
        }

        /// <summary>
        /// Picks a knee extension angle; the stored pair supplies the number that
        /// SetKneeExtensionAngle sends.
        /// </summary>
        async Task OpenDialogForKneeExtensionAngleEntry()
        {
            var dialogResult = await dialogService.ShowSelectionDialog(KneeExtensionAngles, translator.Translate("lbl_knee_extension_angle") + ":", translator.Translate("str_ok"), translator.Translate("str_cancel"), currentlySelectedKneeExtensionAngle, nameof(KeyValuePair<string, int>.Key));

            if (dialogResult.SelectionResultType != SelectionResultType.OK)
            {
                return;
            }

            currentlySelectedKneeExtensionAngle = (KeyValuePair<string, int>)dialogResult.SelectedItem;
            KneeExtensionAngle = currentlySelectedKneeExtensionAngle.Key;
        }

        /// <summary>
        /// Picks the front angle. The stored pair has to be set first, since the FrontAngle setter
        /// sends currentlySelectedFrontAngle.Value.
        /// </summary>
        async Task OpenDialogForFrontAngleEntry()
        {
            var dialogResult = await dialogService.ShowSelectionDialog(FrontAngles, translator.Translate("lbl_frontal_joint_angle") + ":", translator.Translate("str_ok"), translator.Translate("str_cancel"), currentlySelectedFrontAngle, nameof(KeyValuePair<string, int>.Key));

            if (dialogResult.SelectionResultType != SelectionResultType.OK)
            {
                return;
            }

            currentlySelectedFrontAngle = (KeyValuePair<string, int>)dialogResult.SelectedItem;
            FrontAngle = currentlySelectedFrontAngle.Key;
        }

        /// <summary>
        /// Picks the whole-inch part of the knee-to-ground distance; the setter combines it with
        /// the fraction already stored.
        /// </summary>
        async Task OpenDialogForKneeGroundDistanceInchEntry()
        {
            var dialogResult = await dialogService.ShowSelectionDialog(KneeToGroundDistanceInchEntries, translator.Translate("ph_knee_ground_distance") + " [" + translator.Translate("str_length_imperial_in") + "]:", translator.Translate("str_ok"), translator.Translate("str_cancel"), currentlySelectedKneeToGroundDistanceInch, nameof(KeyValuePair<string, int>.Key));

            if (dialogResult.SelectionResultType != SelectionResultType.OK)
            {
                return;
            }

            currentlySelectedKneeToGroundDistanceInch = (KeyValuePair<string, int>)dialogResult.SelectedItem;
            KneeToGroundDistanceInchPart = currentlySelectedKneeToGroundDistanceInch.Key;
        }
        /// <summary>
        /// Picks the fraction part; the list holds double values, so the result is cast to a
        /// KeyValuePair with a double value.
        /// </summary>
        async Task OpenDialogForKneeToGroundDistanceFractionEntryCommand()
        {
            // nameof gives just "Key" whatever the type arguments are, so the display member name
            // also fits this double-valued list.
            var dialogResult = await dialogService.ShowSelectionDialog(KneeToGroundDistanceFractionEntries, translator.Translate("ph_knee_ground_distance") + " [" + translator.Translate("str_length_imperial_fraction") + "]:", translator.Translate("str_ok"), translator.Translate("str_cancel"), currentlySelectedKneeToGroundDistanceFraction, nameof(KeyValuePair<string, int>.Key));

            if (dialogResult.SelectionResultType != SelectionResultType.OK)
            {
                return;
            }

            // A selected item of any other type would make this cast throw.
            currentlySelectedKneeToGroundDistanceFraction = (KeyValuePair<string, double>)dialogResult.SelectedItem;
            KneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Key;
        }

        /// <summary>
        /// Disables the command and marks the view model busy around a synchronous navigation to
        /// Calibration, then re-enables the command after the call returns.
        /// </summary>
        void ExecuteNavigate()
        {
            IsBusy = true;
            CanExecuteNavigate = false;
            // Navigation is by page key; the call is not awaited, so the flags below are restored
            // straight after it.
            navService.NavigateTo("Calibration");
            IsBusy = false;
            CanExecuteNavigate = true;
        }

        /// <summary>
        /// Sends the whole AreUserParamsDefaults mask to SL_APPDATA1, with a longer timeout than
        /// the single-value writes and the same failure callback.
        /// </summary>
        void UpdateAreUserParamsDefaultsSlider()
        {
            try
            {
                // The returned task is not awaited, so only exceptions thrown while starting the
                // call reach the SQLiteException handler.
                service.SetSliderValueAsync("SL_APPDATA1", model.AreUserParamsDefaults, TimeSpan.FromMilliseconds(6000), OnSliderFailure);
            }
            catch(SQLiteException ex)
            {
                Analytics.TrackEvent("UpdateAreUserParamsDefaultsSlider " + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Navigation needs all three validity flags and non-empty front and knee extension angle
        /// texts; the result also sets the navigation button's visibility and the wizard's
        /// permissions.
        /// </summary>
        void CheckIsEnabledState()
        {
            // For example, a valid height, weight and distance with no front angle chosen still
            // gives false.
            CanExecuteNavigate = isBodyHeightValid && isBodyWeightValid && isKneeToGroundDistanceValid &&
                !string.IsNullOrEmpty(FrontAngle) && !string.IsNullOrEmpty(kneeExtensionAngle);

            NavigationButtonIsVisible = CanExecuteNavigate;
            UpdateWizard();
        }

        /// <summary>
        /// Copies the navigation result and the calibration state into the wizard's permission
        /// service on every enabled-state check.
        /// </summary>
        void UpdateWizard()
        {
            wizardViewModel.PermissionService.ValidUserParametersAreSet = CanExecuteNavigate;
            wizardViewModel.PermissionService.IsCalibrated = calibModel.IsSuccessfullyCalibrated;
        }

        /// <summary>
        /// Builds the body height range message for the current length unit: the metric path parses
        /// the typed text, while the imperial path compares the converted bodyHeightCmDouble with
        /// the model's limits in centimetres.
        /// </summary>
        void UpdateBodyHeightError()
        {
            switch (appSettingsModel.LengthUnitIndex)
            {
                case (int)LengthUnit.Meter: //acquire and update error msg
                    // Empty text clears the message, so an unfilled field shows no error.
                    if (BodyHeightCm == string.Empty)
                    {
                        BodyHeightError = string.Empty;
                    }
                    else
                    {
                        // Text that is not an integer matches neither branch, and the message is
                        // left as it was.
                        if (int.TryParse(BodyHeightCm, out int height1) && height1 < model.BodyHeight.Min)
                        {
                            // The metric message shows the model's limit and the translated length
                            // unit, for example the minimum followed by that unit.
                            BodyHeightError = textParsingService.BuildMinOrMaxRangeErrorString(model.BodyHeight.Min.ToString() + " " + translator.Translate("str_length_metric"), UserParamsKeys.ErrorType.Min);
                        }
                        else if (int.TryParse(BodyHeightCm, out int height2) && height2 > model.BodyHeight.Max)
                        {
                            BodyHeightError = textParsingService.BuildMinOrMaxRangeErrorString(model.BodyHeight.Max.ToString() + " " + translator.Translate("str_length_metric"), UserParamsKeys.ErrorType.Max);
                        }
                    }
                    break;
                case (int)LengthUnit.Imperial:
                    // The imperial message uses fixed foot-and-inch text, while the comparison
                    // uses the model's centimetre limits.
                    if (bodyHeightCmDouble < model.BodyHeight.Min)
                    {
                        BodyHeightError = textParsingService.BuildMinOrMaxRangeErrorString("4 ft 7 in", UserParamsKeys.ErrorType.Min);
                    }
                    else if (bodyHeightCmDouble > model.BodyHeight.Max)
                    {
                        BodyHeightError = textParsingService.BuildMinOrMaxRangeErrorString("6 ft 6 in", UserParamsKeys.ErrorType.Max);
                    }
                    break;
            }

            RaisePropertyChanged(() => BodyHeightError);
        }

        /// <summary>
        /// Builds the weight range message. Both unit cases compare the rounded kilogram value
        /// bodyWeightKgInt with the model's kilogram limits; only the displayed limit text differs.
        /// </summary>
        void UpdateBodyWeightError()
        {
            switch (appSettingsModel.WeightUnitIndex)
            {
                case (int)WeightUnit.Kilograms:
                    // Empty weight text clears the message in both units.
                    if (BodyWeightAct == string.Empty)
                    {
                        BodyWeightError = string.Empty;
                    }
                    else if (bodyWeightKgInt < model.BodyWeight.Min)
                    {
                        BodyWeightError = textParsingService.BuildMinOrMaxRangeErrorString(model.BodyWeight.Min.ToString() + " " + translator.Translate("str_kg"), UserParamsKeys.ErrorType.Min);
                    }
                    else if (bodyWeightKgInt > model.BodyWeight.Max)
                    {
                        BodyWeightError = textParsingService.BuildMinOrMaxRangeErrorString(model.BodyWeight.Max.ToString() + " " + translator.Translate("str_kg"), UserParamsKeys.ErrorType.Max);
                    }
                    break;
                case (int)WeightUnit.Pounds:
                    if (BodyWeightAct == string.Empty)
                    {
                        BodyWeightError = string.Empty;
                    }
                    else if (bodyWeightKgInt < model.BodyWeight.Min)
                    {
                        // The pound messages are fixed text, while the check itself is done in
                        // kilograms.
                        BodyWeightError = textParsingService.BuildMinOrMaxRangeErrorString("88 lbs", UserParamsKeys.ErrorType.Min);
                    }
                    else if (bodyWeightKgInt > model.BodyWeight.Max)
                    {
                        BodyWeightError = textParsingService.BuildMinOrMaxRangeErrorString("276 lbs", UserParamsKeys.ErrorType.Max);
                    }
                    break;
            }

            RaisePropertyChanged(() => BodyWeightError);
        }

        /// <summary>
        /// Builds the knee-to-ground range message from the millimetre value and the model's
        /// millimetre limits.
        /// </summary>
        void UpdateKneeToGroundError()
        {
            switch (appSettingsModel.LengthUnitIndex)
            {
                case (int)LengthUnit.Meter:
                    if (KneeToGroundDistanceCm == string.Empty)
                    {
                        KneeToGroundDistanceError = string.Empty;
                    }
                    else if (kneeToGroundDistancMmInt < model.KneeToGroundDistance.Min)
                    {
                        // The millimetre limit is shown in centimetres; a limit of 400 mm becomes
                        // 40 followed by the translated length unit.
                        KneeToGroundDistanceError = textParsingService.BuildMinOrMaxRangeErrorString((model.KneeToGroundDistance.Min * 0.1).ToString() + " " + translator.Translate("str_length_metric"), UserParamsKeys.ErrorType.Min);
                    }
                    else if (kneeToGroundDistancMmInt > model.KneeToGroundDistance.Max)
                    {
                        KneeToGroundDistanceError = textParsingService.BuildMinOrMaxRangeErrorString((model.KneeToGroundDistance.Max * 0.1).ToString() + " " + translator.Translate("str_length_metric"), UserParamsKeys.ErrorType.Max);
                    }
                    break;
                case (int)LengthUnit.Imperial:
                    // The imperial case has no empty-text check, so a distance of 0 mm is compared
                    // with the limits like any other.
                    if (kneeToGroundDistancMmInt < model.KneeToGroundDistance.Min)
                    {
                        KneeToGroundDistanceError = textParsingService.BuildMinOrMaxRangeErrorString("13 13/16 in", UserParamsKeys.ErrorType.Min);
                    }
                    else if (kneeToGroundDistancMmInt > model.KneeToGroundDistance.Max)
                    {
                        KneeToGroundDistanceError = textParsingService.BuildMinOrMaxRangeErrorString("23 9/16 in", UserParamsKeys.ErrorType.Max);
                    }
                    break;
            }

            RaisePropertyChanged(() => KneeToGroundDistanceError);
        }

        /// <summary>
        /// Shared success path for both height entry paths: it rounds to whole centimetres, starts
        /// the slider write, marks the height valid and rechecks navigation.
        /// </summary>
        void ReactOnBodyHeightValueUpdate(double newValue)
        {
            // For example, 177.8 cm from the imperial path is sent as 178.
            int newBodyHeightInCm = (int)Math.Round(newValue);
            SetBodyHeightSlider(newBodyHeightInCm);
            IsBodyHeightValid = true;
            CheckIsEnabledState();
        }

        /// <summary>
        /// Shared success path for knee-to-ground input; the millimetre value is already whole, so
        /// the rounding leaves it unchanged.
        /// </summary>
        void ReactOnKneeToGroundDistanceValueUpdate(double newValue)
        {
            int newKneeToGroundDistanceInMm = (int)Math.Round(newValue);
            SetKneeToGroundDistance(newKneeToGroundDistanceInMm);
            IsKneeToGroundDistanceValid = true;
            CheckIsEnabledState();
        }
        
        /// <summary>
        /// Resets the stored imperial selections for height or knee-to-ground and then writes the
        /// session data. It is async void, so callers go on before the write finishes, and it does
        /// nothing without session data.
        /// </summary>
        async void ClearTheDbFields(UserParamsKeys.Parameter userParamKey)
        {
            if (currentSessionData == null)
                return;

            // A weight key matches no case and goes straight to the database write.
            switch (userParamKey)
            {
                case UserParamsKeys.Parameter.Height:
                {
                    currentlySelectedBodyHeightFeet = new KeyValuePair<string, int>("", 0);
                    currentlySelectedBodyHeightInch = new KeyValuePair<string, int>("", 0);

                }break;
                case UserParamsKeys.Parameter.KneeToGroundDistance:
                {
                    currentlySelectedKneeToGroundDistanceInch = new KeyValuePair<string, int>("", 0);
                    currentlySelectedKneeToGroundDistanceFraction = new KeyValuePair<string, double>("", 0);
                }break;
            }

            // Writes currentSessionData back as it is; none of its fields are changed in this
            // method.
            await UpdateTheDbAsync();
        }

        /// <summary>
        /// The write is skipped in demo mode and when no session data was loaded.
        /// </summary>
        async Task UpdateTheDbAsync()
        {
            if (currentSessionData == null || service.InDemoMode)
                return;

            await storageService.WriteToDatabaseAsync(currentSessionData);
        }

        /// <summary>
        /// Restores one slider's previous value by writing backing fields and model values
        /// directly, so no setter runs and no new device write starts.
        /// </summary>
        protected override void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue)
        {
            switch (sliderId)
            {
                case "SL_BDYHGHT":
                {
                    // A null old value leaves the text null, while the model gets 0.
                    bodyHeightCm = oldValue?.ToString();
                    //allow zero in model
                    model.BodyHeight.Act = oldValue ?? 0;
                    RaisePropertyChanged(() => BodyHeightCm);
                } break;

                case "SL_BDYWGHT":
                {
                    bodyWeightAct = oldValue?.ToString();
                    //allow zero in model
                    model.BodyWeight.Act = oldValue ?? 0;
                    RaisePropertyChanged(() => BodyWeightAct);
                } break;

                case "SL_KNEXTANG":
                {
                    model.KneeExtensionAngle.Act = oldValue ?? 0;
                    // LookUpParameter maps the restored number back to a list entry, so the
                    // displayed text matches the value that was put back.
                    currentlySelectedKneeExtensionAngle = model.LookUpParameter(KneeExtensionAngles, oldValue ?? 0);
                    kneeExtensionAngle = currentlySelectedKneeExtensionAngle.Key;
                    RaisePropertyChanged(() => KneeExtensionAngle);
                } break;

                case "SL_FRONTANG":
                {
                    model.FrontAngle.Act = oldValue ?? 0;
                    currentlySelectedFrontAngle = model.LookUpParameter(FrontAngles, oldValue ?? 0);
                    frontAngle = currentlySelectedFrontAngle.Key;
                    RaisePropertyChanged(() => FrontAngle);
                } break;

                case "SL_KNGND":
                {
                    // The old value is in millimetres; 0.1 times a value such as 453 gives about
                    // 45.3, and a null old value gives an empty string.
                    kneeToGroundDistanceCm = ((0.1 * oldValue)).ToString();
                    model.KneeToGroundDistance.Act = oldValue ?? 0;
                    RaisePropertyChanged(() => KneeToGroundDistanceCm);
                } break;

                case "SL_BILATERAL":
                {
                    // SL_BILATERAL is treated as 1 for true; any other value, including null,
                    // means false. The field follows, so the switch shows the restored value.
                    model.Bilateral = (oldValue == 1);
                    bilateral = model.Bilateral;
                    RaisePropertyChanged(() => Bilateral);
                } break;
            }
        }

        /// <summary>
        /// Writes the body height to the device. Only after success does it copy the value and the
        /// parsed feet and inch text into the model, and it sets bit 1 of the defaults mask once.
        /// </summary>
        async void SetBodyHeightSlider(int bodyHeightInCm)
        {
            // Awaited, so a failed or timed-out write leaves the model unchanged.
            var setSliderValue = await service.SetSliderValueAsync("SL_BDYHGHT", bodyHeightInCm, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
            
            if (!setSliderValue)
                return;

            model.BodyHeight.Act = bodyHeightInCm;
            
            // The feet and inch parts reach the model only when their display text parses as an
            // integer.
            if(Int32.TryParse(bodyHeightFeetPart, out int parsedHeightFeet))
                model.BodyHeightFeetPart = parsedHeightFeet;

            if (Int32.TryParse(bodyHeightInchPart, out int parsedBodyHeightInch))
                model.BodyHeightInchPart = parsedBodyHeightInch;
          
            // When bit 1 is already set, the mask is not sent again.
            if ((model.AreUserParamsDefaults & 1) == 1)
                return;

            // Setting the bit, for example 4 becoming 5, records that height was set before the
            // mask goes to the device.
            model.AreUserParamsDefaults = model.AreUserParamsDefaults | 1;
            UpdateAreUserParamsDefaultsSlider();
        }

        /// <summary>
        /// Same pattern as the height write, for body weight in kilograms, using bit 2.
        /// </summary>
        async void SetBodyWeightSlider(int bodyWeight, double bodyWeightInKg)
        {
            var setSliderValue = await service.SetSliderValueAsync("SL_BDYWGHT", bodyWeight, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
            
            if (!setSliderValue)
                return;

            model.BodyWeight.Act = bodyWeight;
            // Keeps the pound value in step with the kilogram value that was sent, rounded to a
            // whole pound.
            model.BodyWeightLbs = Math.Round(bodyWeight * CommonConsts.KG_TO_LBS_FACTOR);
           
            if ((model.AreUserParamsDefaults & 2) == 2)
                return;

            model.AreUserParamsDefaults = model.AreUserParamsDefaults | 2;
            UpdateAreUserParamsDefaultsSlider();
        }

        /// <summary>
        /// Writes the knee extension angle, then records it in the model and sets bit 4 once.
        /// </summary>
        async void SetKneeExtensionAngle(int kneeExtAngle)
        {
            var setSliderValue = await service.SetSliderValueAsync("SL_KNEXTANG", kneeExtAngle, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
            
            if (!setSliderValue)
                return;

            model.KneeExtensionAngle.Act = kneeExtAngle;

            if ((model.AreUserParamsDefaults & 4) == 4)
                return;

            model.AreUserParamsDefaults = model.AreUserParamsDefaults | 4;
            UpdateAreUserParamsDefaultsSlider();
        }

        /// <summary>
        /// Writes the front angle; bit 8 records that it has been set.
        /// </summary>
        async void SetFrontAngle(int fAngle)
        {
            var setSliderValue = await service.SetSliderValueAsync("SL_FRONTANG", fAngle, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
            
            if (!setSliderValue)
                return;

            // This stores the angle this write sent, even if another one was chosen meanwhile.
            model.FrontAngle.Act = fAngle;
            
            if ((model.AreUserParamsDefaults & 8) == 8)
                return;

            model.AreUserParamsDefaults = model.AreUserParamsDefaults | 8;
            UpdateAreUserParamsDefaultsSlider();
        }

        /// <summary>
        /// Writes the distance in millimetres; after success it stores the parsed inch text and the
        /// fraction selection, and sets bit 16 once.
        /// </summary>
        async void SetKneeToGroundDistance(int kneeToGroundDistanceInMm)
        {
            var setSliderValue = await service.SetSliderValueAsync("SL_KNGND", kneeToGroundDistanceInMm, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
            
            if (!setSliderValue)
                return;

            model.KneeToGroundDistance.Act = kneeToGroundDistanceInMm;

            // The inch part is taken from the display text, so it reaches the model only when that
            // text is a plain integer.
            if (Int32.TryParse(kneeToGroundDistanceInchPart, out int parsedKneeToGroundInch))
                model.KneeToGroundDistanceInchPart = parsedKneeToGroundInch;

            // The fraction value is copied on every success, even after metric input, where it may
            // still hold an older pick.
            model.KneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Value;
            
            if ((model.AreUserParamsDefaults & 16) == 16)
                return;

            model.AreUserParamsDefaults = model.AreUserParamsDefaults | 16;
            UpdateAreUserParamsDefaultsSlider();
        }

        /// <summary>
        /// Rebuilds all displayed values from the model: each parameter whose bit is set in
        /// AreUserParamsDefaults is shown in the current unit, and any other is cleared. Backing
        /// fields are written directly, and every property is raised at the end.
        /// </summary>
        protected override void UpdateViewModel()
        {
            //Body Height
            if ((model.AreUserParamsDefaults & 1) == 1)
            {
                // The model's height is in whole centimetres.
                int bodyHeight = model.BodyHeight.Act;
                
                // A unit index of -1 takes the second branch below.
                if(appSettingsModel.LengthUnitIndex != -1)
                {
                    switch (appSettingsModel.LengthUnitIndex)
                    {
                        case (int)LengthUnit.Meter:
                            bodyHeightCm = bodyHeight.ToString(); //in cm
                            break;
                        case (int)LengthUnit.Imperial:
                            // Centimetres are turned into whole inches to pick the foot and inch
                            // entries.
                            var bodyHeightInches = Math.Round(bodyHeight / CommonConsts.CM_TO_INCH_FACTOR);
                            // For example, 70 in gives 70 / 12 = 5 ft and 70 % 12 = 10 in.
                            currentlySelectedBodyHeightFeet = model.LookUpParameter(BodyHeightFeetEntries, (int)bodyHeightInches/12);
                            currentlySelectedBodyHeightInch = model.LookUpParameter(BodyHeightInchEntries, (int)bodyHeightInches % 12);
                            bodyHeightFeetPart = currentlySelectedBodyHeightFeet.Key;
                            bodyHeightInchPart = currentlySelectedBodyHeightInch.Key;

                            model.BodyHeightFeetPart = currentlySelectedBodyHeightFeet.Value;
                            model.BodyHeightInchPart = currentlySelectedBodyHeightInch.Value;
                            break;
                    }

                    //Reset fields in UI when input is negative
                    if (bodyHeight < 0)
                    {
                        // A negative stored height clears both the metric text and the imperial
                        // picks after the unit switch has filled them.
                        bodyHeightCm = null;
                        bodyHeightFeetPart = null;
                        bodyHeightInchPart = null;
                        currentlySelectedBodyHeightFeet = new KeyValuePair<string, int>("", 0);
                        currentlySelectedBodyHeightInch = new KeyValuePair<string, int>("", 0);
                    }

                    // Validity is taken from the model's stored height, not from the text.
                    IsBodyHeightValid = validationService.ValidateBodyHeightInCm(model, bodyHeight);
                }
                else //Convert body height to inches and then lookup bodyHeightFeetPart and bodyHeightInchPart.
                {
                    // The inch value is rounded before the feet and inch split, the same as in the
                    // first branch.
                    var bodyHeightInches = (int)Math.Round(bodyHeight / CommonConsts.CM_TO_INCH_FACTOR);

                    switch (appSettingsModel.LengthUnitIndex)
                    {
                        case (int)LengthUnit.Meter:
                            bodyHeightCm = bodyHeight.ToString();
                            break;
                        case (int)LengthUnit.Imperial:
                            currentlySelectedBodyHeightFeet = model.LookUpParameter(BodyHeightFeetEntries, bodyHeightInches / 12);
                            model.BodyHeightFeetPart = currentlySelectedBodyHeightFeet.Value;
                            bodyHeightFeetPart = model.BodyHeightFeetPart.ToString();
                            currentlySelectedBodyHeightInch = model.LookUpParameter(BodyHeightInchEntries, bodyHeightInches % 12);
                            model.BodyHeightInchPart = currentlySelectedBodyHeightInch.Value;
                            bodyHeightInchPart = model.BodyHeightInchPart.ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            else //Reset fields when there is no saved input in the sqlitedb..
            {
                // With bit 1 unset, the height fields become null, and CheckIsEnabledState then
                // sees whatever IsBodyHeightValid already held.
                bodyHeightCm = null;
                bodyHeightFeetPart = null;
                bodyHeightInchPart = null;
            }

            //Body Weight
            if ((model.AreUserParamsDefaults & 2) == 2)
            {
                // The model's weight is in whole kilograms.
                int bodyWeightInKg = model.BodyWeight.Act;

                if (appSettingsModel.WeightUnitIndex != -1)
                {
                    // A stored weight of -1 clears the text; any other value is shown in the
                    // current unit.
                    if (Math.Abs(bodyWeightInKg + 1) > 0.1)
                    {
                        // For pounds the kilograms are converted and rounded to whole pounds
                        // before display.
                        bodyWeightAct = appSettingsModel.WeightUnitIndex == (int)WeightUnit.Kilograms ? bodyWeightInKg.ToString() : Math.Round(bodyWeightInKg * CommonConsts.KG_TO_LBS_FACTOR).ToString();
                        model.BodyWeightLbs = (int)Math.Round(bodyWeightInKg * CommonConsts.KG_TO_LBS_FACTOR);
                    }
                    else
                    {
                        bodyWeightAct = null;
                    }
                    
                    // Validated in kilograms, whichever unit is displayed.
                    IsBodyWeightValid = validationService.ValidateBodyWeightInKg(model, bodyWeightInKg);
                }
                else
                {
                    switch (appSettingsModel.WeightUnitIndex)
                    {
                        case (int)WeightUnit.Kilograms:
                            model.BodyWeight.Act = bodyWeightInKg;
                            bodyWeightAct = model.BodyWeight.Act.ToString();
                            break;
                        case (int)WeightUnit.Pounds:
                            model.BodyWeightLbs = (int)Math.Round(bodyWeightInKg * CommonConsts.KG_TO_LBS_FACTOR);
                            bodyWeightAct = model.BodyWeightLbs.ToString();
                            break;
                        default:
                            break;
                    }

                    // This assignment sets the final text: the kilogram number for kilograms, and
                    // otherwise the rounded pound value.
                    bodyWeightAct = (appSettingsModel.WeightUnitIndex == (int)WeightUnit.Kilograms ? bodyWeightInKg.ToString() : ((int)Math.Round(bodyWeightInKg * CommonConsts.KG_TO_LBS_FACTOR)).ToString());
                }
            }
            else
            {
                bodyWeightAct = null;
            }

            //Knee Extension Angle
            if ((model.AreUserParamsDefaults & 4) == 4)
            {
                // LookUpParameter finds the list entry for the stored angle, so the next dialog
                // opens with it preselected.
                int kneeExtensionAngle = model.KneeExtensionAngle.Act;
                currentlySelectedKneeExtensionAngle = model.LookUpParameter(KneeExtensionAngles, kneeExtensionAngle);
                this.kneeExtensionAngle = currentlySelectedKneeExtensionAngle.Key;
            }
            else
            {
                // With bit 4 unset the angle text is null, which keeps navigation disabled.
                currentlySelectedKneeExtensionAngle = new KeyValuePair<string, int>("", 0);
                kneeExtensionAngle = null;
            }

            //Frontangle
            if ((model.AreUserParamsDefaults & 8) == 8)
            {
                // Same lookup for the front angle, using bit 8.
                int frontAngle = model.FrontAngle.Act;
                currentlySelectedFrontAngle = model.LookUpParameter(FrontAngles, frontAngle);
                this.frontAngle = currentlySelectedFrontAngle.Key;
            }
            else
            {
                currentlySelectedFrontAngle = new KeyValuePair<string, int>("", 0);
                frontAngle = null;
            }
            
            //Knee to Ground Distance
            if ((model.AreUserParamsDefaults & 16) == 16)
            {
                if (appSettingsModel.LengthUnitIndex != -1)
                {
                    // The model's distance is in millimetres.
                    var kneeToGroundDistance = model.KneeToGroundDistance.Act;
                    // The text is rounded to whole centimetres, for example 453 mm becomes "45".
                    kneeToGroundDistanceCm = (Math.Round(kneeToGroundDistance * 0.1)).ToString();

                    switch (appSettingsModel.LengthUnitIndex)
                    {
                        case (int)LengthUnit.Meter:
                            kneeToGroundDistanceCm = model.ConvertKneeToGroundDistance(kneeToGroundDistanceCm);
                            break;
                        case (int)LengthUnit.Imperial:
                            // The unrounded millimetre value is converted to inches, and
                            // GetSelectedValues then picks the inch and fraction entries for it.
                            var kneeToGroundInch = kneeToGroundDistance * 0.1 / CommonConsts.CM_TO_INCH_FACTOR;
                            var kneeToGroundInchTuple = model.GetSelectedValues(KneeToGroundDistanceInchEntries, KneeToGroundDistanceFractionEntries, kneeToGroundInch);
                            currentlySelectedKneeToGroundDistanceInch = kneeToGroundInchTuple.Item1;
                            currentlySelectedKneeToGroundDistanceFraction = kneeToGroundInchTuple.Item2;
                            kneeToGroundDistanceInchPart = currentlySelectedKneeToGroundDistanceInch.Key;
                            kneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Key;

                            model.KneeToGroundDistanceInchPart = currentlySelectedKneeToGroundDistanceInch.Value;
                            model.KneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Value;
                            break;
                    }

                    //Reset fields in UI when input is negative
                    if (kneeToGroundDistance < 0)
                    {
                        // A negative stored distance clears the text and both imperial picks after
                        // the unit switch.
                        kneeToGroundDistanceCm = null;
                        kneeToGroundDistanceInchPart = null;
                        kneeToGroundDistanceFractionPart = null;
                        currentlySelectedKneeToGroundDistanceInch = new KeyValuePair<string, int>("", 0);
                        currentlySelectedKneeToGroundDistanceFraction = new KeyValuePair<string, double>("", 0);
                    }

                    // Validity is checked on the stored millimetre value.
                    IsKneeToGroundDistanceValid = validationService.ValidateKneeToGroundDistInMm(model, kneeToGroundDistance);
                }
                else //Convert kneeToGroundDistance from string to millimeters and then inches if cm/mm is the desired metric unit else convert to inches.
                {
                    //Round up first then convert to inches for accurate conversions since the doubles in C# are inaccurate..
                    var result = (int)Math.Round(model.KneeToGroundDistance.Act * 0.1);
                    // The already rounded centimetre value is converted to inches.
                    var toInches = result / CommonConsts.CM_TO_INCH_FACTOR;

                    switch (appSettingsModel.LengthUnitIndex)
                    {
                        case (int)LengthUnit.Meter:
                            // With bit 16 set and a unit index of -1, the metric text is the whole
                            // centimetre number without ConvertKneeToGroundDistance.
                            kneeToGroundDistanceCm = result.ToString();
                            break;
                        case (int)LengthUnit.Imperial:
                            var selectedValues = model.GetSelectedValues(KneeToGroundDistanceInchEntries, KneeToGroundDistanceFractionEntries, toInches);
                            currentlySelectedKneeToGroundDistanceInch = selectedValues.Item1;
                            kneeToGroundDistanceInchPart = currentlySelectedKneeToGroundDistanceInch.Value.ToString();
                            model.KneeToGroundDistanceInchPart = currentlySelectedKneeToGroundDistanceInch.Value;
                            currentlySelectedKneeToGroundDistanceFraction = selectedValues.Item2;
                            kneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Key;
                            model.KneeToGroundDistanceFractionPart = currentlySelectedKneeToGroundDistanceFraction.Value;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // With bit 16 unset all three knee-to-ground texts are cleared; the imperial
                // selections keep their stored pairs.
                kneeToGroundDistanceCm = null;
                kneeToGroundDistanceInchPart = null;
                kneeToGroundDistanceFractionPart = null;
            }

            // The switch field follows the model without a device write, since this is a refresh
            // and not a user change.
            bilateral = model.Bilateral;

            // Setters were bypassed above, so every displayed property is raised here to refresh
            // the bindings.
            RaisePropertyChanged(() => BodyHeightCm);
            RaisePropertyChanged(() => BodyHeightFeetPart);
            RaisePropertyChanged(() => BodyHeightInchPart);
            RaisePropertyChanged(() => BodyHeightError);

            RaisePropertyChanged(() => BodyWeightAct);
            RaisePropertyChanged(() => BodyWeightUnitLabel);
            RaisePropertyChanged(() => BodyWeightError);

            RaisePropertyChanged(() => KneeToGroundDistanceCm);
            RaisePropertyChanged(() => KneeToGroundDistanceInchPart);
            RaisePropertyChanged(() => KneeToGroundDistanceFractionPart);
            RaisePropertyChanged(() => KneeToGroundDistanceError);

            RaisePropertyChanged(() => KneeExtensionAngle);
            RaisePropertyChanged(() => FrontAngle);

            RaisePropertyChanged(() => Bilateral);
            RaisePropertyChanged(() => IsMetricLengthUnit);
            // Recomputes navigation and wizard permissions from the restored validity flags and
            // angle texts.
            CheckIsEnabledState();
        }
    }
}
