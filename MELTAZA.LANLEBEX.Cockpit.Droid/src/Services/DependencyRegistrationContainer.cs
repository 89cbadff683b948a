using System;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Core;

namespace MELTAZA.LANLEBEX.Cockpit.Droid.Services
{
    /// <summary>
    /// The libraries' container (<see cref="DIProvider"/>) over the app's SimpleIoc.Default, so
    /// that they resolve the platform services the app registers (e.g. the Bluetooth manager its
    /// trace).
    /// </summary>
    public class DependencyRegistrationContainer : IDependencyRegistrationContainer
    {
        public void Register<TInterface, TClass>()
            where TInterface : class
            where TClass : class, TInterface
        {
            SimpleIoc.Default.Register<TInterface, TClass>();
        }

        public void Register<TClass>() where TClass : class
        {
            SimpleIoc.Default.Register<TClass>();
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            SimpleIoc.Default.Register(factory);
        }

        public bool IsRegistered<TInterface>()
        {
            return SimpleIoc.Default.IsRegistered<TInterface>();
        }

        public TInterface Resolve<TInterface>() where TInterface : class
        {
            return SimpleIoc.Default.GetInstance<TInterface>();
        }
    }
}
