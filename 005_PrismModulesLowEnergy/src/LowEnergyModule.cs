using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Unity;
using System.Reflection;
using System.Windows;

namespace Prism.Modules.LowEnergy
{
    [Module(ModuleName = "LowEnergy")]
    public class LowEnergyModule : IModule
    {
        // A reference to the Dependency Injection container
        private readonly IUnityContainer m_Container;

        // The name under which the module injects the View into the region
        private readonly string m_ViewName = "LowEnergy";

        // Creates a new instance of the module with the specified container.
        public LowEnergyModule(IUnityContainer container)
        {
            m_Container = container;
        }

        // Initializes the module
        public void Initialize()
        {

            var regionManager = m_Container.Resolve<IRegionManager>();
            
            // Unity builds the view and supplies its IEventAggregator.
            LeView leview = m_Container.Resolve<LeView>();

            // The shell must already define a region named TopRegion. The view is added there
            // under the name LowEnergy.
            regionManager.Regions["TopRegion"].Add(leview, m_ViewName);
        }
    }
}
