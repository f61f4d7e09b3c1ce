/*
 * Shows the command-line help text in a message box: it resolves Resources/CommandLineHelp.txt in
 * the executing assembly to a URI through GetFullPackUri, opens it with
 * Application.GetResourceStream, and reads the whole stream as text for MessageBox.Show.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using ValteNor.Infrastructure;
using ValteNor.Toolkit;

namespace ValteNor.Commands
{
    internal sealed class DisplayHelpMessageCommand : IAppCommand
    {
        public void Execute()
        {
            //extract resource file to stream
            Assembly assembly = Assembly.GetExecutingAssembly();
            var uri = assembly.GetFullPackUri("Resources/CommandLineHelp.txt");
            var info = Application.GetResourceStream(uri);
            using (StreamReader streamReader = new StreamReader(info.Stream))
            {
                var commandLine = streamReader.ReadToEnd();
                MessageBox.Show(commandLine);
            }
            info.Stream.Dispose();
        }
    }
}
