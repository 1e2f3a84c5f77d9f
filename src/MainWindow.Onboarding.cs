/*
 * Builds a five-card onboarding wizard in code and restyles the dashboard's calibrate button
 * according to whether onboarding has finished. BuildOnboardingView creates every card up front
 * and keeps the controls that later steps must update in fields. It leaves only the first card
 * visible. Each card's buttons pass control to other methods of the window: rechecking the
 * connection, changing steps, skipping to the dashboard, and running the silence and voice
 * measurements. The last card sets the completion flag, saves it, and swaps the onboarding layout
 * for the dashboard. It then calls UpdateCalibrateButtonState, which reads that same flag to
 * choose the button's look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The whole wizard is built here rather than in markup. The fields assigned below are the
        /// only links the rest of the window has to these controls, so renaming or dropping one
        /// breaks whichever handler updates it. Run this before any step change or measurement is
        /// triggered.
        /// </summary>
        private void BuildOnboardingView()
        {
            // Top alignment pins the stack to the top of its container, so collapsing and showing
            // cards of different heights changes only how far the content reaches downward.
            onboardingLayout = new StackPanel 
            { 
                Margin = new Thickness(0, 8, 0, 0), 
                VerticalAlignment = VerticalAlignment.Top 
            };

            // Title Header
            var titleStack = new StackPanel 
            { 
                Margin = new Thickness(0, 4, 0, 14), 
                HorizontalAlignment = HorizontalAlignment.Center 
            };
            var mainTitle = new TextBlock 
            { 
                Text = "Acoustic Voice Calibration", 
                FontSize = 17, 
                FontWeight = FontWeights.Bold, 
                Foreground = Brushes.White, 
                HorizontalAlignment = HorizontalAlignment.Center 
            };
            var subTitle = new TextBlock 
            { 
                Text = "2-Phase Guided Microphone Calibration", 
                FontSize = 11, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 2, 0, 0)
            };
            // Title and subtitle share one centered stack, so the stack's 14 px bottom margin
            // spaces the whole header from the first card as one unit.
            titleStack.Children.Add(mainTitle);
            titleStack.Children.Add(subTitle);
            onboardingLayout.Children.Add(titleStack);

            // -------------------------------------------------------------
            // WIZARD STEP 1: OBS CONNECTION STATUS
            // -------------------------------------------------------------
            wizardStep1Panel = CreateCrispCard();
            // Each card follows the same shape: a title from CreateWizardCardTitle, one or more
            // dark inset boxes, a hint line, then a three-column button row.
            var stack1 = new StackPanel();
            stack1.Children.Add(CreateWizardCardTitle("Step 1 of 4: OBS Studio Connection"));

            var statusBox = new Border 
            { 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                CornerRadius = new CornerRadius(10), 
                Padding = new Thickness(12, 10, 12, 10), 
                Margin = new Thickness(0, 8, 0, 12) 
            };
            var statusInner = new StackPanel 
            { 
                Orientation = Orientation.Horizontal, 
                VerticalAlignment = VerticalAlignment.Center 
            };
            // The dot is stored in a field alongside wizardObsStatusTxt so the connection check
            // can recolor it and replace the text; the green fill and the connected message set
            // here are only the starting look.
            wizardObsStatusDot = new Border 
            { 
                Width = 10, 
                Height = 10, 
                CornerRadius = new CornerRadius(5), 
                Background = new SolidColorBrush(Color.FromRgb(16, 185, 129)), 
                Margin = new Thickness(0, 0, 10, 0), 
                VerticalAlignment = VerticalAlignment.Center 
            };
            wizardObsStatusTxt = new TextBlock 
            { 
                Text = "OBS Studio Connected (Port 4455)", 
                FontSize = 11.5, 
                FontWeight = FontWeights.SemiBold, 
                Foreground = Brushes.White, 
                VerticalAlignment = VerticalAlignment.Center 
            };
            statusInner.Children.Add(wizardObsStatusDot);
            statusInner.Children.Add(wizardObsStatusTxt);
            statusBox.Child = statusInner;
            stack1.Children.Add(statusBox);

            var s1TextDesc = new TextBlock 
            { 
                Text = "Please ensure OBS Studio is running. If games run as Administrator, launch OBS as Administrator as well.", 
                FontSize = 9.5, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                TextWrapping = TextWrapping.Wrap, 
                Margin = new Thickness(0, 0, 0, 14) 
            };
            stack1.Children.Add(s1TextDesc);

            var s1BtnGrid = new Grid();
            // Columns are one share, a fixed 10 px gap and 1.4 shares, so the right-hand button is
            // wider. In a 300 px row, 290 px remains after the gap; divided by 2.4 shares, that
            // gives about 121 px on the left and 169 px on the right.
            s1BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            s1BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            s1BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });

            btnRecheckObs = new Border 
            { 
                Height = 38, 
                CornerRadius = new CornerRadius(10), 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                Cursor = Cursors.Hand 
            };
            txtRecheckObs = new TextBlock 
            { 
                Text = "Re-Check", 
                FontSize = 11, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)), 
                HorizontalAlignment = HorizontalAlignment.Center, 
                VerticalAlignment = VerticalAlignment.Center 
            };
            btnRecheckObs.Child = txtRecheckObs;
            // Border has no Click event, so the recheck is wired to MouseDown. That event fires as
            // soon as any mouse button is pressed, not on release.
            btnRecheckObs.MouseDown += (s, e) => PerformObsRecheck();
            Grid.SetColumn(btnRecheckObs, 0);
            s1BtnGrid.Children.Add(btnRecheckObs);

            // CreateWizardActionBtn takes the action as a delegate. In this file its bool argument
            // is true for the forward or record buttons and false for skip buttons and the
            // initially locked next buttons.
            var btnNextMic = CreateWizardActionBtn("Next: Mic Check ➔", true, () => GoToWizardStep(2));
            Grid.SetColumn(btnNextMic, 2);
            s1BtnGrid.Children.Add(btnNextMic);
            stack1.Children.Add(s1BtnGrid);

            var s1SkipTxt = new TextBlock 
            { 
                Text = "Skip for now (use default profiles) ➔", 
                FontSize = 10, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                HorizontalAlignment = HorizontalAlignment.Center, 
                Cursor = Cursors.Hand, 
                Margin = new Thickness(0, 10, 0, 0) 
            };
            // Leaves the wizard without passing through the measurement steps. Whatever flag or
            // config changes that path makes are up to SkipCalibrationToDashboard, not the
            // completion code in the last card.
            s1SkipTxt.MouseDown += (s, e) => SkipCalibrationToDashboard();
            stack1.Children.Add(s1SkipTxt);

            // Each card is attached to onboardingLayout in step order. With only one card visible
            // at a time, that order matters only to how the code reads.
            wizardStep1Panel.Child = stack1;
            onboardingLayout.Children.Add(wizardStep1Panel);

            // -------------------------------------------------------------
            // WIZARD STEP 2: LIVE MICROPHONE VOICE CHECK
            // -------------------------------------------------------------
            wizardStep2Panel = CreateCrispCard();
            // Cards 2 to 5 start collapsed, so they take no layout space. Only card 1 shows until
            // a GoToWizardStep call is made from one of the buttons.
            wizardStep2Panel.Visibility = Visibility.Collapsed;
            var stack2 = new StackPanel();
            stack2.Children.Add(CreateWizardCardTitle("Step 2 of 4: Live Microphone Check"));

            var micBox = new Border 
            { 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                CornerRadius = new CornerRadius(10), 
                Padding = new Thickness(12, 10, 12, 10), 
                Margin = new Thickness(0, 8, 0, 10) 
            };
            var micInner = new StackPanel();
            // Kept in a field so code that finds the recording device can replace the displayed
            // name. The text assigned here is only the initial value.
            wizardMicNameTxt = new TextBlock 
            { 
                Text = "Microphone (HyperX Quadcast)", 
                FontSize = 12, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)) 
            };
            var micDescTxt = new TextBlock 
            { 
                Text = "Default Windows recording endpoint detected", 
                FontSize = 9.5, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                Margin = new Thickness(0, 2, 0, 0) 
            };
            micInner.Children.Add(wizardMicNameTxt);
            micInner.Children.Add(micDescTxt);
            micBox.Child = micInner;
            stack2.Children.Add(micBox);

            var voiceVizBox = new Border 
            { 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                CornerRadius = new CornerRadius(10), 
                Padding = new Thickness(12, 8, 12, 8), 
                Margin = new Thickness(0, 0, 0, 12) 
            };
            var voiceVizInner = new StackPanel();
            var vizHeaderGrid = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            var vizLbl = new TextBlock 
            { 
                Text = "VOICE SIGNAL DETECTOR", 
                FontSize = 9.5, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)) 
            };
            // Stored in a field so the live voice detector can replace this waiting message once
            // speech is picked up.
            wizardLiveVoiceTxt = new TextBlock 
            { 
                Text = "Waiting for speech...", 
                FontSize = 9.5, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11)), 
                HorizontalAlignment = HorizontalAlignment.Right 
            };
            // The header grid has a single cell, so both text blocks overlap there. Left and right
            // alignment pushes them to opposite edges instead of stacking them.
            vizHeaderGrid.Children.Add(vizLbl);
            vizHeaderGrid.Children.Add(wizardLiveVoiceTxt);
            voiceVizInner.Children.Add(vizHeaderGrid);

            // ClipToBounds keeps the growing fill inside the 6 px track, so the bar never spills
            // past the track's edge however wide it is set.
            var vizBarBg = new Border 
            { 
                Height = 6, 
                CornerRadius = new CornerRadius(3), 
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)), 
                ClipToBounds = true 
            };
            // The level bar is drawn by changing this rectangle's Width from 0 upward. Left
            // alignment anchors it to the track's start; without it, a set width would be centered
            // in the track. The gradient angle of 0 runs the two colors left to right.
            wizardLiveVoiceFill = new Rectangle 
            { 
                Height = 6, 
                HorizontalAlignment = HorizontalAlignment.Left, 
                Width = 0, 
                Fill = new LinearGradientBrush(Color.FromRgb(56, 189, 248), Color.FromRgb(16, 185, 129), 0) 
            };
            vizBarBg.Child = wizardLiveVoiceFill;
            voiceVizInner.Children.Add(vizBarBg);
            voiceVizBox.Child = voiceVizInner;
            stack2.Children.Add(voiceVizBox);

            var micDescGuide = new TextBlock 
            { 
                Text = "Say a few words into your microphone now to confirm your voice is being heard before we begin calibration.", 
                FontSize = 9.5, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                TextWrapping = TextWrapping.Wrap, 
                Margin = new Thickness(0, 0, 0, 14) 
            };
            stack2.Children.Add(micDescGuide);

            var s2BtnGrid = new Grid();
            s2BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            s2BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            s2BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.4, GridUnitType.Star) });

            // In step 2 the skip action is a full button in the left column, whereas step 1 offers
            // skipping as a plain text link.
            var s2SkipBtn = CreateWizardActionBtn("Skip for now ➔", false, () => SkipCalibrationToDashboard());
            Grid.SetColumn(s2SkipBtn, 0);
            s2BtnGrid.Children.Add(s2SkipBtn);

            // Moving to step 3 does not depend on the live detector having heard speech. The
            // button is enabled from the start.
            var btnNextCheck = CreateWizardActionBtn("Start Silence Check ➔", true, () => GoToWizardStep(3));
            Grid.SetColumn(btnNextCheck, 2);
            s2BtnGrid.Children.Add(btnNextCheck);
            stack2.Children.Add(s2BtnGrid);

            wizardStep2Panel.Child = stack2;
            onboardingLayout.Children.Add(wizardStep2Panel);

            // -------------------------------------------------------------
            // WIZARD STEP 3: SILENCE NOISE FLOOR RECORD
            // -------------------------------------------------------------
            wizardStep3Panel = CreateCrispCard();
            wizardStep3Panel.Visibility = Visibility.Collapsed;
            var stack3 = new StackPanel();
            stack3.Children.Add(CreateWizardCardTitle("Phase 1 of 2: Measure Room Silence"));

            var silenceDescBox = new Border 
            { 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                CornerRadius = new CornerRadius(10), 
                Padding = new Thickness(12, 10, 12, 10), 
                Margin = new Thickness(0, 8, 0, 12) 
            };
            var silenceDescTxt = new TextBlock 
            { 
                Text = " Stay completely quiet and do not speak.\nWe are measuring your room fan, PC noise, and AC rumble to set a surgical noise gate.", 
                FontSize = 10.5, 
                Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240)), 
                TextWrapping = TextWrapping.Wrap 
            };
            silenceDescBox.Child = silenceDescTxt;
            stack3.Children.Add(silenceDescBox);

            // The status text, progress bar and timer are stored in fields so
            // StartSilenceMeasurement can drive them while recording.
            silenceStatusTxt = new TextBlock 
            { 
                Text = "Press 'Record Silence' when you are ready...", 
                FontSize = 11, 
                FontWeight = FontWeights.SemiBold, 
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)), 
                Margin = new Thickness(0, 0, 0, 8) 
            };
            stack3.Children.Add(silenceStatusTxt);

            // Maximum is 100, so Value works as a percentage of the 3 second window; 1.5 s into
            // the recording corresponds to a Value of 50.
            silenceProgressBar = new ProgressBar 
            { 
                Height = 8, 
                Value = 0, 
                Maximum = 100, 
                Foreground = new LinearGradientBrush(Color.FromRgb(56, 189, 248), Color.FromRgb(14, 165, 233), 0), 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                Margin = new Thickness(0, 0, 0, 6) 
            };
            stack3.Children.Add(silenceProgressBar);

            // The initial timer text uses the same 3 second length as the Record Silence label.
            // Both are fixed strings, so changing the measurement length means editing them too.
            silenceTimerTxt = new TextBlock 
            { 
                Text = "0.0s / 3.0s", 
                FontSize = 10, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                HorizontalAlignment = HorizontalAlignment.Center, 
                Margin = new Thickness(0, 0, 0, 12) 
            };
            stack3.Children.Add(silenceTimerTxt);

            var s3BtnGrid = new Grid();
            s3BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            s3BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            s3BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The button is kept in a field so the measurement code can reach it while recording
            // is in progress.
            btnStartSilence = CreateWizardActionBtn(" Record Silence (3s)", true, () => StartSilenceMeasurement());
            Grid.SetColumn(btnStartSilence, 0);
            s3BtnGrid.Children.Add(btnStartSilence);

            // Step 4 stays locked until something enables this button. The IsEnabled flag and the
            // 0.5 opacity are set together here and should be restored together, since the dimmed
            // look is applied by hand.
            btnNextToVoice = CreateWizardActionBtn("Next: Voice Check ➔", false, () => GoToWizardStep(4));
            btnNextToVoice.IsEnabled = false;
            btnNextToVoice.Opacity = 0.5;
            Grid.SetColumn(btnNextToVoice, 2);
            s3BtnGrid.Children.Add(btnNextToVoice);
            stack3.Children.Add(s3BtnGrid);

            wizardStep3Panel.Child = stack3;
            onboardingLayout.Children.Add(wizardStep3Panel);

            // -------------------------------------------------------------
            // WIZARD STEP 4: VOICE TONE READ RECORD
            // -------------------------------------------------------------
            wizardStep4Panel = CreateCrispCard();
            wizardStep4Panel.Visibility = Visibility.Collapsed;
            var stack4 = new StackPanel();
            stack4.Children.Add(CreateWizardCardTitle("Phase 2 of 2: Voice & Tone Measurement"));

            var voiceDescBox = new Border 
            { 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                CornerRadius = new CornerRadius(10), 
                Padding = new Thickness(12, 10, 12, 10), 
                Margin = new Thickness(0, 8, 0, 12) 
            };
            var voiceDescTxt = new TextBlock 
            { 
                Text = " Speak naturally into your mic at your normal streaming volume for 5 seconds.\n\nSample sentence to read:\n\"Hey everyone, welcome back to the stream! Today we're testing the new broadcast microphone audio.\"", 
                FontSize = 10, 
                Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240)), 
                TextWrapping = TextWrapping.Wrap 
            };
            voiceDescBox.Child = voiceDescTxt;
            stack4.Children.Add(voiceDescBox);

            voiceStatusTxt = new TextBlock 
            { 
                Text = "Press 'Record Voice' when ready...", 
                FontSize = 11, 
                FontWeight = FontWeights.SemiBold, 
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)), 
                Margin = new Thickness(0, 0, 0, 8) 
            };
            stack4.Children.Add(voiceStatusTxt);

            // Same percentage scheme as the silence bar, but over 5 seconds: 2.5 s elapsed gives a
            // Value of 50.
            voiceProgressBar = new ProgressBar 
            { 
                Height = 8, 
                Value = 0, 
                Maximum = 100, 
                Foreground = new LinearGradientBrush(Color.FromRgb(16, 185, 129), Color.FromRgb(5, 150, 105), 0), 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                Margin = new Thickness(0, 0, 0, 6) 
            };
            stack4.Children.Add(voiceProgressBar);

            voiceTimerTxt = new TextBlock 
            { 
                Text = "0.0s / 5.0s", 
                FontSize = 10, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                HorizontalAlignment = HorizontalAlignment.Center, 
                Margin = new Thickness(0, 0, 0, 12) 
            };
            stack4.Children.Add(voiceTimerTxt);

            var s4BtnGrid = new Grid();
            s4BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            s4BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            s4BtnGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Columns here are equal shares, unlike the 1 to 1.4 split in steps 1 and 2, so the
            // record and next buttons are the same width.
            btnStartVoice = CreateWizardActionBtn(" Record Voice (5s)", true, () => StartVoiceMeasurement());
            Grid.SetColumn(btnStartVoice, 0);
            s4BtnGrid.Children.Add(btnStartVoice);

            // Locked in the same way as the step 3 next button, with IsEnabled and opacity changed
            // together. Its action moves on to the completion card, step 5.
            btnFinishCalib = CreateWizardActionBtn("Lock In Tone ➔", false, () => GoToWizardStep(5));
            btnFinishCalib.IsEnabled = false;
            btnFinishCalib.Opacity = 0.5;
            Grid.SetColumn(btnFinishCalib, 2);
            s4BtnGrid.Children.Add(btnFinishCalib);
            stack4.Children.Add(s4BtnGrid);

            wizardStep4Panel.Child = stack4;
            onboardingLayout.Children.Add(wizardStep4Panel);

            // -------------------------------------------------------------
            // WIZARD STEP 5: COMPLETED CALIBRATION SUCCESS
            // -------------------------------------------------------------
            wizardStep5Panel = CreateCrispCard();
            wizardStep5Panel.Visibility = Visibility.Collapsed;
            var stack5 = new StackPanel();
            stack5.Children.Add(CreateWizardCardTitle(" Calibration Locked: Deep Podcast Tone!"));

            var summaryBox = new Border 
            { 
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)), 
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), 
                BorderThickness = new Thickness(1), 
                CornerRadius = new CornerRadius(10), 
                Padding = new Thickness(12, 10, 12, 10), 
                Margin = new Thickness(0, 8, 0, 12) 
            };
            var summaryInner = new StackPanel();
            // The summary rows are fixed text built once here. Nothing in this method reads
            // measured values into them.
            summaryInner.Children.Add(CreateCheckRow("Room Noise Floor:", "Silenced (-32 dB gate applied)"));
            summaryInner.Children.Add(CreateCheckRow("Studio Vocal EQ:", "+5.5 dB Chest Warmth / -3.0 dB Mud Cut"));
            summaryInner.Children.Add(CreateCheckRow("Broadcast Leveler:", "+2.0 dB Vocal Glue (Upper Green / Yellow Sweet Spot)"));
            summaryInner.Children.Add(CreateCheckRow("Ceiling Safety:", "-2.0 dB Limiter (Pure safety net, zero distortion)"));
            summaryBox.Child = summaryInner;
            stack5.Children.Add(summaryBox);

            var finalGuideTxt = new TextBlock 
            { 
                Text = "Your 60-Minute Free Trial is active. Put your headphones on to test your deep broadcast podcast voice in OBS Studio!", 
                FontSize = 9.5, 
                Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), 
                TextWrapping = TextWrapping.Wrap, 
                Margin = new Thickness(0, 0, 0, 14) 
            };
            stack5.Children.Add(finalGuideTxt);

            // This is the only place in this file that marks onboarding as complete. The order
            // inside the action matters: the flag is set first so both SaveConfig and
            // UpdateCalibrateButtonState see the new value.
            var enterDashBtn = CreateWizardActionBtn(" Launch StreamTune Dashboard", true, () =>
            {
                hasCompletedOnboarding = true;
                // Saving comes before the layout swap, so the completed state is stored even if a
                // later step in this action throws.
                SaveConfig(); 
                onboardingLayout.Visibility = Visibility.Collapsed;
                mainDashboardLayout.Visibility = Visibility.Visible;
                // Runs after the flag is true, so the dashboard button switches to its
                // Re-Calibrate style right away.
                UpdateCalibrateButtonState();
                // Pushes the currently selected preset out after the dashboard is visible. The
                // preset comes from currentPresetIndex, not from the wizard's measurements.
                ApplyPresetToObs(currentPresetIndex);
            });
            stack5.Children.Add(enterDashBtn);

            wizardStep5Panel.Child = stack5;
            onboardingLayout.Children.Add(wizardStep5Panel);

            // Called last, once every field the status card uses has been assigned, so the
            // connection check can update the dot and text without meeting null controls.
            this.CheckObsConnection(false);
        }

        /// <summary>
        /// Gives the dashboard's calibrate button one of two looks based on hasCompletedOnboarding:
        /// a glowing call to action before onboarding, or a flatter re-run button afterward. It can
        /// be called any number of times, because every brush and effect is replaced on each call
        /// rather than changed in place.
        /// </summary>
        private void UpdateCalibrateButtonState()
        {
            // Returns quietly if the dashboard button or its label has not been built yet, so
            // callers need not care whether the dashboard controls exist.
            if (btnQuickCalib == null || txtQuickCalib == null) return;

            if (!hasCompletedOnboarding)
            {
                txtQuickCalib.Text = "Calibrate";
                // The gradient angle of 45 runs the two blues diagonally. The bright border and
                // the zero-depth drop shadow make an even glow around the button, drawing
                // attention to the first calibration.
                btnQuickCalib.Background = new LinearGradientBrush(Color.FromRgb(56, 189, 248), Color.FromRgb(14, 165, 233), 45);
                btnQuickCalib.BorderBrush = new SolidColorBrush(Color.FromRgb(125, 211, 252));
                btnQuickCalib.BorderThickness = new Thickness(1.2);
                btnQuickCalib.Effect = new DropShadowEffect
                {
                    BlurRadius = 12,
                    Color = Color.FromRgb(56, 189, 248),
                    Opacity = 0.85,
                    ShadowDepth = 0
                };
            }
            else
            {
                // The label changes to Re-Calibrate and the colors shift to the two darker blues
                // used on the dashboard side.
                txtQuickCalib.Text = "Re-Calibrate";
                btnQuickCalib.Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45);
                // A zero thickness and a transparent brush both undo the highlighted border set in
                // the other branch. Otherwise, calling the method again after the flag flips would
                // leave the old border in place.
                btnQuickCalib.BorderBrush = Brushes.Transparent;
                btnQuickCalib.BorderThickness = new Thickness(0);
                // Setting Effect to null removes the glow from the not-completed branch. Without
                // it, the shadow would stay after the first switch to the completed style.
                btnQuickCalib.Effect = null;
            }
        }
    }
}
