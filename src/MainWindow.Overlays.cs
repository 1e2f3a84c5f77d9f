/*
 * Builds the window's code-made WPF overlays: the OBS waiting panel, the purchase modal and the
 * help modal. It also polls whether anything accepts TCP connections on localhost port 4455,
 * showing or hiding the waiting panel and re-sending the active preset when that changes. The
 * onboarding wizard's OBS re-check and its two timed measurements run here on DispatcherTimers, so
 * all UI updates stay on the dispatcher thread. Shared fields tie these pieces together:
 * isObsCurrentlyConnected holds the last probe result, isTunedActive and currentPresetIndex decide
 * what ApplyPresetToObs sends, and the calibration flags block a second run of the same
 * measurement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Net.Sockets;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        // --------------------------------------------------------------------
        // OBS Waiting Overlay UI Definition
        // --------------------------------------------------------------------
        private void BuildObsWaitingOverlay()
        {
            // The panel starts Visible, so it covers the window until CheckObsConnectionContinuous
            // sees the port accept a connection and collapses it. An alpha of 235 out of 255
            // leaves the content behind it faintly visible.
            obsWaitingOverlay = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(235, 11, 15, 25)), // Deep dark translucent overlay
                CornerRadius = new CornerRadius(24),
                Margin = new Thickness(4),
                Padding = new Thickness(24, 28, 24, 28),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.5),
                Visibility = Visibility.Visible,
                Effect = new DropShadowEffect
                {
                    BlurRadius = 30,
                    ShadowDepth = 8,
                    Direction = 270,
                    Color = Colors.Black,
                    Opacity = 0.8
                }
            };

            // Centred stack that receives, top to bottom, the icon badge, the title, the
            // description and the ticker. It becomes the overlay's only child at the end of the
            // method.
            StackPanel stack = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            // Status Icon
            Border icon = new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                BorderThickness = new Thickness(1.5),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 14),
                Effect = new DropShadowEffect { BlurRadius = 16, Color = Color.FromRgb(56, 189, 248), Opacity = 0.6, ShadowDepth = 0 }
            };
            // The "icon" is a short text label centred inside the rounded border above it, not an
            // image.
            TextBlock iconTxt = new TextBlock
            {
                Text = "OBS",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            icon.Child = iconTxt;
            stack.Children.Add(icon);

            TextBlock title = new TextBlock
            {
                Text = "OBS Studio Not Detected",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            stack.Children.Add(title);

            // The "\n" forces the break between the two sentences. TextWrapping breaks lines
            // further only when the panel is narrower than a line.
            TextBlock description = new TextBlock
            {
                Text = "Please launch OBS Studio on your PC.\nStreamTune will automatically activate the moment OBS opens.",
                FontSize = 10.5,
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)),
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 18),
                LineHeight = 16
            };
            stack.Children.Add(description);

            // Ticker
            Border tickerBox = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.0),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 8, 12, 8),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            // Horizontal row holding the status dot followed by the waiting text.
            StackPanel tickerStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // A corner radius of 4 on an 8 by 8 border draws a circle. Its amber is the same
            // colour PerformObsRecheck uses for the not-found state.
            Border pulseDot = new Border
            {
                Width = 8, Height = 8, CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            TextBlock tickerText = new TextBlock
            {
                Text = "Waiting for OBS Studio (Port 4455)...",
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                VerticalAlignment = VerticalAlignment.Center
            };
            tickerStack.Children.Add(pulseDot);
            tickerStack.Children.Add(tickerText);
            tickerBox.Child = tickerStack;
            stack.Children.Add(tickerBox);

            // The overlay is only built and assigned to its field here. Nothing in this method
            // adds it to a visible parent.
            obsWaitingOverlay.Child = stack;
        }

        /// <summary>
        /// Probes the port once and acts only when the result differs from the stored state, so
        /// repeated equal results cause no UI change and no repeated preset push. Each call can
        /// block its thread for up to 200 ms while it waits on the connect.
        /// </summary>
        private void CheckObsConnectionContinuous()
        {
            bool currentlyConnected = false;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // BeginConnect with a bounded WaitOne gives the probe a 200 ms limit. The
                    // blocking TcpClient constructor has no such limit.
                    var ar = client.BeginConnect("127.0.0.1", 4455, null, null);
                    bool wait = ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(200));
                    // A true wait only means the attempt finished, and a refused connection
                    // finishes too. client.Connected must also be true before the port counts as
                    // open.
                    if (wait && client.Connected)
                    {
                        // EndConnect completes the async call. Any exception from it or from
                        // BeginConnect lands in the empty catch and leaves currentlyConnected
                        // false.
                        client.EndConnect(ar);
                        currentlyConnected = true;
                    }
                }
            }
            catch { }

            // Example: the stored value is false and the probe returns true, so the overlay
            // collapses and, when tuning is active, the current preset is sent again. If the next
            // probe also returns true, nothing happens.
            if (currentlyConnected != isObsCurrentlyConnected)
            {
                isObsCurrentlyConnected = currentlyConnected;
                // Only the transition to connected pushes a preset. A transition to disconnected
                // just shows the waiting panel again.
                if (currentlyConnected)
                {
                    // The null checks let this run before BuildObsWaitingOverlay has created the
                    // panel.
                    if (obsWaitingOverlay != null) obsWaitingOverlay.Visibility = Visibility.Collapsed;
                    
                    // Re-apply the active preset when reconnected
                    if (isTunedActive) ApplyPresetToObs(currentPresetIndex);
                }
                else
                {
                    if (obsWaitingOverlay != null) obsWaitingOverlay.Visibility = Visibility.Visible;
                }
            }
        }

        // --------------------------------------------------------------------
        // Onboarding wizard: skip, OBS re-check and the two measurements
        // --------------------------------------------------------------------
        private void SkipCalibrationToDashboard()
        {
            // Skipping saves hasCompletedOnboarding as false, so the stored config records
            // onboarding as not completed even though the dashboard is now shown.
            hasCompletedOnboarding = false;
            SaveConfig();

            // Swaps the wizard layout for the dashboard layout. Nothing in this method resets the
            // measurement fields.
            onboardingLayout.Visibility = Visibility.Collapsed;
            mainDashboardLayout.Visibility = Visibility.Visible;

            UpdateCalibrateButtonState();
            
            // A preset is pushed to OBS only when tuning is already active. ApplyPresetToObs
            // itself handles OBS being absent.
            if (isTunedActive)
            {
                ApplyPresetToObs(currentPresetIndex);
            }
        }

        /// <summary>
        /// Shows a checking state, then after 400 ms tries one blocking connect to port 4455 on the
        /// UI thread. It reports the result in the wizard and restores the button 1.5 seconds
        /// later. The button stays disabled from the start until the reset timer re-enables it.
        /// </summary>
        private void PerformObsRecheck()
        {
            if (txtRecheckObs != null) txtRecheckObs.Text = " Checking...";
            if (btnRecheckObs != null) btnRecheckObs.IsEnabled = false;

            // The timer's tick runs later on the dispatcher, so the "Checking..." text and the
            // disabled button can render before the blocking connect holds the thread.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            timer.Tick += (s, e) =>
            {
                // Stopping first makes the timer one-shot. Without it the check would repeat every
                // 400 ms.
                timer.Stop();

                bool running = false;
                try
                {
                    // Success of the constructor is the whole test, and the client is disposed at
                    // once. A refused or failed connect throws and leaves running false. This is a
                    // plain TCP connect with no websocket handshake.
                    using (TcpClient client = new TcpClient("127.0.0.1", 4455)) { running = true; }
                }
                catch { }

                // Green status dot and "Connected!" on success, amber and "Not Found" otherwise.
                // The status line and dot keep their new values after the button label resets.
                if (running)
                {
                    if (wizardObsStatusTxt != null) wizardObsStatusTxt.Text = "OBS Studio Connected (Port 4455)";
                    if (wizardObsStatusDot != null) wizardObsStatusDot.Background = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    if (txtRecheckObs != null) txtRecheckObs.Text = " Connected!";
                }
                else
                {
                    if (wizardObsStatusTxt != null) wizardObsStatusTxt.Text = "OBS Studio Closed — Launch OBS";
                    if (wizardObsStatusDot != null) wizardObsStatusDot.Background = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                    if (txtRecheckObs != null) txtRecheckObs.Text = " Not Found";
                }

                // A second one-shot timer runs whatever the result: after 1.5 s it puts back the
                // "Re-Check" label and re-enables the button.
                DispatcherTimer resetTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
                resetTimer.Tick += (rs, re) =>
                {
                    resetTimer.Stop();
                    if (txtRecheckObs != null) txtRecheckObs.Text = "Re-Check";
                    if (btnRecheckObs != null) btnRecheckObs.IsEnabled = true;
                };
                resetTimer.Start();
            };
            timer.Start();
        }

        /// <summary>
        /// Runs a three-second silence capture of 30 ticks at 100 ms. Each tick advances the bar
        /// and the timer text, and the last tick reports silenceFloorSeen and unlocks the voice
        /// step. While isCalibratingSilence is set, a second call returns at once.
        /// </summary>
        private void StartSilenceMeasurement()
        {
            if (isCalibratingSilence) return;
            isCalibratingSilence = true;
            btnStartSilence.IsEnabled = false;
            btnStartSilence.Opacity = 0.5;

            silenceStatusTxt.Text = " Recording room silence... Keep quiet!";
            silenceStatusTxt.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248));

            // The floor starts at -60 dB for each run. The final message shows whatever value the
            // field holds when the thirtieth tick runs.
            silenceFloorSeen = -60f;
            // The lambda captures ticks, so each run has its own counter starting at zero. A new
            // timer object replaces silenceCalibTimer on every run.
            int ticks = 0;
            silenceCalibTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            silenceCalibTimer.Tick += (s, e) =>
            {
                ticks++;
                // Example: tick 15 sets the bar to 50 and the text to "1.5s / 3.0s". Tick 30 sets
                // 100 and "3.0s / 3.0s" and then finishes.
                silenceProgressBar.Value = ticks * 100.0 / 30;
                silenceTimerTxt.Text = $"{ticks / 10.0:0.0}s / 3.0s";
                if (ticks >= 30)
                {
                    silenceCalibTimer?.Stop();
                    isCalibratingSilence = false;
                    if (silenceStatusTxt != null)
                    {
                        silenceStatusTxt.Text = $" Silence Profile Recorded ({silenceFloorSeen:0.0} dB Floor)";
                        silenceStatusTxt.Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    }
                    btnStartSilence.IsEnabled = true;
                    btnStartSilence.Opacity = 1;
                    // The Next button is enabled only here, after a full 30-tick run.
                    btnNextToVoice.IsEnabled = true;
                    btnNextToVoice.Opacity = 1;
                }
            };
            silenceCalibTimer.Start();
        }

        /// <summary>
        /// Same pattern as the silence step, but 50 ticks make it five seconds. voiceMaxPeakSeen
        /// starts at -60 dB, and the finish button unlocks on the last tick. isCalibratingVoice
        /// blocks overlapping runs.
        /// </summary>
        private void StartVoiceMeasurement()
        {
            if (isCalibratingVoice) return;
            isCalibratingVoice = true;
            voiceMaxPeakSeen = -60f;

            btnStartVoice.IsEnabled = false;
            btnStartVoice.Opacity = 0.5;

            voiceStatusTxt.Text = " Recording speech... Speak naturally now!";
            voiceStatusTxt.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));

            int ticks = 0;
            voiceCalibTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            voiceCalibTimer.Tick += (s, e) =>
            {
                ticks++;
                // Example: tick 25 gives a bar value of 50 and the text "2.5s / 5.0s". Tick 50
                // reaches 100 and ends the run.
                voiceProgressBar.Value = ticks * 100.0 / 50;
                voiceTimerTxt.Text = $"{ticks / 10.0:0.0}s / 5.0s";
                if (ticks >= 50)
                {
                    voiceCalibTimer?.Stop();
                    isCalibratingVoice = false;
                    if (voiceStatusTxt != null)
                    {
                        voiceStatusTxt.Text = $" Voice Baseline Recorded (Peaking near {voiceMaxPeakSeen:0.0} dB)";
                        voiceStatusTxt.Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    }
                    btnStartVoice.IsEnabled = true;
                    btnStartVoice.Opacity = 1;
                    // The finish button is enabled only after a complete voice run.
                    btnFinishCalib.IsEnabled = true;
                    btnFinishCalib.Opacity = 1;
                }
            };
            voiceCalibTimer.Start();
        }

        // --------------------------------------------------------------------
        // Purchase & Help Modals
        // --------------------------------------------------------------------
        private void BuildPurchaseModal()
        {
            // The modal starts Collapsed. In this file only the Activate and continue-trial
            // handlers change its visibility, and both collapse it.
            modalPurchaseOverlay = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(245, 11, 15, 25)),
                CornerRadius = new CornerRadius(24),
                Margin = new Thickness(8),
                Padding = new Thickness(22, 18, 22, 18),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.5),
                Visibility = Visibility.Collapsed,
                Effect = new DropShadowEffect
                {
                    BlurRadius = 30,
                    ShadowDepth = 8,
                    Direction = 270,
                    Color = Colors.Black,
                    Opacity = 0.8
                }
            };

            StackPanel stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

            TextBlock heading = new TextBlock
            {
                Text = "Unlock StreamTune Lifetime Pro",
                FontSize = 17,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            stack.Children.Add(heading);

            // The third LinearGradientBrush argument is the gradient angle in degrees, here
            // running amber to darker amber at 45.
            Border badge = new Border
            {
                Background = new LinearGradientBrush(Color.FromRgb(245, 158, 11), Color.FromRgb(217, 119, 6), 45),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10, 4, 10, 4),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 6, 0, 12)
            };
            TextBlock badgeTxt = new TextBlock { Text = "$4.99 USD One-Time • Lifetime Access (Regular $9.99)", FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
            badge.Child = badgeTxt;
            stack.Children.Add(badge);

            StackPanel featureList = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            featureList.Children.Add(CreateModalCheckRow("Unlimited Lifetime Microphone Tuning in OBS Studio"));
            featureList.Children.Add(CreateModalCheckRow("3-Stage Auto-Ducking on Games & Spotify Music"));
            featureList.Children.Add(CreateModalCheckRow("5 Studio Broadcast Presets & 1-Click Auto-EQ"));
            featureList.Children.Add(CreateModalCheckRow("2 PC Seats per License with Self-Service Migration"));
            featureList.Children.Add(CreateModalCheckRow("72-Hour Instant Money-Back Guarantee"));
            stack.Children.Add(featureList);

            // A Border acts as the button, so it reacts to MouseDown because Border has no Click
            // event.
            Border btnCheckout = new Border
            {
                Height = 42,
                CornerRadius = new CornerRadius(12),
                Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45),
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 12)
            };
            TextBlock checkBtnTxt = new TextBlock { Text = " Unlock Lifetime for $4.99", FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            btnCheckout.Child = checkBtnTxt;
            btnCheckout.MouseDown += (s, e) =>
            {
                // UseShellExecute true hands the checkout address to the shell, which opens it in
                // the default browser. Any failure to launch is swallowed without a message.
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://buy.stripe.com/PAYMENT_LINK_ID") { UseShellExecute = true }); } catch { }
            };
            stack.Children.Add(btnCheckout);

            // Three columns: the key box takes the remaining width, then an empty 8 px gap column,
            // then the 70 px Activate button.
            Grid gridKey = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            gridKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Pixel) });
            gridKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Pixel) });

            // The box is prefilled with the "ST1-" prefix, and the user types the rest after it.
            TextBox keyBox = new TextBox
            {
                Height = 32,
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.0),
                FontSize = 11,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(6, 0, 6, 0),
                Text = "ST1-"
            };
            Grid.SetColumn(keyBox, 0);
            gridKey.Children.Add(keyBox);

            Border btnActivate = new Border
            {
                Height = 32,
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            TextBlock activeBtnTxt = new TextBlock { Text = "Activate", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            btnActivate.Child = activeBtnTxt;
            btnActivate.MouseDown += (s, e) =>
            {
                // The only acceptance test is length after trimming. Example: the prefill "ST1-"
                // alone is 4 characters and shows the warning, while "ST1-ABCD" is 8 and is
                // accepted. Acceptance sets the unlock flag, stores the key, saves the config,
                // refreshes the badge and hides the modal.
                string k = keyBox.Text.Trim();
                if (k.Length >= 8)
                {
                    isLifetimeUnlocked = true;
                    licenseKey = k;
                    SaveConfig();
                    UpdateTrialStatusBadge();
                    if (modalPurchaseOverlay != null) modalPurchaseOverlay.Visibility = Visibility.Collapsed;
                    MessageBox.Show("StreamTune Lifetime Pro Activated Successfully.", "License Activated", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else MessageBox.Show("Please enter a valid ST1- license key.", "Invalid Key", MessageBoxButton.OK, MessageBoxImage.Warning);
            };
            Grid.SetColumn(btnActivate, 2);
            gridKey.Children.Add(btnActivate);
            stack.Children.Add(gridKey);

            // The continue link only collapses the modal and changes no license or trial state.
            TextBlock closeTxt = new TextBlock { Text = "Continue Testing Free Trial ➔", FontSize = 10.5, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), HorizontalAlignment = HorizontalAlignment.Center, Cursor = System.Windows.Input.Cursors.Hand };
            closeTxt.MouseDown += (s, e) => { if (modalPurchaseOverlay != null) modalPurchaseOverlay.Visibility = Visibility.Collapsed; };
            stack.Children.Add(closeTxt);

            modalPurchaseOverlay.Child = stack;
        }

        /// <summary>
        /// Builds the help modal, collapsed at first, with a heading row, five explanation cards
        /// and a close button inside a scroll viewer. The ✕ and the "Got It" button both only
        /// collapse it.
        /// </summary>
        private void BuildHelpModal()
        {
            modalHelpOverlay = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(248, 11, 15, 25)),
                CornerRadius = new CornerRadius(24),
                Margin = new Thickness(6),
                Padding = new Thickness(18, 16, 18, 16),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.5),
                Visibility = Visibility.Collapsed,
                Effect = new DropShadowEffect
                {
                    BlurRadius = 30,
                    ShadowDepth = 8,
                    Direction = 270,
                    Color = Colors.Black,
                    Opacity = 0.85
                }
            };

            // With Auto, the scrollbar appears only when the stack of cards is taller than the
            // modal.
            ScrollViewer scroller = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            StackPanel stack = new StackPanel { VerticalAlignment = VerticalAlignment.Top };

            // The grid has no column definitions, so the heading and the ✕ share one cell. Right
            // alignment keeps the ✕ at the far edge.
            Grid gridHeading = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            TextBlock heading = new TextBlock { Text = "Quick Feature Guide", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
            TextBlock closeX = new TextBlock { Text = "✕", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), HorizontalAlignment = HorizontalAlignment.Right, Cursor = System.Windows.Input.Cursors.Hand };
            closeX.MouseDown += (s, e) => { if (modalHelpOverlay != null) modalHelpOverlay.Visibility = Visibility.Collapsed; };
            gridHeading.Children.Add(heading);
            gridHeading.Children.Add(closeX);
            stack.Children.Add(gridHeading);

            TextBlock desc = new TextBlock { Text = "Here is what each control does in simple everyday language:", FontSize = 10, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), Margin = new Thickness(0, 0, 0, 12) };
            stack.Children.Add(desc);

            stack.Children.Add(CreateHelpCard("Voice Warmth & Tone (EQ)", "Makes your voice sound deep, full, and rich like a podcast host — stops thin, tinny microphone sound."));
            stack.Children.Add(CreateHelpCard("Noise Defense (Gate & RNNoise)", "Silences your mic when you are not speaking so viewers do not hear room fans, AC hum, or keyboard clicks."));
            stack.Children.Add(CreateHelpCard("Auto-Duck (Game Volume Dip)", "Automatically lowers your game sound and Spotify music the moment you speak so you are never drowned out."));
            stack.Children.Add(CreateHelpCard("Hard Limiter (Safety Net)", "Stops your audio from crackling, distorting, or hurting viewers' ears when you scream, shout, or laugh loud."));
            stack.Children.Add(CreateHelpCard("5 Calibrated Presets", "1-click voice styles: Radio (warm FM body), Gaming (cuts through loud games), Chill (natural chatting), Cinema (deep movie voice), Comms (esports clarity)."));

            Border btnCloseGuide = new Border
            {
                Height = 36,
                CornerRadius = new CornerRadius(10),
                Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45),
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(0, 12, 0, 0)
            };
            TextBlock closeBtnTxt = new TextBlock { Text = "Got It ➔", FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            btnCloseGuide.Child = closeBtnTxt;
            btnCloseGuide.MouseDown += (s, e) => { if (modalHelpOverlay != null) modalHelpOverlay.Visibility = Visibility.Collapsed; };
            stack.Children.Add(btnCloseGuide);

            scroller.Content = stack;
            modalHelpOverlay.Child = scroller;
        }

        /// <summary>
        /// Builds one card: a bold blue heading over wrapped explanation text. The card is returned
        /// unattached, and the caller adds it to its own stack.
        /// </summary>
        private Border CreateHelpCard(string heading, string explanation)
        {
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.0),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 8)
            };

            StackPanel sp = new StackPanel();
            TextBlock h = new TextBlock { Text = heading, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)), Margin = new Thickness(0, 0, 0, 3) };
            TextBlock e = new TextBlock { Text = explanation, FontSize = 9.5, Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240)), TextWrapping = TextWrapping.Wrap, LineHeight = 14 };
            sp.Children.Add(h);
            sp.Children.Add(e);
            card.Child = sp;

            return card;
        }
    }
}
