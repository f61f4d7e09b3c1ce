/*
 * Connects an AudioClient to the rest of the app: audio events from the client are forwarded
 * unchanged to the tray IPC service, and audio commands are logged and passed to the client.
 */
using System;
using CommApiInterop;
using CommApiInterop.TelriRio;
using ValteNor.Infrastructure;

namespace ValteNor.Services
{
	public class AudioService : IAudioService
	{
		private readonly AudioClient audioClient;

		public AudioService()
		{
			audioClient = new AudioClient();
            audioClient.OnAudioEvent += new OnAudioEventDelegate(OnCommApiNotify);
		}

        private void OnCommApiNotify(IntPtr data, uint dataSize)
        {
            // Looked up on each event, so ITrayIpcService must be registered in the ServiceLocator
            // by then; Bootstrapper registers it before creating this service.
            ITrayIpcService trayAgent = Infrastructure.ServiceLocator.GetInstance<ITrayIpcService>();

            try
            {
                Logging.Info("Invoke AudioService::OnCommApiNotify(), receive audio event.");
                trayAgent.FireEvent(AudioClient.AUDIO_GUID, 1u, data, dataSize);
            }
            catch (Exception ex)
            {
                Infrastructure.Logging.Warn("Error happened in AudioService.OnCommandApiNotify with {0}.", ex.Message);
            }

        }
 
		public void ProcessAudioCommand(AudioCmd cmd)
		{
			try
			{
				// Address bytes are logged from index 5 down to 0, in decimal; for example,
				// rgBytes {1,2,3,4,5,6} prints as 6:5:4:3:2:1.
				Logging.Info("Invoke AudioService::ProcessAudioCommand(), the parameter is cmd.flag = {0}, cmd.operation = {1}, cmd.audioId = {2}, \n cmd.addr = {3}:{4}:{5}:{6}:{7}:{8}", cmd.flag, cmd.operation, cmd.audioId, cmd.addr.rgBytes[5], cmd.addr.rgBytes[4], cmd.addr.rgBytes[3], cmd.addr.rgBytes[2], cmd.addr.rgBytes[1], cmd.addr.rgBytes[0]);
				audioClient.SendAudioCommand(cmd);
			}
			catch (Exception ex)
			{
				// Send failures are logged and swallowed, so the caller gets no error.
				Logging.Warn("Error happened in AudioService.ProcessAudioCommand with {0}.", ex.Message);
			}
		}
	}
}
