using System;

namespace MELTAZA.LANLEBEX.Core
{
    /// <summary>
    /// The registration container an app hands to <see cref="DIProvider.Init"/>; the libraries
    /// resolve their platform services through it.
    /// </summary>
    public interface IDependencyRegistrationContainer
    {
        void Register<TInterface, TClass>()
            where TInterface : class
            where TClass : class, TInterface;

        void Register<TClass>() where TClass : class;

        void Register<TClass>(Func<TClass> factory) where TClass : class;

        bool IsRegistered<TInterface>();

        TInterface Resolve<TInterface>() where TInterface : class;
    }
}
