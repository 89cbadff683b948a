/*
 * Fills the first page of a PDF template embedded in this assembly with a data overview. It draws
 * a title, then three sections of translated labels with values from the view model, separated by
 * thin horizontal rules. CreatePdf loads the template and fonts and sets the font and position
 * fields, then calls DrawTextLine and DrawLine in sequence. Both helpers read those fields and
 * move a shared y coordinate passed by ref, so each row lands below the previous one. The service
 * also supplies a folder name and a time-stamped file name for saving the result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using PELBEDOR.Core.Portable.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;

namespace PELBEDOR.Core.Portable.Services
{
    public class ExportHelperService : IExportHelperService
    {
        private const string EVVODOR_DOCUMENTS_FOLDER = "/Evvodor documents";
        private const string PDF_FILE_NAME_PREFIX = "DataOverview_";
        private const string PDF_FILE_ENDING = ".pdf";

        /// <summary>
        /// A light gray pen, one point wide, for the rules between rows; it is created once per
        /// service instance and reused.
        /// </summary>
        private readonly PdfPen linePen = new PdfPen(Syncfusion.Drawing.Color.FromArgb(255, 204, 204, 204), 1f);
        /// <summary>
        /// These fonts are set on each CreatePdf call from the chosen font streams; the draw
        /// helpers read them.
        /// </summary>
        private PdfFont serifFont18;
        private PdfFont sansFontBold10;
        private PdfFont sansFont10;
        private float valueLabelXOffset;

        /// <summary>
        /// Layout is in PDF points: a rule advances y by 5, text starts 40 from the left edge and
        /// 60 from the top, and each new section adds an extra 20.
        /// </summary>
        private const float LINE_DISTANCE = 5.0f;
        private const int TITLE_LABEL_X_OFFSET = 40;
        private const int TEXT_LABEL_STARTING_Y = 60;
        private const int DISTANCE_BETWEEN_REGIONS = 20;
        /// <summary>
        /// The right end of every rule is the page width minus the left offset, so rules are inset
        /// equally on both sides.
        /// </summary>
        private float lineEnd;

        /// <summary>
        /// Selects the font and vertical step in DrawTextLine: Field is regular sans 10 with a
        /// value column, Headline is bold sans 10, and Title is serif 18.
        /// </summary>
        private enum PdfLabelType
        {
            Field,
            Headline,
            Title
        }

        public PdfDocumentBase CreatePdf(DataOverviewViewModel dataOverviewViewModel)
        {
            // This is the blank template whose first page is drawn on; a missing resource yields a
            // null stream from LoadEmbeddedResource.
            Stream fs = LoadEmbeddedResource("PELBEDOR.Core.Portable.Assets.DataOverview.pdf");
            Stream defaultSansFontFile;
            Stream defaultSerifFontTtfFile;

            // The CJK font is chosen if either the device UI language or the app's own language
            // setting is Chinese or Japanese, so text in those languages is drawn with a font that
            // covers CJK characters.
            string systemLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            if (systemLanguage == "ja" || systemLanguage == "zh" ||
                dataOverviewViewModel.CockpitLanguage == "中文" ||
                dataOverviewViewModel.CockpitLanguage == "日本語")
            {
                defaultSansFontFile = LoadEmbeddedResource("PELBEDOR.Core.Portable.Assets.NotoSansCJKsc-Regular.otf");
                // One CJK stream serves as both the sans and the serif source, so the title uses
                // the same typeface as the rows.
                defaultSerifFontTtfFile = defaultSansFontFile;
            }
            else
            {
                defaultSansFontFile = LoadEmbeddedResource("PELBEDOR.Core.Portable.Assets.arial.ttf");
                defaultSerifFontTtfFile = LoadEmbeddedResource("PELBEDOR.Core.Portable.Assets.georgia.ttf");
            }

            // Labels are translated through the translator taken from the global IoC container
            // rather than injected.
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();

            PdfLoadedDocument doc = new PdfLoadedDocument(fs);

            // Only the first page of the template is drawn on.
            PdfGraphics graphics = doc.Pages[0].Graphics;

            // Fonts
            PdfBrush colorBrush =
                new PdfSolidBrush(Syncfusion.Drawing.Color.FromArgb(255, 0, 0, 0));

            serifFont18 = new PdfTrueTypeFont(defaultSerifFontTtfFile, 18f);
            sansFontBold10 =
                new PdfTrueTypeFont(defaultSansFontFile, 10f, PdfFontStyle.Bold);
            sansFont10 = new PdfTrueTypeFont(defaultSansFontFile, 10f);

            float yCoordinate = TEXT_LABEL_STARTING_Y;
            // Example: a page 595 points wide gives lineEnd 555, and values then start at x 440,
            // which is 115 points left of the rule's end.
            lineEnd = graphics.Size.Width - TITLE_LABEL_X_OFFSET;
            valueLabelXOffset = lineEnd - 115;

            // header - title and description
            DrawTextLine(graphics, translator.Translate("lbl_data_overview_title"),
                null, PdfLabelType.Title,
                colorBrush, ref yCoordinate);
            // Starting at y 60, the title moves y to 100 and this headline moves it to 116.5; the
            // following rule adds 5 and each field row adds 16.5, so a field plus its rule takes
            // 21.5 points.
            DrawTextLine(graphics, translator.Translate("lbl_overview_subheadline_general_information"),
                null, PdfLabelType.Headline,
                colorBrush, ref yCoordinate);

            // general information
            DrawLine(graphics, ref yCoordinate);
            // A null or empty value draws only the label, and the row still takes its full height.
            DrawTextLine(graphics, translator.Translate("lbl_about_component"), dataOverviewViewModel.ProductName, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_about_component_sn"), dataOverviewViewModel.SerialNumber, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_component_name"), dataOverviewViewModel.DeviceName, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_cockpit_app_language"),
                dataOverviewViewModel.CockpitLanguage, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_overview_steps_overall"),
                dataOverviewViewModel.OverallStepCountDisplayStringForPdf, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_overview_last_service"),
                dataOverviewViewModel.LastServiceDate, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);

            // user information
            yCoordinate += DISTANCE_BETWEEN_REGIONS;
            // The extra 20 points before each section headline separate it from the rule that
            // closed the previous section.
            DrawTextLine(graphics, translator.Translate("lbl_user_information_title"), null, PdfLabelType.Headline,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("ph_body_height"), dataOverviewViewModel.BodyHeight, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("ph_body_weight"), dataOverviewViewModel.BodyWeight, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            // Nullable values are turned into text with ?.ToString(), so a missing value becomes
            // null and only the label is drawn.
            DrawTextLine(graphics, translator.Translate("lbl_knee_extension_angle"), dataOverviewViewModel.KneeExtensionAngle?.ToString(),
                PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_frontal_joint_angle"), dataOverviewViewModel.FrontAngle, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("ph_knee_ground_distance"), dataOverviewViewModel.KneeToGroundDistance,
                PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("str_bilateral"), dataOverviewViewModel.BilateralFunction, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);

            // device settings
            yCoordinate += DISTANCE_BETWEEN_REGIONS;
            DrawTextLine(graphics, translator.Translate("lbl_overview_subheadline_settings"), null, PdfLabelType.Headline,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_flexion_resistance"), dataOverviewViewModel.StancePhaseFlexResistance,
                PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_sitting_function"), dataOverviewViewModel.SittingFunction, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_standing_function"), dataOverviewViewModel.StandingFunction, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_yielding_flexion_resistance"),
                dataOverviewViewModel.YieldingFlexionResistance, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_extension_resistance"), dataOverviewViewModel.ExtensionResistance,
                PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_maximum_swing_phase_flexion"),
                dataOverviewViewModel.MaxSwingFlexionAngle?.ToString(), PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("lbl_acoustic_feedback_during_swing_phase"),
                dataOverviewViewModel.FeedbackSwpEnabled, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_signal_volume"), dataOverviewViewModel.FeedbackVolume, PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_signal_frequency"), dataOverviewViewModel.FeedbackPitch?.ToString(),
                PdfLabelType.Field,
                colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);
            DrawTextLine(graphics, translator.Translate("sldr_safe_mode_flexion_resistance"), dataOverviewViewModel.FlexionResistanceInSecurityMode,
                PdfLabelType.Field, colorBrush, ref yCoordinate);
            DrawLine(graphics, ref yCoordinate);

            // The loaded document is returned as it is; saving and closing it are up to the
            // caller.
            return doc;
        }

        /// <summary>
        /// Draws a rule at the current y from the left offset to lineEnd, then moves y down 5
        /// points so the next text sits below it.
        /// </summary>
        private void DrawLine(PdfGraphics graphics, ref float y)
        {
            graphics.DrawLine(linePen,
                new Syncfusion.Drawing.PointF(TITLE_LABEL_X_OFFSET, y),
                new Syncfusion.Drawing.PointF(lineEnd, y));

            y += LINE_DISTANCE;
        }

        private void DrawTextLine(PdfGraphics graphics, string lineTitle, string value, PdfLabelType labelType,
            PdfBrush brush, ref float y)
        {
            // A missing or empty label skips the row entirely and leaves y unchanged, so no blank
            // gap appears.
            if (string.IsNullOrEmpty(lineTitle))
                return;

            switch (labelType)
            {
                case PdfLabelType.Field:
                    graphics.DrawString(lineTitle, sansFont10, brush, TITLE_LABEL_X_OFFSET, y);
                    // The value goes in a second column at valueLabelXOffset, at the same y as the
                    // label.
                    if (!string.IsNullOrEmpty(value))
                        graphics.DrawString(value, sansFont10, brush, valueLabelXOffset, y);
                    y += 16.5f;
                    break;

                case PdfLabelType.Headline:
                    graphics.DrawString(lineTitle, sansFontBold10, brush, TITLE_LABEL_X_OFFSET, y);
                    y += 16.5f;
                    break;

                // The title advances 40 points, more than a row does, to leave room for the larger
                // 18-point serif font.
                case PdfLabelType.Title:
                    graphics.DrawString(lineTitle, serifFont18, brush, TITLE_LABEL_X_OFFSET, y);
                    y += 40f;

                    break;
                default:
                    // None of the three defined enum values reaches this branch; only an integer
                    // cast to the enum can.
                    throw new ArgumentOutOfRangeException(nameof(labelType), labelType, null);
            }
        }

        public string DocumentsFolderName => EVVODOR_DOCUMENTS_FOLDER;

        /// <summary>
        /// The name is computed on every read, so two reads can give different names. The
        /// local-time stamp runs from the four-digit year down to ten-thousandths of a second,
        /// which gives DataOverview_ followed by 18 digits and then .pdf.
        /// </summary>
        public string FileName => PDF_FILE_NAME_PREFIX + DateTime.Now.ToString("yyyyMMddHHmmssffff") + PDF_FILE_ENDING;

        /// <summary>
        /// Returns the named stream from this assembly's manifest resources, or null when it is
        /// absent or reading it throws; failures are logged to App Center instead of rethrown.
        /// </summary>
        private static Stream LoadEmbeddedResource(string resourceName)
        {
            Stream embeddedResource = null;

            Assembly thisAssembly = typeof(ExportHelperService).GetTypeInfo().Assembly;

            try
            {
                embeddedResource = thisAssembly.GetManifestResourceStream(resourceName);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("LoadEmbeddedResource: " + e.Message);
                Crashes.TrackError(e);
            }

            return embeddedResource;
        }
    }
}
