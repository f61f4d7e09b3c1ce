/*
 * When the module system initializes this Prism module, it resolves the region manager and a
 * MainView from the Unity container and adds the view to TopRegion under the name WorkspaceB.
 * Unity supplies MainView's IEventAggregator argument.
 */
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Win7UI.Infrastructure;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Events;
using CommApiInterop;


namespace Win7UI.Modules.Operation
{
    [Module(ModuleName = "WorkspaceB")]
    public class WorkspaceBModule : IModule
    {
        private readonly IUnityContainer m_Container;
        private readonly string m_WorkspaceBName = "WorkspaceB";

        public WorkspaceBModule(IUnityContainer container)
        {
            m_Container = container;
        }

        ~WorkspaceBModule()
        {}

        #region IModule Members

        public void Initialize()
        {
            Logging.Info("Initialize Operation module.");

            IRegionManager regionManager = m_Container.Resolve<IRegionManager>();
            // Unless MainView is registered otherwise, Unity builds a new instance on each Resolve
            // call.
            MainView view = m_Container.Resolve<MainView>();

            // The Regions indexer throws if the shell defines no region named TopRegion.
            regionManager.Regions["TopRegion"].Add(view, m_WorkspaceBName);

            Logging.Info("Operation Module Initialized.");
        }

        #endregion

    }
}
