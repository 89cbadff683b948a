using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// One slider of the current mode. Its adjustment is an offset from the actual value, kept
    /// within Low..Hig and so that actual plus adjustment stays within Min..Max; increase and
    /// decrease move it by one step, reset sets it back to 0.
    /// </summary>
    public class SliderItem : ObservableObject
    {
        private readonly Func<SliderItem, int, Task> setAdjustment;
        private bool busy;

        public SliderItem(Slider slider, Func<SliderItem, int, Task> setAdjustment)
        {
            Slider = slider;
            this.setAdjustment = setAdjustment;
            IncreaseCommand = new RelayCommand(async () => await SetAsync(Slider.Adj + Slider.Stp), () => !Busy && Slider.Adj + Slider.Stp <= UpperBound);
            DecreaseCommand = new RelayCommand(async () => await SetAsync(Slider.Adj - Slider.Stp), () => !Busy && Slider.Adj - Slider.Stp >= LowerBound);
            ResetCommand = new RelayCommand(async () => await SetAsync(0), () => !Busy && Slider.Adj != 0);
        }

        public Slider Slider { get; }

        public string Title => Slider.Name;

        public int RangeMin => Slider.Min;

        public int RangeMax => Slider.Max;

        public int LowOffset => Slider.Low;

        public int HighOffset => Slider.Hig;

        public int Step => Slider.Stp;

        public int ActualMarkerOffset => Slider.Act;

        public int AdjustedMarkerOffset => Slider.Adj;

        public string MinLabel => Slider.MinLabel;

        public string MaxLabel => Slider.MaxLabel;

        public string Code => Slider.Code;

        public bool IsOutOfBounds => Slider.Adj < LowerBound || Slider.Adj > UpperBound;

        public bool Busy
        {
            get { return busy; }
            private set
            {
                Set(ref busy, value);
                IncreaseCommand.RaiseCanExecuteChanged();
                DecreaseCommand.RaiseCanExecuteChanged();
                ResetCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand IncreaseCommand { get; }

        public RelayCommand DecreaseCommand { get; }

        public RelayCommand ResetCommand { get; }

        private int LowerBound => Math.Max(Slider.Low, Slider.Min - Slider.Act);

        private int UpperBound => Math.Min(Slider.Hig, Slider.Max - Slider.Act);

        /// <summary>
        /// Sends the adjustment; the slider then holds what the device reads back.
        /// </summary>
        private async Task SetAsync(int value)
        {
            Busy = true;
            await setAdjustment(this, value);
            RaisePropertyChanged(nameof(AdjustedMarkerOffset));
            RaisePropertyChanged(nameof(IsOutOfBounds));
            Busy = false;
        }
    }
}
