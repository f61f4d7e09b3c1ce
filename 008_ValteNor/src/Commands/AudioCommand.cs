/*
 * Wraps an AudioCmd so it can run as an app command; Execute looks up the audio service when
 * called and passes it the stored command.
 */
using ValteNor.Infrastructure;
using CommApiInterop;
using ValteNor.Services;

namespace ValteNor.Commands
{
    internal sealed class AudioCommand : IAppCommand
    {
        private AudioCmd _audioCmd;

        public AudioCommand(AudioCmd cmd)
        {
            _audioCmd = cmd;
        }

        public void Execute()
        {
            var service = ServiceLocator.GetInstance<IAudioService>();
            service.ProcessAudioCommand(_audioCmd);
        }
    }
}
