/*
 * Adapts MVVM Light's process-wide SimpleIoc.Default container to the
 * IDependencyRegistrationContainer interface. Every registration, check and lookup made through
 * this class goes to that one shared container and holds no state of its own. The constructor also
 * sets CommonServiceLocator's provider to the same container. Code that resolves through
 * ServiceLocator.Current, such as UserLoginPage, therefore sees these registrations once an
 * instance of this class has been constructed.
 */
using MELTAZA.LANLEBEX.Core;
using System;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using PELBEDOR.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace PELBEDOR
{
    public class DependencyRegistrationContainer : IDependencyRegistrationContainer
    {
        public DependencyRegistrationContainer()
        {
            // The provider lambda returns SimpleIoc.Default each time it is asked, so
            // ServiceLocator.Current and SimpleIoc.Default resolve from the same registrations.
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => GalaSoft.MvvmLight.Ioc.SimpleIoc.Default);
        }

        public void Register<TInterface, TClass>()
            where TInterface : class
            where TClass : class, TInterface
        {
            // Maps TInterface to TClass, so a later Resolve<TInterface> gets a TClass that the
            // container constructs.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<TInterface, TClass>();
        }

        public void Register<TClass>() where TClass : class
        {
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<TClass>();
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            // The container calls the factory to create the instance, instead of constructing
            // TClass itself.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register(factory);
        }

        public bool IsRegistered<TInterface>()
        {
            return GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.IsRegistered<TInterface>();
        }

        public TInterface Resolve<TInterface>() where TInterface : class
        {
            // Called without a key, GetInstance returns the container's default instance for the
            // type.
            return GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<TInterface>();
        }
    }

}
