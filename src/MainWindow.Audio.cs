/*
 * Feeds the live microphone level to the dashboard meter, the wizard's voice detector and the two
 * calibration phases. The default capture device is read with WASAPI, and every 25 ms of samples
 * (40 levels a second) gives one peak level in dBFS, floored at -60, which is shown on the UI
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Media;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        // A level at or above this counts as speech for the wizard's voice detector.
        private const float SpeechLevelDb = -40f;

        private WasapiCapture micCapture;

        private void StartMicCapture()
        {
            try
            {
                MMDevice mic = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                wizardMicNameTxt.Text = mic.FriendlyName;
                micCapture = new WasapiCapture(mic, false, 25);

                // WASAPI's shared-mode format is 32-bit float; 16-bit PCM is read as well.
                WaveFormat format = micCapture.WaveFormat;
                int bytesPerSample = format.BitsPerSample / 8;
                int samplesPerLevel = format.SampleRate * format.Channels / 40;
                int counted = 0;
                float peak = 0;
                micCapture.DataAvailable += (s, e) =>
                {
                    for (int i = 0; i + bytesPerSample <= e.BytesRecorded; i += bytesPerSample)
                    {
                        float sample = bytesPerSample == 4 ? BitConverter.ToSingle(e.Buffer, i) : BitConverter.ToInt16(e.Buffer, i) / 32768f;
                        peak = Math.Max(peak, Math.Abs(sample));
                        if (++counted < samplesPerLevel) continue;

                        float db = (float)Math.Clamp(20 * Math.Log10(peak), -60, 0);
                        Dispatcher.BeginInvoke(new Action(() => ShowMicLevel(db)));
                        counted = 0;
                        peak = 0;
                    }
                };
                micCapture.StartRecording();
            }
            catch
            {
                wizardMicNameTxt.Text = "No microphone available";
            }
        }

        private void StopMicCapture()
        {
            micCapture?.StopRecording();
        }

        /// <summary>
        /// Both bars are filled to the level's share of their track from -60 to 0 dB, and the
        /// meter's thumb stays centred on the fill's end. While a calibration phase records, the
        /// loudest level is kept as the noise floor or the voice peak.
        /// </summary>
        private void ShowMicLevel(float db)
        {
            double share = (db + 60) / 60;
            meterDbValText.Text = $"{db:0.0} dBFS";
            liveMeterGradFill.Width = ((FrameworkElement)liveMeterGradFill.Parent).ActualWidth * share;
            liveMeterThumb.Margin = new Thickness(liveMeterGradFill.Width - 6, -2, 0, 0);
            wizardLiveVoiceFill.Width = ((FrameworkElement)wizardLiveVoiceFill.Parent).ActualWidth * share;

            if (db >= SpeechLevelDb)
            {
                wizardLiveVoiceTxt.Text = "Voice Detected ✓";
                wizardLiveVoiceTxt.Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129));
            }
            if (isCalibratingSilence) silenceFloorSeen = Math.Max(silenceFloorSeen, db);
            if (isCalibratingVoice) voiceMaxPeakSeen = Math.Max(voiceMaxPeakSeen, db);
        }
    }
}
