/*
 * Code-behind for the level-walking content view; it only builds the controls declared in its
 * XAML.
 */
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.OptimizationOfLevelWalking
{
    public partial class OptimizationOfLevelWalkingPageView : VisibilityAwareContentView
    {
        public OptimizationOfLevelWalkingPageView()
        {
            InitializeComponent();
        }

    }
}
