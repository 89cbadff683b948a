/*
 * Draws a horizontal ruler with SkiaSharp: ticks and number labels from lowest to highest, an
 * actual-value marker below the line and optionally an adjusted marker above it. DrawInit builds
 * scaled paints and paths, then calls SetActual, which derives lowest, highest and range from the
 * MSlider settings. Draw spaces labels by a step width from CalculateStepWidth, cached until the
 * width changes or SetActual clears it.
 */
using MELTAZA.LANLEBEX.StandardControls;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

using Color = Xamarin.Forms.Color;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Controls
{
    public class SliderViewCanvas
    {
        /// <summary>
        /// Value of the lower marker; Draw places the upper marker at this plus its offset
        /// argument.
        /// </summary>
        private int actual;

        /// <summary>
        /// Width and step width from the last layout, reused while the canvas width and the range
        /// are unchanged.
        /// </summary>
        private int cacheBoundsWidth;
        private int cacheStepWidth;
        private readonly SKColor colorActualMarker = colorGreyBrown60.ToSKColor();
        private readonly SKColor colorAdjustedMarker = colorBlue.ToSKColor();
        private SKPaint currentMarkerPaint;
        private SKPath currentMarkerPath;
        private SKPaint defaultMarkerPaint;
        private SKPath defaultMarkerPath;
        /// <summary>
        /// Width of one "0" in the label font, used to estimate label widths without measuring each
        /// one.
        /// </summary>
        private float digitWidth;
        /// <summary>
        /// lowest, highest and range (their difference) are set only in SetActual.
        /// </summary>
        private int highest;
        private SKPaint labelPaint;
        private SKPaint linePaint;
        private int lowest;
        private float markerLineHeight;
        private float paddingPx;
        private int range;
        private readonly SKColor rulerLineColor = colorGrey.ToSKColor();
        private float rulerLineY;
        private readonly MSlider slider;
        /// <summary>
        /// All dp sizes are multiplied by this scale, and Draw does nothing while it is not
        /// positive.
        /// </summary>
        private float pointsToPixel;

        //
        // Colors
        //

        // Grey 
        private static readonly Color colorGreyBrown60 = OBCorporateStandards.GetColorByObColor(OBColor.ObColGreyishBrown);
        private static readonly Color colorBlue = OBCorporateStandards.GetColorByObColor(OBColor.ObColCarbo);
        private static readonly Color colorGrey = OBCorporateStandards.GetColorByObColor(OBColor.ObColBrownishGrey);

        public SliderViewCanvas(MSlider slider, float pointsToPixel)
        {
            this.slider = slider;
            DrawInit(pointsToPixel);
        }

        /// <summary>
        /// Rebuilds every paint and path at the given scale, then calls SetActual with slider.Act,
        /// so an actual value set earlier is replaced.
        /// </summary>
        public void DrawInit(float pointsToPixel)
        {
            this.pointsToPixel = pointsToPixel;

            labelPaint = new SKPaint
            {
                IsStroke = false,
                TextSize = OBCorporateStandards.DefaultLabelFontSize * pointsToPixel,
                IsAntialias = true,
                Color = rulerLineColor,
                TextAlign = SKTextAlign.Left,
                Typeface = Device.RuntimePlatform == "iOS" ? SKTypeface.FromFamilyName(OBCorporateStandards.SubHeadlineFontFamilyIOS) : SKTypeface.FromFamilyName(OBCorporateStandards.SubHeadlineFontFamily)
            };

            linePaint = new SKPaint
            {
                IsStroke = true,
                IsAntialias = true,
                Color = colorActualMarker,
                StrokeWidth = 3
            };

            defaultMarkerPaint = new SKPaint
            {
                IsAntialias = true,
                Color = colorActualMarker,
                Style = SKPaintStyle.Fill,
                StrokeWidth = 2
            };

            // Upward tip at the origin with a body 10 dp wide and 10 dp tall; translated onto the
            // ruler line it hangs below the value.
            defaultMarkerPath = new SKPath();
            defaultMarkerPath.MoveTo(0, 0);
            defaultMarkerPath.LineTo(DpToPx(5), DpToPx(5));
            defaultMarkerPath.LineTo(DpToPx(5), DpToPx(10));
            defaultMarkerPath.LineTo(DpToPx(-5), DpToPx(10));
            defaultMarkerPath.LineTo(DpToPx(-5), DpToPx(5));
            defaultMarkerPath.Close();

            currentMarkerPaint = new SKPaint
            {
                IsAntialias = true,
                Color = colorAdjustedMarker,
                Style = SKPaintStyle.Fill
            };

            currentMarkerPath = new SKPath();
            currentMarkerPath.MoveTo(0, 0);
            currentMarkerPath.LineTo(DpToPx(-8), DpToPx(-8));
            currentMarkerPath.LineTo(DpToPx(-8), DpToPx(-16));
            currentMarkerPath.LineTo(DpToPx(8), DpToPx(-16));
            currentMarkerPath.LineTo(DpToPx(8), DpToPx(-8));
            currentMarkerPath.Close();


            // Ruler runs 16 dp from the top, ticks are 12 dp tall centred on it, and 16 dp stays
            // free at each side.
            rulerLineY = DpToPx(16);

            markerLineHeight = DpToPx(12);
            paddingPx = DpToPx(16);

            digitWidth = labelPaint.MeasureText("0");

            SetActual(slider.Act);
        }

        public void Draw(SKCanvas canvas, int mCurrentValue)
        {
            if (pointsToPixel <= 0)
                return;

            canvas.Clear();

            SKRect bounds = canvas.LocalClipBounds;

            // Integer division: a range of 50 with Stp 5 gives 10 steps, and any remainder is
            // dropped.
            int drawingSteps = range / slider.Stp;
            float markerMin = bounds.Left + paddingPx;
            float markerWidth = bounds.Width - 2 * paddingPx;

            // Step width is recomputed only when the canvas width or the range changes, since the
            // calculation measures every label.
            int stepWidth;
            // The cached width is stored truncated to int, so it matches only when bounds.Width
            // equals that integer to within 0.001.
            if (System.Math.Abs(cacheBoundsWidth - bounds.Width) < 0.001 && cacheStepWidth > 0)
                stepWidth = cacheStepWidth;
            else
            {
                stepWidth = CalculateStepWidth(drawingSteps, markerWidth);

                cacheStepWidth = stepWidth;
                cacheBoundsWidth = (int)bounds.Width;
            }

            canvas.DrawLine(markerMin, rulerLineY, bounds.Width - paddingPx, rulerLineY, linePaint);
            int i = 0;
            float x;

            // Ticks go at indexes 0, stepWidth, 2×stepWidth and so on, the last clamped to
            // drawingSteps so both ends get one; for 10 steps and stepWidth 3 that is 0, 3, 6, 9,
            // 10.
            while (true)
            {
                // With markerWidth 300 and 10 steps, index 3 lands 90 px after markerMin and is
                // labelled lowest + 3×Stp.
                x = markerMin + i * (markerWidth / drawingSteps);
                int v = lowest + i * slider.Stp;

                canvas.DrawLine(x, rulerLineY - (markerLineHeight / 2), x, rulerLineY + (markerLineHeight / 2), linePaint);
                DrawLabel(canvas, bounds, x, v);

                if (i == drawingSteps)
                    break;

                i += stepWidth;

                if (i > drawingSteps)
                    i = drawingSteps;
            }



            x = ValueToX(markerMin, markerWidth, actual);
            canvas.Save();
            canvas.Translate(x, rulerLineY);
            canvas.DrawPath(defaultMarkerPath, defaultMarkerPaint);
            canvas.Restore();

            // int.MinValue means there is no adjusted value, so only the actual marker is drawn.
            if (mCurrentValue == int.MinValue)
                return;

            x = ValueToX(markerMin, markerWidth, actual + mCurrentValue);
            canvas.Save();
            canvas.Translate(x, rulerLineY);
            canvas.DrawPath(currentMarkerPath, currentMarkerPaint);
            canvas.Restore();
        }

        /// <summary>
        /// Clamps the visible window around the value: with Min 0, Max 100, Low -20, Hig 30 and
        /// actual 50, lowest is 30, highest 80 and range 50.
        /// </summary>
        public void SetActual(int actual)
        {
            this.actual = actual;

            lowest = System.Math.Max(slider.Min, actual + slider.Low);
            highest = System.Math.Min(slider.Max, actual + slider.Hig);
            range = -lowest + highest;
            // The range or the scale may have changed, so the step width is computed again.
            cacheStepWidth = 0;
        }

        /// <summary>
        /// Centres the label on x, swaps in MinLabel or MaxLabel at the ends when set, and shifts
        /// it to stay between 0 and bounds.Width.
        /// </summary>
        private void DrawLabel(SKCanvas canvas, SKRect bounds, float x, int value)
        {
            string label = value.ToString();

            if (value == lowest && slider.MinLabel != null && !slider.MinLabel.Equals(""))
            {
                label = slider.MinLabel;
            }
            if (value == highest && slider.MaxLabel != null && !string.IsNullOrEmpty(slider.MaxLabel))
            {
                label = slider.MaxLabel;
            }

            float labelWidth = labelPaint.MeasureText(label);

            //Center text
            x -= labelWidth / 2;

            if (x < 0)
                x = 0;

            if (x + labelWidth >= bounds.Width)
            {
                x = bounds.Width - labelWidth - 1;
            }

            // Baseline is raised by the descent so descenders stay inside the bottom edge.
            canvas.DrawText(label, x, bounds.Bottom - labelPaint.FontMetrics.Descent, labelPaint);
        }

        /// <summary>
        /// Returns the smallest tick spacing whose labels fit: for each candidate it sums estimated
        /// label widths at that spacing, stopping early once the sum exceeds the space.
        /// </summary>
        private int CalculateStepWidth(int drawingSteps, float availableSpace)
        {
            // calculate width required with "stepWidth"
            // "stepWidth" defines the stepping between the indicated numbers
            int stepWidth = 1;

            while (stepWidth <= drawingSteps)
            {
                int stepWidthSum = 0;
                int i = 0;

                while (true)
                {
                    int v = lowest + i * slider.Stp;
                    // Estimate is character count plus 2, times digitWidth; with digitWidth 10,
                    // value 100 counts 50 and -5 counts 40.
                    stepWidthSum += (int)((v.ToString().Length + 2) * digitWidth); // added +2 to improve readability, reduce overlapping at the borders

                    if (stepWidthSum > availableSpace || i == drawingSteps)
                        break;

                    i += stepWidth;

                    if (i > drawingSteps)
                        i = drawingSteps;
                }

                // increase stepWidth if required width is greater than available space
                if (stepWidthSum <= availableSpace)
                    break;

                // Non-divisors of drawingSteps are skipped while they would still give 5 or more
                // labels: for 30 steps, 4 is skipped for 5, but 7 is accepted since 30/7 is 4.
                do
                {
                    stepWidth++;
                }
                while (stepWidth < drawingSteps && (drawingSteps % stepWidth != 0 && drawingSteps / stepWidth >= 5));
            }
            // If even drawingSteps fails, the result exceeds drawingSteps and Draw labels only the
            // two ends.
            return stepWidth;
        }

        private float DpToPx(float dpValue)
        {
            return dpValue * pointsToPixel;
        }

        /// <summary>
        /// Both terms are integer-divided by Stp, so values snap to steps: with Stp 5 and lowest
        /// 30, value 52 gives 10 - 6 = 4 steps. Values outside lowest..highest are not clamped and
        /// land beyond the ruler ends.
        /// </summary>
        private float ValueToX(float markerMin, float markerWidth, int value)
        {
            int relativeValue = (value / slider.Stp) - (lowest / slider.Stp);
            return markerMin + relativeValue * (markerWidth / (range / slider.Stp));
        }
    }
}
