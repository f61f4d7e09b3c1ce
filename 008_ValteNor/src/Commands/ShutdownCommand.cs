/*
 * Provides an app command that shuts down the current WPF application when executed.
 */
using System.Windows;
using ValteNor.Infrastructure;

namespace ValteNor.Commands
{
    internal sealed class ShutdownCommand : IAppCommand
    {
        public void Execute()
        {
            Application.Current.Shutdown();
        }
    }
}
