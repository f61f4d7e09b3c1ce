using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace ValteNor.Toolkit
{
    public static class UIHelper
    {
        /// <summary>The nearest ancestor of type T in the visual tree, or null.</summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                T found = parent as T;
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Clicks the button as the user would, running its Click handlers and its command.</summary>
        public static void PerformClick(this Button button)
        {
            IInvokeProvider invoker = new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            if (invoker != null)
                invoker.Invoke();
        }

        /// <summary>The pack URI of a resource file in the assembly, e.g. "Resources/CommandLineHelp.txt".</summary>
        public static System.Uri GetFullPackUri(this Assembly assembly, string relativePath)
        {
            return new System.Uri("pack://application:,,,/" + assembly.GetName().Name + ";component/" + relativePath.TrimStart('/'), System.UriKind.Absolute);
        }
    }
}
