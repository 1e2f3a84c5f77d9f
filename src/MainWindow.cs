/*
 * Builds the whole window content in code: a transparent root grid that drags the window, a
 * rounded shadowed background panel, and a two-row app panel with a fixed title bar above a
 * content grid. The title bar's badges and buttons call the purchase, update, feedback, help,
 * minimize and exit handlers. The Build* helpers must run before their results are placed in the
 * content grid, because they assign the fields that InitUI then adds. The Update* calls run last,
 * once every control they restyle exists and the tree is set as the window content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads the settings before InitUI, which reads hasCompletedOnboarding to choose the
        /// wizard or the dashboard, then starts the tray icon, the hotkeys, the microphone meter,
        /// the update check and the two-second OBS and trial refresh.
        /// </summary>
        public MainWindow()
        {
            Title = "StreamTune";
            Width = 600;
            Height = 740;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            LoadConfig();
            InitUI();

            trayIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = "StreamTune", Visible = false };
            trayIcon.Click += (s, e) =>
            {
                Show();
                WindowState = WindowState.Normal;
                Activate();
                trayIcon.Visible = false;
            };

            // The hotkeys named in the Noise Defense and Auto-Duck help badges, registered
            // system-wide (Ctrl = 0x2, Shift = 0x4) so they work while another program has the
            // focus or the window sits in the tray. A combination another program already holds
            // is not registered and does nothing. Hotkey ids: 1 = S, 2 = D.
            SourceInitialized += (s, e) =>
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                RegisterHotKey(hwnd, 1, 0x2 | 0x4, (uint)KeyInterop.VirtualKeyFromKey(Key.S));
                RegisterHotKey(hwnd, 2, 0x2 | 0x4, (uint)KeyInterop.VirtualKeyFromKey(Key.D));
                HwndSource.FromHwnd(hwnd).AddHook((IntPtr h, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    const int WM_HOTKEY = 0x0312;
                    if (msg == WM_HOTKEY)
                    {
                        if (wParam.ToInt32() == 1) ToggleNoiseMode();
                        else if (wParam.ToInt32() == 2) ToggleAutoDuckSwitch();
                    }
                    return IntPtr.Zero;
                });
            };

            StartMicCapture();
            CheckForUpdateAsync();

            DispatcherTimer statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            statusTimer.Tick += (s, e) =>
            {
                CheckObsConnectionContinuous();
                UpdateTrialStatusBadge();
            };
            statusTimer.Start();
            // The waiting overlay starts shown, so this first check hides it and sends the preset
            // when OBS is already listening.
            CheckObsConnectionContinuous();
        }

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        private void InitUI()
        {
            rootGrid = new Grid();
            // DragMove throws if the left button is no longer down, so the empty catch keeps a
            // stray click from crashing the window. Child MouseDown handlers below do not mark the
            // event handled, so presses on badges and buttons also bubble up to this drag handler.
            rootGrid.MouseDown += (s, e) => { if (e.ChangedButton == MouseButton.Left) { try { DragMove(); } catch { } } };

            // The 10-unit margin keeps the border inside the root grid, leaving room around it
            // where the shadow can render.
            Border rootPanel = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(11, 15, 25)),
                CornerRadius = new CornerRadius(28),
                Margin = new Thickness(10),
                BorderBrush = new SolidColorBrush(Color.FromRgb(30, 41, 59)),
                BorderThickness = new Thickness(1.5),
                Effect = new DropShadowEffect { BlurRadius = 36, ShadowDepth = 12, Direction = 270, Color = Colors.Black, Opacity = 0.75 }
            };
            // Added first, so it only paints the background; appPanel is added later to the same
            // cell and draws on top of it.
            rootGrid.Children.Add(rootPanel);

            // The inner margin keeps content clear of the 28-unit rounded corners of rootPanel.
            Grid appPanel = new Grid { Margin = new Thickness(22, 20, 22, 20) };
            // Row 0 is the fixed 44-unit title bar; row 1 takes all remaining height for
            // contentGrid.
            appPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            appPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // No columns are defined, so the brand stack and the controls stack share one cell and
            // are kept apart only by their horizontal alignment.
            Grid titleBar = new Grid();

            StackPanel brandStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            Border appIconBox = new Border
            {
                Width = 28,
                Height = 28,
                CornerRadius = new CornerRadius(8),
                Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45),
                BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 8, 0)
            };
            TextBlock iconText = new TextBlock { Text = "ST", FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            appIconBox.Child = iconText;
            brandStack.Children.Add(appIconBox);

            TextBlock titleBrand = new TextBlock { Text = "StreamTune", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            brandStack.Children.Add(titleBrand);

            // TRIAL / PRO STATUS BADGE
            trialBadgeBdr = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 3, 8, 3),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromRgb(15, 23, 42)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248))
            };
            trialBadgeText = new TextBlock { Text = "⏱️ 60m Trial", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)) };
            trialBadgeBdr.Child = trialBadgeText;
            trialBadgeBdr.MouseDown += (s, e) => ShowPurchaseModal();
            brandStack.Children.Add(trialBadgeBdr);

            // GLOWING GREEN UPDATE READY BADGE
            updatePillBdr = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 3, 8, 3),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0),
                Background = new LinearGradientBrush(Color.FromRgb(16, 185, 129), Color.FromRgb(5, 150, 105), 45),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromRgb(52, 211, 153)),
                Visibility = Visibility.Collapsed,
                Effect = new DropShadowEffect { BlurRadius = 10, Color = Color.FromRgb(52, 211, 153), Opacity = 0.8, ShadowDepth = 0 }
            };
            updatePillText = new TextBlock { Text = " Update Ready", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = Brushes.White };
            updatePillBdr.Child = updatePillText;
            updatePillBdr.MouseDown += (s, e) => PromptAndApplyUpdate();
            brandStack.Children.Add(updatePillBdr);

            titleBar.Children.Add(brandStack);

            StackPanel controlsStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };


            // SOLID UI HEADER ACTION BUTTONS (FEEDBACK, HELP, MINIMIZE, CLOSE)
            Border btnFeedback = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 4, 8, 4),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)), // Solid Slate Gray
                BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248)), // Brand Cyan Border
                BorderThickness = new Thickness(1)
            };
            TextBlock fbText = new TextBlock { Text = "💬 Feedback", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248)) };
            btnFeedback.Child = fbText;
            // Hover swaps in a lighter brush, and MouseLeave restores the same color as the
            // initializer, so a change to the base color must be made in both places.
            btnFeedback.MouseEnter += (s, e) => btnFeedback.Background = new SolidColorBrush(Color.FromRgb(51, 65, 85)); // Solid Lighter Slate on Hover
            btnFeedback.MouseLeave += (s, e) => btnFeedback.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
            btnFeedback.MouseDown += (s, e) => ShowFeedbackModal();
            controlsStack.Children.Add(btnFeedback);

            Border btnHelp = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(8, 4, 8, 4),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                Background = new SolidColorBrush(Color.FromRgb(30, 41, 59)), // Solid Slate Gray
                BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85)), // Solid Steel Border
                BorderThickness = new Thickness(1)
            };
            TextBlock helpText = new TextBlock { Text = "Help Guide", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(203, 213, 225)) }; // Solid Light Ink
            btnHelp.Child = helpText;
            // Same hover pattern as the feedback button, with the same base and hover colors.
            btnHelp.MouseEnter += (s, e) => btnHelp.Background = new SolidColorBrush(Color.FromRgb(51, 65, 85));
            btnHelp.MouseLeave += (s, e) => btnHelp.Background = new SolidColorBrush(Color.FromRgb(30, 41, 59));
            btnHelp.MouseDown += (s, e) => ShowHelpModal();
            controlsStack.Children.Add(btnHelp);

            // Minimizing hides the window entirely, so it leaves the taskbar. The tray icon is
            // shown as the way back; if trayIcon is null the window is still hidden, with no tray
            // entry.
            Border minBtn = CreateSolidHeaderBtn("–", () =>
            {
                this.WindowState = WindowState.Minimized;
                this.Hide();
                if (trayIcon != null)
                {
                    trayIcon.Visible = true;
                }
            });
            // Closing goes through ShowExitDialog rather than calling Close directly.
            Border closeBtn = CreateSolidHeaderBtn("✕", () => ShowExitDialog());
            controlsStack.Children.Add(minBtn);
            controlsStack.Children.Add(closeBtn);

            titleBar.Children.Add(controlsStack);
            Grid.SetRow(titleBar, 0);
            appPanel.Children.Add(titleBar);

            // Single-cell grid: every view and overlay added below overlaps the others, and
            // visibility decides what shows.
            contentGrid = new Grid { Margin = new Thickness(0, 8, 0, 0) };

            // Each Build* call assigns a field that is used below, such as mainDashboardLayout,
            // onboardingLayout and modalPurchaseOverlay, so these calls must come before the
            // Children.Add lines.
            BuildDashboardView();
            BuildOnboardingView();
            BuildPurchaseModal();
            BuildHelpModal();
            BuildFeedbackModal();

            // Toggle visibility based on onboarding configuration history
            if (!hasCompletedOnboarding)
            {
                // Exactly one of the two main views is visible: setup when hasCompletedOnboarding
                // is false, the dashboard otherwise.
                mainDashboardLayout.Visibility = Visibility.Collapsed;
                onboardingLayout.Visibility = Visibility.Visible;
            }
            else
            {
                mainDashboardLayout.Visibility = Visibility.Visible;
                onboardingLayout.Visibility = Visibility.Collapsed;
            }

            BuildObsWaitingOverlay();

            // Add order sets stacking: later children draw over earlier ones, so the help and
            // feedback modals sit above obsWaitingOverlay, which sits above the purchase overlay,
            // which sits above both views.
            contentGrid.Children.Add(mainDashboardLayout);
            contentGrid.Children.Add(onboardingLayout);
            contentGrid.Children.Add(modalPurchaseOverlay);
            contentGrid.Children.Add(obsWaitingOverlay);
            contentGrid.Children.Add(modalHelpOverlay);
            contentGrid.Children.Add(modalFeedbackOverlay);


            Grid.SetRow(contentGrid, 1);
            appPanel.Children.Add(contentGrid);
            rootGrid.Children.Add(appPanel);

            // The tree is set as content before the Update* calls, which restyle controls created
            // by the builders above.
            this.Content = rootGrid;
            UpdateMasterSwitchStyle();
            UpdatePresetDeckStyle();
            UpdateAutoDuckSwitchStyle();
            UpdateNoiseModeStyle();
            UpdateTrialStatusBadge();
            UpdateCalibrateButtonState();
        }
    }
}
