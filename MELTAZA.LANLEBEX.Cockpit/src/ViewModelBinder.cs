/*
 * Extension methods that tie a Xamarin.Forms bindable to a view model held in SimpleIoc. Binding
 * registers the type the first time, so later binds of that type share the cached instance, and
 * releasing unregisters it so the next bind gets a new one.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit
{
    public static class ViewModelBinder
    {
        public static TViewModel BindViewModel<TViewModel>(this BindableObject bindable)
            where TViewModel : ViewModelBase
        {
            if (!SimpleIoc.Default.IsRegistered<TViewModel>())
            {
                SimpleIoc.Default.Register<TViewModel>();
            }

            var viewModel = ServiceLocator.Current.GetInstance<TViewModel>();

            bindable.BindingContext = viewModel;
            return viewModel;
        }

        public static void ReleaseViewModel<TViewModel>(this BindableObject bindable)
            where TViewModel : ViewModelBase
        {
            SimpleIoc.Default.Unregister<TViewModel>();
        }

        /// <summary>
        /// Only resolves and does not register the type; in this file, only BindViewModel registers
        /// it.
        /// </summary>
        public static TViewModel GetViewModel<TViewModel>(this BindableObject bindable)
        {
            return ServiceLocator.Current.GetInstance<TViewModel>();
        }
    }
}
