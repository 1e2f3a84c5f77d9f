/*
 * Builds the window's feedback form, wizard cards, badges and header buttons in code, and keeps
 * the trial badge, the tuned/raw master switch and the selected preset in step with fields the
 * window shares. Most helpers return a styled Border or panel whose MouseDown runs a passed
 * Action, so callers attach behaviour without templates. The feedback form is built once into
 * modalFeedbackOverlay, starts collapsed, and is shown or hidden by the show and close handlers,
 * while the star row writes feedbackRating. SetMasterState and SelectPreset both read
 * isTunedActive and currentPresetIndex, so a preset picked while raw is only stored and is sent
 * when tuning is switched on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Net.Sockets;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Must run before ShowFeedbackModal can show anything, because it is what assigns
        /// modalFeedbackOverlay, ratingStarBlocks, feedbackCommentBox and feedbackEmailBox. Each
        /// call builds a fresh tree and replaces those fields.
        /// </summary>
        private void BuildFeedbackModal()
        {
            // Alpha 248 of 255 leaves the overlay almost opaque. It starts Collapsed, so building
            // it does not show it.
            modalFeedbackOverlay = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(248, 11, 15, 25)),
                CornerRadius = new CornerRadius(24),
                Margin = new Thickness(6),
                Padding = new Thickness(20, 18, 20, 18),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.5),
                Visibility = Visibility.Collapsed,
                Effect = new DropShadowEffect { BlurRadius = 30, ShadowDepth = 8, Direction = 270, Color = Colors.Black, Opacity = 0.85 }
            };
            var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

            var titleRow = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            var title = new TextBlock { Text = "StreamTune Beta Feedback & Bugs", FontSize = 15, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
            var close = new TextBlock { Text = "✕", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), HorizontalAlignment = HorizontalAlignment.Right, Cursor = Cursors.Hand };
            // Closing only collapses the overlay, so the typed text and the chosen rating stay for
            // the next time it is shown.
            close.MouseDown += (s, e) => modalFeedbackOverlay.Visibility = Visibility.Collapsed;
            titleRow.Children.Add(title);
            titleRow.Children.Add(close);
            stack.Children.Add(titleRow);

            var perkBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 0, 10)
            };
            var perkText = new TextBlock
            {
                Text = "⭐ Beta Perk: Helpful feedback & bug reports receive a Free Lifetime Pro License Key on Sept 18!",
                FontSize = 9.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                TextWrapping = TextWrapping.Wrap
            };
            perkBorder.Child = perkText;
            stack.Children.Add(perkBorder);

            var ratingQuestion = new TextBlock { Text = "HOW DOES YOUR MICROPHONE SOUND?", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), Margin = new Thickness(0, 0, 0, 4) };
            stack.Children.Add(ratingQuestion);

            var starStack = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };
            // Kept as a field so SetRating can recolour the same five blocks later.
            ratingStarBlocks = new TextBlock[5];
            for (int i = 0; i < 5; i++)
            {
                // A per-iteration copy is needed because the lambdas would otherwise share the
                // single loop variable i and all see its final value of 5. With the copy, the
                // third star passes 3.
                int starVal = i + 1;
                var star = new TextBlock
                {
                    Text = "★",
                    FontSize = 20,
                    Cursor = Cursors.Hand,
                    Foreground = new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                    Margin = new Thickness(0, 0, 6, 0)
                };
                star.MouseDown += (s, e) => SetRating(starVal);
                ratingStarBlocks[i] = star;
                starStack.Children.Add(star);
            }
            stack.Children.Add(starStack);

            var commentLabel = new TextBlock { Text = "YOUR FEEDBACK OR BUG REPORT (REQUIRED)", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), Margin = new Thickness(0, 0, 0, 4) };
            stack.Children.Add(commentLabel);
            // AcceptsReturn lets Enter add a new line instead of going to the default button, so
            // multi-line bug reports can be typed.
            feedbackCommentBox = new TextBox
            {
                Height = 60,
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1),
                FontSize = 10.5,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 0, 0, 8)
            };
            stack.Children.Add(feedbackCommentBox);

            var emailLabel = new TextBlock { Text = "YOUR EMAIL (OPTIONAL — TO RECEIVE LIFETIME KEY)", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)), Margin = new Thickness(0, 0, 0, 4) };
            stack.Children.Add(emailLabel);
            feedbackEmailBox = new TextBox
            {
                Height = 28,
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                Foreground = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1),
                FontSize = 10.5,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(8, 0, 8, 0),
                Margin = new Thickness(0, 0, 0, 12)
            };
            stack.Children.Add(feedbackEmailBox);

            var submitBtn = new Border
            {
                Height = 36,
                CornerRadius = new CornerRadius(10),
                Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45),
                Cursor = Cursors.Hand
            };
            var submitText = new TextBlock
            {
                Text = "Submit Feedback ➔",
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            submitBtn.Child = submitText;
            // The returned task is not awaited, so the handler returns at once and any result or
            // failure is left to SubmitFeedbackAsync.
            submitBtn.MouseDown += (s, e) => SubmitFeedbackAsync();
            stack.Children.Add(submitBtn);

            modalFeedbackOverlay.Child = stack;
        }

        /// <summary>
        /// Stores the 1-based rating and then fills stars 0 to r−1 amber and the rest slate. For
        /// example, r = 3 makes stars 0, 1 and 2 amber and stars 3 and 4 slate. The value is stored
        /// even when the stars have not been built yet, and a value of 0 or less greys all five
        /// stars.
        /// </summary>
        private void SetRating(int r)
        {
            feedbackRating = r;
            if (ratingStarBlocks == null) return;
            for (int i = 0; i < 5; i++)
            {
                ratingStarBlocks[i].Foreground = i < r ? new SolidColorBrush(Color.FromRgb(245, 158, 11)) : new SolidColorBrush(Color.FromRgb(71, 85, 105));
            }
        }

        private void ShowFeedbackModal()
        {
            // Does nothing until BuildFeedbackModal has run, because the overlay is still null
            // before then.
            if (modalFeedbackOverlay != null) modalFeedbackOverlay.Visibility = Visibility.Visible;
        }


        private void ShowHelpModal() { if (modalHelpOverlay != null) modalHelpOverlay.Visibility = Visibility.Visible; }
        /// <summary>
        /// Unlike the other show methods, this one has no null check, so modalPurchaseOverlay must
        /// already exist.
        /// </summary>
        private void ShowPurchaseModal() { modalPurchaseOverlay.Visibility = Visibility.Visible; }

        /// <summary>
        /// Chooses one of three badge states: lifetime unlocked, trial still running, or trial
        /// over. Each text and border field is checked for null separately, so the badge can be
        /// refreshed before either element exists.
        /// </summary>
        private void UpdateTrialStatusBadge()
        {
            if (isLifetimeUnlocked)
            {
                if (trialBadgeText != null)
                {
                    trialBadgeText.Text = "Lifetime Pro";
                    trialBadgeText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153)); // Emerald Green
                }
                if (trialBadgeBdr != null)
                {
                    trialBadgeBdr.BorderBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    trialBadgeBdr.Background = new SolidColorBrush(Color.FromArgb(40, 16, 185, 129));
                }
            }
            else
            {
                // trialStartTime is compared in Unix seconds, and the trial lasts 3600 seconds. If
                // 1000 seconds have passed, remaining is 2600.
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                long elapsed = now - trialStartTime;
                long remaining = 3600 - elapsed;

                // Zero counts as expired, so at exactly 3600 seconds the badge switches to the
                // purchase prompt.
                if (remaining <= 0)
                {
                    if (trialBadgeText != null)
                    {
                        trialBadgeText.Text = "Unlock Lifetime Pro ($4.99)";
                        trialBadgeText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153)); // Emerald Green
                    }
                    if (trialBadgeBdr != null)
                    {
                        trialBadgeBdr.BorderBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                        trialBadgeBdr.Background = new SolidColorBrush(Color.FromArgb(45, 16, 185, 129));
                    }
                }
                else
                {
                    // Integer division rounds down, so 2600 seconds shows "43m left", and anything
                    // under 60 seconds shows "0m left" until the next refresh.
                    int remainingMins = (int)(remaining / 60);
                    if (trialBadgeText != null)
                    {
                        trialBadgeText.Text = $"Trial: {remainingMins}m left";
                        trialBadgeText.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)); // Active Cyan
                    }
                    if (trialBadgeBdr != null)
                    {
                        trialBadgeBdr.BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                        trialBadgeBdr.Background = new SolidColorBrush(Color.FromArgb(30, 56, 189, 248));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new, unparented card each call, so one instance can be added to only one
        /// panel.
        /// </summary>
        private Border CreateCrispCard()
        {
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1.2),
                CornerRadius = new CornerRadius(18),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 12)
            };
        }

        private TextBlock CreateWizardCardTitle(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 13.5,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 6)
            };
        }

        private Border CreateWizardActionBtn(string text, bool isPrimary, Action onClick)
        {
            Border btn = new Border
            {
                Height = 38,
                CornerRadius = new CornerRadius(10),
                Background = isPrimary ? new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45) : new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderBrush = isPrimary ? new SolidColorBrush(Color.FromRgb(56, 189, 248)) : new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand
            };

            TextBlock btnText = new TextBlock
            {
                Text = text,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = isPrimary ? Brushes.White : new SolidColorBrush(Color.FromRgb(203, 213, 225)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            btn.Child = btnText;

            // Fires on any mouse button press over the border, not on release, and without
            // keyboard support.
            btn.MouseDown += (s, e) => onClick();
            return btn;
        }

        private UIElement CreateCheckRow(string label, string desc)
        {
            Grid row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            StackPanel stack = new StackPanel { Orientation = Orientation.Horizontal };
            TextBlock bullet = new TextBlock { Text = "•", FontSize = 10, Margin = new Thickness(0, 0, 6, 0) };
            TextBlock tlabel = new TextBlock { Text = label, FontSize = 10, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 0, 4, 0) };
            TextBlock tdesc = new TextBlock { Text = desc, FontSize = 10, Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184)) };
            stack.Children.Add(bullet);
            stack.Children.Add(tlabel);
            stack.Children.Add(tdesc);
            row.Children.Add(stack);
            return row;
        }

        private UIElement CreateModalCheckRow(string text)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
            TextBlock bullet = new TextBlock { Text = "•", FontSize = 11, Margin = new Thickness(0, 0, 8, 0) };
            TextBlock tText = new TextBlock { Text = text, FontSize = 10.5, Foreground = new SolidColorBrush(Color.FromRgb(226, 232, 240)) };
            row.Children.Add(bullet);
            row.Children.Add(tText);
            return row;
        }

        /// <summary>
        /// Returns the row and also hands back its right-aligned status TextBlock through
        /// statLabel, so the caller can change the status text later without searching the tree.
        /// </summary>
        private UIElement CreateFilterRow(string title, string status, out TextBlock statLabel)
        {
            Grid row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            StackPanel leftStack = new StackPanel { Orientation = Orientation.Horizontal };
            Ellipse check = new Ellipse { Width = 7, Height = 7, Fill = new SolidColorBrush(Color.FromRgb(16, 185, 129)), Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
            TextBlock titText = new TextBlock { Text = title, FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)), VerticalAlignment = VerticalAlignment.Center };
            leftStack.Children.Add(check);
            leftStack.Children.Add(titText);
            row.Children.Add(leftStack);

            statLabel = new TextBlock
            {
                Text = status,
                FontSize = 10,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            row.Children.Add(statLabel);
            return row;
        }

        /// <summary>
        /// Shows exactly one of the five panels for a step from 1 to 5. Any other value collapses
        /// all five. All five panel fields must be non-null.
        /// </summary>
        private void GoToWizardStep(int step)
        {
            wizardStep1Panel.Visibility = step == 1 ? Visibility.Visible : Visibility.Collapsed;
            wizardStep2Panel.Visibility = step == 2 ? Visibility.Visible : Visibility.Collapsed;
            wizardStep3Panel.Visibility = step == 3 ? Visibility.Visible : Visibility.Collapsed;
            wizardStep4Panel.Visibility = step == 4 ? Visibility.Visible : Visibility.Collapsed;
            wizardStep5Panel.Visibility = step == 5 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CheckObsConnection(bool showToast)
        {
            bool connected = false;
            try
            {
                // The TcpClient constructor connects synchronously to port 4455 on the loopback
                // address and blocks until it connects or fails. Reaching the next line means
                // something accepted the connection, and the client is closed at once because only
                // reachability is being tested.
                using (TcpClient client = new TcpClient("127.0.0.1", 4455))
                {
                    connected = true;
                }
            }
            catch { }

            if (connected)
            {
                // Emerald is used for reachable and amber for closed. Both status elements are
                // optional and are skipped when null.
                if (wizardObsStatusTxt != null) wizardObsStatusTxt.Text = "OBS Studio Connected (Port 4455)";
                if (wizardObsStatusDot != null) wizardObsStatusDot.Background = new SolidColorBrush(Color.FromRgb(16, 185, 129));
            }
            else
            {
                if (wizardObsStatusTxt != null) wizardObsStatusTxt.Text = "OBS Studio Closed — Launch OBS";
                if (wizardObsStatusDot != null) wizardObsStatusDot.Background = new SolidColorBrush(Color.FromRgb(245, 158, 11));
            }
        }

        /// <summary>
        /// The tooltip appears on hover over the small round "?" badge. Its Help cursor marks the
        /// badge as explanatory only, with no click handler.
        /// </summary>
        private Border CreateHelpBadge(string tooltipText)
        {
            Border badge = new Border
            {
                Width = 14,
                Height = 14,
                CornerRadius = new CornerRadius(7),
                Background = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                Cursor = Cursors.Help,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = new ToolTip
                {
                    Content = tooltipText,
                    Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                    Foreground = Brushes.White,
                    FontSize = 11,
                    FontWeight = FontWeights.Normal,
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                    Padding = new Thickness(8, 6, 8, 6)
                }
            };

            TextBlock qMark = new TextBlock
            {
                Text = "?",
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            badge.Child = qMark;

            return badge;
        }

        private Border CreateSolidHeaderBtn(string text, Action onClick)
        {
            Border btn = new Border
            {
                Width = 28,
                Height = 28,
                CornerRadius = new CornerRadius(14),
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                Margin = new Thickness(6, 0, 0, 0)
            };

            TextBlock textBlock = new TextBlock
            {
                Text = text,
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            btn.Child = textBlock;

            // The hover colour is reset on leave by assigning a new brush each time, not by a
            // style trigger.
            btn.MouseEnter += (s, e) => { btn.Background = new SolidColorBrush(Color.FromRgb(51, 65, 85)); };
            btn.MouseLeave += (s, e) => { btn.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)); };
            btn.MouseDown += (s, e) => onClick();

            return btn;
        }

        /// <summary>
        /// The flag is set first because UpdateMasterSwitchStyle and the branch below both read
        /// isTunedActive. Turning tuning on sends the stored currentPresetIndex, so a preset chosen
        /// while raw takes effect at this point.
        /// </summary>
        private void SetMasterState(bool active)
        {
            isTunedActive = active;
            UpdateMasterSwitchStyle();

            if (isTunedActive)
            {
                ApplyPresetToObs(currentPresetIndex);
            }
            else
            {
                DisableObsFilters();
            }
        }

        /// <summary>
        /// Treats the two pills as a mutually exclusive pair. Whichever is active gets a gradient,
        /// a brighter border, a 1.4 thickness and white text, and the other goes back to the flat
        /// dark style.
        /// </summary>
        private void UpdateMasterSwitchStyle()
        {
            if (isTunedActive)
            {
                // Tuned (POWER) is ACTIVE -> Glowing Cyan
                btnActivePill.Background = new LinearGradientBrush(Color.FromRgb(2, 132, 199), Color.FromRgb(14, 165, 233), 45);
                btnActivePill.BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                btnActivePill.BorderThickness = new Thickness(1.4);
                txtActivePill.Foreground = Brushes.White;

                // Raw Voice inactive
                btnRawPill.Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));
                btnRawPill.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                btnRawPill.BorderThickness = new Thickness(1);
                txtRawPill.Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
            }
            else
            {
                // Raw Voice is ACTIVE -> Bold Silver
                btnRawPill.Background = new LinearGradientBrush(Color.FromRgb(71, 85, 105), Color.FromRgb(51, 65, 85), 45);
                btnRawPill.BorderBrush = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                btnRawPill.BorderThickness = new Thickness(1.4);
                txtRawPill.Foreground = Brushes.White;

                // Tuned (POWER) inactive
                btnActivePill.Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));
                btnActivePill.BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                btnActivePill.BorderThickness = new Thickness(1);
                txtActivePill.Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
            }
        }

        /// <summary>
        /// index must be valid for both presetNames and presetDetails. The index is stored even
        /// while raw voice is active, so a later SetMasterState(true) applies it. It is sent
        /// straight away only while tuning is on.
        /// </summary>
        private void SelectPreset(int index)
        {
            currentPresetIndex = index;
            selectedPresetHeader.Text = presetNames[index];
            selectedPresetDetail.Text = presetDetails[index];

            UpdatePresetDeckStyle();

            if (isTunedActive)
            {
                ApplyPresetToObs(index);
            }
        }
    }
}
