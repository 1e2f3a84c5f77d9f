/*
 * Talks to the feedback and update service at serviceUrl (a setting in config.json): sends the
 * feedback form, checks once at start for a newer version to show the Update Ready pill, and
 * downloads and starts that update when the pill is clicked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every request in this file; the 15-second limit covers the whole call, so an
        /// installer download that takes longer fails and shows Update Failed.
        /// </summary>
        private static readonly HttpClient serviceClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// Read from the assembly, which gives all four parts, and used both in the feedback body
        /// and in the update comparison.
        /// </summary>
        private static readonly Version appVersion = typeof(MainWindow).Assembly.GetName().Version;
        /// <summary>
        /// Both fields are set only by CheckForUpdateAsync, just before the pill is shown, and are
        /// read by PromptAndApplyUpdate; until then they stay null.
        /// </summary>
        private Version updateVersion;
        private string updateDownloadUrl;

        private async Task SubmitFeedbackAsync()
        {
            string comment = feedbackCommentBox.Text.Trim();
            // Trim makes a whitespace-only comment count as empty; the email may be left blank and
            // is then sent as an empty string.
            if (comment.Length == 0)
            {
                MessageBox.Show("Please describe your feedback or the bug before sending.", "Feedback Required", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            JsonObject feedback = new JsonObject
            {
                ["rating"] = feedbackRating,
                ["comment"] = comment,
                ["email"] = feedbackEmailBox.Text.Trim(),
                ["version"] = appVersion.ToString()
            };
            // A refused connection, the timeout or a non-success status from
            // EnsureSuccessStatusCode all land in the catch, which returns before the form is
            // cleared so the same text can be sent again.
            try
            {
                using (StringContent body = new StringContent(feedback.ToJsonString(), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await serviceClient.PostAsync(serviceUrl + "/feedback", body))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
            catch
            {
                MessageBox.Show("Your feedback could not be sent. Please check your connection and try again.", "Feedback Not Sent", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("Thank you! Your feedback was sent.", "Feedback Sent", MessageBoxButton.OK, MessageBoxImage.Information);
            feedbackCommentBox.Text = "";
            feedbackEmailBox.Text = "";
            SetRating(5);
            modalFeedbackOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The service answers with a version and a download URL; only a version newer than this
        /// program's own shows the pill. Any failure leaves the pill hidden.
        /// </summary>
        private async void CheckForUpdateAsync()
        {
            try
            {
                // A reply without a version gives a null string, so Version.Parse throws and the
                // empty catch keeps the pill hidden; no exception escapes this async void method.
                JsonNode update = JsonNode.Parse(await serviceClient.GetStringAsync(serviceUrl + "/update"));
                Version offered = Version.Parse((string)update["version"]);
                if (offered <= appVersion) return;

                updateVersion = offered;
                updateDownloadUrl = (string)update["url"];
                updatePillText.Text = $" Update Ready (v{offered})";
                updatePillBdr.Visibility = Visibility.Visible;
            }
            catch { }
        }

        private async void PromptAndApplyUpdate()
        {
            MessageBoxResult answer = MessageBox.Show($"StreamTune v{updateVersion} is ready. Download and install it now?\nStreamTune will close and remove its filters from OBS Studio.", "Update Ready", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (answer != MessageBoxResult.Yes) return;

            try
            {
                // An offered 1.3 gives StreamTune-1.3.exe in the temp folder; a file already there
                // under that name is overwritten.
                string installer = Path.Combine(Path.GetTempPath(), $"StreamTune-{updateVersion}.exe");
                File.WriteAllBytes(installer, await serviceClient.GetByteArrayAsync(updateDownloadUrl));
                Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("The update could not be downloaded or started. StreamTune will keep running.", "Update Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Reached only after the installer has started; any failure above returns first and
            // leaves the program running.
            ExitStreamTune();
        }
    }
}
