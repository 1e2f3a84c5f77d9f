/*
 * Builds the whole dashboard in code and stores it in mainDashboardLayout. That layout is a
 * vertical stack holding the master switch row, the preset card, the meter card with its noise and
 * ducking selectors, the filter summary card and the status banner. Every clickable tile is a
 * Border whose left-click handler passes a captured index to one setter: SetMasterState,
 * SelectPreset, SetNoiseMode or SetDuckingLevel. The controls that can change later are kept in
 * fields and parallel arrays, and the texts given here are only their starting values. The element
 * arrays and label tables must already be allocated before this runs, because they are read and
 * written by index.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MediaColor = System.Windows.Media.Color;
using WpfGrid = System.Windows.Controls.Grid;
using WpfHorizontalAlignment = System.Windows.HorizontalAlignment;
using WpfOrientation = System.Windows.Controls.Orientation;
using WpfThickness = System.Windows.Thickness;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each call creates a new mainDashboardLayout and never attaches it to a parent, so the
        /// caller must place it in the window. A second call replaces every stored field and array
        /// entry with new controls.
        /// </summary>
        private void BuildDashboardView() {
            mainDashboardLayout = new StackPanel { Margin = new WpfThickness(0, 4, 0, 0) };

            // Master Bypass / Active Switches
            WpfGrid switchGrid = new WpfGrid { Margin = new WpfThickness(0, 0, 0, 12) };
            // Two equal star columns with a fixed 10-pixel gutter between them. In a 400-pixel row
            // each pill gets (400 − 10) / 2 = 195 pixels, and column 1 stays empty as the gap.
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Only shape, height and cursor are fixed here, and no Background or BorderBrush is
            // set. The stored btnRawPill and txtRawPill references are what let the selected or
            // unselected colours be applied after building.
            btnRawPill = new Border {
                Height = 42, 
                CornerRadius = new CornerRadius(14),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            txtRawPill = new TextBlock { 
                Text = "Bypass Raw", 
                FontSize = 12.5, 
                FontWeight = FontWeights.Bold, 
                HorizontalAlignment = WpfHorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            btnRawPill.Child = txtRawPill;
            // PreviewMouseDown tunnels, so the pill receives the press before its TextBlock child
            // does. The ChangedButton test keeps right and middle clicks from switching modes. Raw
            // maps to SetMasterState(false).
            btnRawPill.PreviewMouseDown += (s, e) => { if (e.ChangedButton == System.Windows.Input.MouseButton.Left) SetMasterState(false); };
            WpfGrid.SetColumn(btnRawPill, 0);
            switchGrid.Children.Add(btnRawPill);

            btnActivePill = new Border {
                Height = 42, 
                CornerRadius = new CornerRadius(14),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            txtActivePill = new TextBlock { 
                Text = "Tuned Active", 
                FontSize = 12.5, 
                FontWeight = FontWeights.Bold, 
                HorizontalAlignment = WpfHorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            btnActivePill.Child = txtActivePill;
            // Same wiring as the Raw pill but passing true; column 2 skips over the 10-pixel
            // gutter column.
            btnActivePill.PreviewMouseDown += (s, e) => { if (e.ChangedButton == System.Windows.Input.MouseButton.Left) SetMasterState(true); };
            WpfGrid.SetColumn(btnActivePill, 2);
            switchGrid.Children.Add(btnActivePill);

            mainDashboardLayout.Children.Add(switchGrid);

            // ---------------- 1. Studio Voice Tuning (PRESET DECK) ----------------
            Border presetCard = CreateCrispCard();
            StackPanel pcStack = new StackPanel();
            
            // The header grid has no column definitions, so pcLeft and the right-aligned PRESETS
            // label share one cell. Only their horizontal alignments keep them apart.
            WpfGrid presetHeaderGrid = new WpfGrid();
            var pcLeft = new StackPanel { Orientation = WpfOrientation.Horizontal };
            // selectedPresetHeader and selectedPresetDetail are kept in fields so the chosen
            // preset's name and details can be rewritten after building. The texts set here are
            // just what shows first.
            selectedPresetHeader = new TextBlock { 
                Text = "Deep Podcast", 
                FontSize = 15, 
                FontWeight = FontWeights.Bold, 
                Foreground = System.Windows.Media.Brushes.White
            };
            pcLeft.Children.Add(selectedPresetHeader);
            // The badge is appended after the title in a horizontal stack, so it always sits right
            // after the title whatever the title's length.
            pcLeft.Children.Add(CreateHelpBadge("Acoustic Profile tuned for deep chest resonance (+5.5dB low-end), round warm low-mids, and smooth broadcast dynamics."));
            presetHeaderGrid.Children.Add(pcLeft);

            TextBlock pcLabel = new TextBlock { 
                Text = "PRESETS", 
                FontSize = 9.5, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(148, 163, 184)), 
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            presetHeaderGrid.Children.Add(pcLabel);
            pcStack.Children.Add(presetHeaderGrid);

            // Acoustic profile detail box
            Border pcDetailBox = new Border {
                Background = new SolidColorBrush(MediaColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85)),
                BorderThickness = new WpfThickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new WpfThickness(10, 6, 10, 6),
                Margin = new WpfThickness(0, 8, 0, 10)
            };
            selectedPresetDetail = new TextBlock {
                Text = "+5.5dB Chest Warmth • -3.0dB Mud Cut • Deep Fullness in the Yellow Sweet Spot",
                FontSize = 9.5,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(MediaColor.FromRgb(226, 232, 240))
            };
            pcDetailBox.Child = selectedPresetDetail;
            pcStack.Children.Add(pcDetailBox);

            WpfGrid deckGrid = new WpfGrid();
            // Five equal star columns, one per tile. The count 5 must match the loop below and the
            // sizes of presetDeckSymbols, presetShortLabels and the three presetDeck arrays, or
            // indexing throws IndexOutOfRangeException.
            for (int i = 0; i < 5; i++) deckGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            for (int i = 0; i < 5; i++) {
                // Copies the counter because a C# for-loop variable is one variable shared by all
                // iterations. Without the copy, every tile's handler would see the final value 5
                // and call SelectPreset(5).
                int index = i;
                // Inner sides get 2.5-pixel margins, giving a 5-pixel gap between neighbouring
                // tiles while the outer edges stay flush. Tile 0 gets (0, 0, 2.5, 0), tiles 1 to 3
                // get 2.5 on both sides, and tile 4 gets (2.5, 0, 0, 0).
                var btn = new Border {
                    Height = 52,
                    CornerRadius = new CornerRadius(12),
                    Margin = new WpfThickness(i == 0 ? 0 : 2.5, 0, i == 4 ? 0 : 2.5, 0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Background = new SolidColorBrush(MediaColor.FromRgb(15, 23, 42)),
                    BorderThickness = new WpfThickness(1),
                    BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85))
                };

                var tile = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = WpfHorizontalAlignment.Center };
                var iconTxt = new TextBlock { 
                    Text = presetDeckSymbols[i], 
                    FontSize = 15, 
                    HorizontalAlignment = WpfHorizontalAlignment.Center,
                    Margin = new WpfThickness(0, 0, 0, 2)
                };
                var labelTxt = new TextBlock { 
                    Text = presetShortLabels[i], 
                    FontSize = 9.5, 
                    FontWeight = FontWeights.Bold, 
                    Foreground = new SolidColorBrush(MediaColor.FromRgb(148, 163, 184)),
                    HorizontalAlignment = WpfHorizontalAlignment.Center
                };

                tile.Children.Add(iconTxt);
                tile.Children.Add(labelTxt);
                btn.Child = tile;
                btn.PreviewMouseDown += (s, e) => { if (e.ChangedButton == System.Windows.Input.MouseButton.Left) SelectPreset(index); };

                // The border, icon and label of tile i are stored at the same index in three
                // parallel arrays, so one preset index reaches every part of its tile.
                presetDeckBtns[i] = btn;
                presetDeckIcons[i] = iconTxt;
                presetDeckLabels[i] = labelTxt;

                WpfGrid.SetColumn(btn, i);
                deckGrid.Children.Add(btn);
            }
            pcStack.Children.Add(deckGrid);
            presetCard.Child = pcStack;
            mainDashboardLayout.Children.Add(presetCard);

            // ---------------- 2. Live Input Meter + Headroom ----------------
            Border meterCard = CreateCrispCard();
            StackPanel mcStack = new StackPanel();

            // micHdr also has no columns. The label stack on the left and the calibrate button
            // with the dBFS readout on the right share one cell, separated only by alignment.
            WpfGrid micHdr = new WpfGrid { Margin = new WpfThickness(0, 0, 0, 6) };
            var mcHdrLeft = new StackPanel { Orientation = WpfOrientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var mcLabel = new TextBlock { Text = "MIC LEVEL", FontSize = 10, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(MediaColor.FromRgb(148, 163, 184)), VerticalAlignment = System.Windows.VerticalAlignment.Center };
            mcHdrLeft.Children.Add(mcLabel);
            mcHdrLeft.Children.Add(CreateHelpBadge("Live hardware microphone input level (40 FPS WASAPI).\nTarget: Upper Green / Yellow zone (-18 to -12 dBFS) during normal speech."));
            micHdr.Children.Add(mcHdrLeft);

            StackPanel mcHdrRight = new StackPanel { Orientation = WpfOrientation.Horizontal, HorizontalAlignment = WpfHorizontalAlignment.Right };
            
            btnQuickCalib = new Border {
                CornerRadius = new CornerRadius(6),
                Background = new LinearGradientBrush(MediaColor.FromRgb(14, 165, 233), MediaColor.FromRgb(2, 132, 199), 45),
                Padding = new WpfThickness(8, 3, 8, 3),
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new WpfThickness(0, 0, 8, 0)
            };
            // The caption is chosen once, from hasCompletedOnboarding at build time. Keeping
            // txtQuickCalib in a field is what allows the caption to change without rebuilding.
            txtQuickCalib = new TextBlock { Text = hasCompletedOnboarding ? " Re-Calibrate" : " Calibrate", FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = System.Windows.Media.Brushes.White };
            btnQuickCalib.Child = txtQuickCalib;
            // Uses MouseDown with no button check, so any mouse button opens calibration, unlike
            // the left-only tiles. The onboarding view is shown and the dashboard collapsed before
            // GoToWizardStep(3) runs. onboardingLayout must exist by the time of the click, or the
            // handler throws NullReferenceException.
            btnQuickCalib.MouseDown += (s, e) => {
                onboardingLayout.Visibility = Visibility.Visible;
                mainDashboardLayout.Visibility = Visibility.Collapsed;
                GoToWizardStep(3);
            };
            mcHdrRight.Children.Add(btnQuickCalib);

            // meterDbValText is the numeric readout beside the calibrate button; its green
            // starting text shows until a level is written into it.
            meterDbValText = new TextBlock { 
                Text = "-18.2 dBFS", 
                FontSize = 10.5, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(52, 211, 153)), 
                VerticalAlignment = System.Windows.VerticalAlignment.Center 
            };
            mcHdrRight.Children.Add(meterDbValText);
            micHdr.Children.Add(mcHdrRight);
            mcStack.Children.Add(micHdr);

            // An 8-pixel track with ClipToBounds set, so the 12-pixel thumb, which is taller than
            // the track, is cut to the track's rectangle instead of spilling over the neighbouring
            // rows.
            Border meterTrack = new Border {
                Height = 8,
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(MediaColor.FromRgb(15, 23, 42)),
                BorderThickness = new WpfThickness(1),
                BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85)),
                Margin = new WpfThickness(0, 0, 0, 4),
                ClipToBounds = true
            };
            Grid meterGrid = new Grid();
            // The fill is left-aligned with an explicit Width, so the level is shown by changing
            // that Width. The gradient uses coordinates relative to the fill itself, so the stops
            // at 0, 0.60, 0.85 and 1.0 stretch over the fill's own width. At width 140, the amber
            // stop sits 0.85 × 140 = 119 pixels from the left.
            liveMeterGradFill = new Rectangle {
                HorizontalAlignment = WpfHorizontalAlignment.Left,
                Width = 140,
                Fill = new LinearGradientBrush {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = new GradientStopCollection {
                        new GradientStop(MediaColor.FromRgb(56, 189, 248), 0.0),
                        new GradientStop(MediaColor.FromRgb(16, 185, 129), 0.60),
                        new GradientStop(MediaColor.FromRgb(245, 158, 11), 0.85),
                        new GradientStop(MediaColor.FromRgb(239, 68, 68), 1.0)
                    }
                }
            };
            meterGrid.Children.Add(liveMeterGradFill);
            // The left margin of 134 equals the fill width of 140 minus half the thumb's 12-pixel
            // width. This centres the thumb on the fill's right end, so code that changes the fill
            // width must shift this margin by the same amount.
            liveMeterThumb = new Border {
                Width = 12,
                Height = 12,
                CornerRadius = new CornerRadius(6),
                Background = System.Windows.Media.Brushes.White,
                BorderBrush = new SolidColorBrush(MediaColor.FromRgb(14, 165, 233)),
                BorderThickness = new WpfThickness(1.5),
                HorizontalAlignment = WpfHorizontalAlignment.Left,
                Margin = new WpfThickness(134, -2, 0, 0)
            };
            meterGrid.Children.Add(liveMeterThumb);
            meterTrack.Child = meterGrid;
            mcStack.Children.Add(meterTrack);

            // Broadcast-scale axis ruler reference
            WpfGrid axisScaleGrid = new WpfGrid { Margin = new WpfThickness(0, 0, 0, 10) };
            // The three axis labels share one cell and are placed only by Left, Center and Right
            // alignment. They therefore mark the track's ends and middle, not exact decibel
            // positions.
            var leftAxLabel = new TextBlock { 
                Text = "-60dB", 
                FontSize = 8.5, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(100, 116, 139)),
                HorizontalAlignment = WpfHorizontalAlignment.Left
            };
            // The negative left margin pulls this middle label to the left of the row's true
            // centre.
            var midAxLabel = new TextBlock { 
                Text = "-24dB", 
                FontSize = 8.5, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(100, 116, 139)),
                HorizontalAlignment = WpfHorizontalAlignment.Center,
                Margin = new WpfThickness(-40, 0, 0, 0)
            };
            var rightAxLabel = new TextBlock { 
                Text = "-9.0dB (Yellow) 0dB", 
                FontSize = 8.5, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(100, 116, 139)),
                HorizontalAlignment = WpfHorizontalAlignment.Right
            };
            axisScaleGrid.Children.Add(leftAxLabel);
            axisScaleGrid.Children.Add(midAxLabel);
            axisScaleGrid.Children.Add(rightAxLabel);
            mcStack.Children.Add(axisScaleGrid);

            // Subtle structural separation divider
            Border meterDivider = new Border {
                Height = 1,
                Background = new SolidColorBrush(MediaColor.FromRgb(30, 41, 59)),
                Margin = new WpfThickness(0, 0, 0, 10)
            };
            mcStack.Children.Add(meterDivider);

            // Same 1-star, 10-pixel, 1-star layout as the master switch row, with the noise block
            // in column 0 and the ducking block in column 2.
            WpfGrid defenseDuckGrid = new WpfGrid();
            defenseDuckGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            defenseDuckGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Pixel) });
            defenseDuckGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Block 1: Noise Defense Engine (3-Stage Segmented Dials)
            Border noiseBlock = new Border {
                Background = new SolidColorBrush(MediaColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85)),
                BorderThickness = new WpfThickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new WpfThickness(8, 7, 8, 7)
            };
            StackPanel noiseStack = new StackPanel();
            WpfGrid noiseHdr = new WpfGrid { Margin = new WpfThickness(0, 0, 0, 4) };
            StackPanel noiseHdrLeft = new StackPanel { Orientation = WpfOrientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var noiseLabel = new TextBlock { Text = "Noise Defense", FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = System.Windows.Media.Brushes.White };
            noiseHdrLeft.Children.Add(noiseLabel);
            noiseHdrLeft.Children.Add(CreateHelpBadge("3-Stage Acoustic Noise Defense [Ctrl+Shift+S]:\n• Gate: 0% Tone Loss Studio Noise Gate (purest vocal warmth, mutes silence)\n• HWY: Speex -28dB + 75Hz High-Pass Cut (deletes freeway/traffic & AC hum without losing chest body)\n• AI: RNNoise Neural Network (aggressive defense for loud mechanical keyboards & fan roar)"));
            noiseHdr.Children.Add(noiseHdrLeft);
            noiseStack.Children.Add(noiseHdr);

            WpfGrid noiseDialGrid = new WpfGrid { Margin = new WpfThickness(0, 1, 0, 2) };
            for (int i = 0; i < 3; i++) noiseDialGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Label order sets the mode number: Gate is 0, Highway 1 and AI 2. The loop passes
            // that index straight to SetNoiseMode, so reordering the labels changes which mode
            // each segment selects.
            string[] noiseModeLabels = { "Gate", "Highway", "AI" };
            for (int i = 0; i < 3; i++) {
                // Copied for the same loop-capture reason as the preset tiles, so each handler
                // keeps its own mode number.
                int mode = i;
                // Inner sides get 1-pixel margins, making a 2-pixel gap between segments, while
                // the first and third segments stay flush with the block edges.
                var b = new Border { 
                    Height = 20, 
                    CornerRadius = new CornerRadius(5), 
                    Margin = new WpfThickness(i==0 ? 0 : 1, 0, i==2 ? 0 : 1, 0), 
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Background = new SolidColorBrush(MediaColor.FromRgb(30, 41, 59)),
                    BorderThickness = new WpfThickness(1),
                    BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85))
                };
                var t = new TextBlock { 
                    Text = noiseModeLabels[i], 
                    FontSize = 8.5, 
                    FontWeight = FontWeights.Bold, 
                    Foreground = new SolidColorBrush(MediaColor.FromRgb(148, 163, 184)), 
                    HorizontalAlignment = WpfHorizontalAlignment.Center, 
                    VerticalAlignment = System.Windows.VerticalAlignment.Center 
                };
                b.Child = t;
                b.PreviewMouseDown += (s, e) => { if (e.ChangedButton == System.Windows.Input.MouseButton.Left) SetNoiseMode(mode); };
                // Each segment's border and label are stored at the mode's index, so the active
                // mode can be restyled through that index. Both arrays need at least three slots.
                noiseSegmentBtns[i] = b;
                noiseSegmentLabels[i] = t;
                WpfGrid.SetColumn(b, i);
                noiseDialGrid.Children.Add(b);
            }
            noiseStack.Children.Add(noiseDialGrid);

            // noiseStatusText is kept in a field so it can be rewritten. Its starting text and
            // green colour describe the Gate choice at index 0.
            noiseStatusText = new TextBlock { 
                Text = "Studio Gate • 0% Tone Loss", 
                FontSize = 8.5, 
                FontWeight = FontWeights.SemiBold, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(52, 211, 153)),
                Margin = new WpfThickness(0, 2, 0, 0)
            };
            noiseStack.Children.Add(noiseStatusText);
            noiseBlock.Child = noiseStack;
            WpfGrid.SetColumn(noiseBlock, 0);
            defenseDuckGrid.Children.Add(noiseBlock);

            // Block 2: Auto-Ducking BGM Attenuation
            Border duckBlock = new Border {
                Background = new SolidColorBrush(MediaColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85)),
                BorderThickness = new WpfThickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new WpfThickness(8, 7, 8, 7)
            };
            StackPanel duckStack = new StackPanel();
            WpfGrid duckHdr = new WpfGrid { Margin = new WpfThickness(0, 0, 0, 4) };
            StackPanel duckHdrLeft = new StackPanel { Orientation = WpfOrientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var duckLabel = new TextBlock { Text = "Auto-Duck (BGM Dip)", FontSize = 10.5, FontWeight = FontWeights.Bold, Foreground = System.Windows.Media.Brushes.White };
            duckHdrLeft.Children.Add(duckLabel);
            duckHdrLeft.Children.Add(CreateHelpBadge("BGM / Game Audio Auto-Ducking [Ctrl+Shift+D]:\n• OFF: Game & Music play at normal volume.\n• -6dB: Subtle dip for Just Chatting & podcasts.\n• -12dB: Broadcast dip for Twitch gaming & Spotify (Recommended).\n• -18dB: Heavy cinema dip for loud gameplay commentary."));
            duckHdr.Children.Add(duckHdrLeft);
            duckStack.Children.Add(duckHdr);

            WpfGrid duckSegGrid = new WpfGrid { Margin = new WpfThickness(0, 1, 0, 2) };
            for (int i = 0; i < 4; i++) duckSegGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Level index follows label order: OFF is 0, -6dB is 1, -12dB is 2 and -18dB is 3.
            // SetDuckingLevel receives this index, not a decibel value.
            string[] duckLevelLabels = { "OFF", "-6dB", "-12dB", "-18dB" };
            for (int i = 0; i < 4; i++) {
                int lvl = i;
                // With four segments the last one is i == 3, so the right-margin test uses 3 where
                // the noise loop used 2. This keeps the last segment flush with the block edge.
                var b = new Border { 
                    Height = 20, 
                    CornerRadius = new CornerRadius(5), 
                    Margin = new WpfThickness(i==0 ? 0 : 1, 0, i==3 ? 0 : 1, 0), 
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Background = new SolidColorBrush(MediaColor.FromRgb(30, 41, 59)),
                    BorderThickness = new WpfThickness(1),
                    BorderBrush = new SolidColorBrush(MediaColor.FromRgb(51, 65, 85))
                };
                var t = new TextBlock { 
                    Text = duckLevelLabels[i], 
                    FontSize = 8.5, 
                    FontWeight = FontWeights.Bold, 
                    Foreground = new SolidColorBrush(MediaColor.FromRgb(148, 163, 184)), 
                    HorizontalAlignment = WpfHorizontalAlignment.Center, 
                    VerticalAlignment = System.Windows.VerticalAlignment.Center 
                };
                b.Child = t;
                b.PreviewMouseDown += (s, e) => { if (e.ChangedButton == System.Windows.Input.MouseButton.Left) SetDuckingLevel(lvl); };
                // duckSegmentBtns and duckSegmentLabels need at least four slots, indexed by
                // ducking level.
                duckSegmentBtns[i] = b;
                duckSegmentLabels[i] = t;
                WpfGrid.SetColumn(b, i);
                duckSegGrid.Children.Add(b);
            }
            duckStack.Children.Add(duckSegGrid);

            // The starting text describes the -12dB choice at index 2, not the OFF segment at
            // index 0.
            duckStatusText = new TextBlock { 
                Text = "Broadcast • -12dB (Game)", 
                FontSize = 8.5, 
                FontWeight = FontWeights.SemiBold, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(56, 189, 248)),
                Margin = new WpfThickness(0, 2, 0, 0)
            };
            duckStack.Children.Add(duckStatusText);
            duckBlock.Child = duckStack;
            WpfGrid.SetColumn(duckBlock, 2);
            defenseDuckGrid.Children.Add(duckBlock);

            mcStack.Children.Add(defenseDuckGrid);
            meterCard.Child = mcStack;
            mainDashboardLayout.Children.Add(meterCard);

            // ---------------- 3. OBS Studio Live Filter Matrix ----------------
            Border obsCard = CreateCrispCard();
            StackPanel obsStack = new StackPanel();

            WpfGrid obsHeaderGrid = new WpfGrid { Margin = new WpfThickness(0, 0, 0, 6) };
            StackPanel obsHeaderLeft = new StackPanel { Orientation = WpfOrientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            var obsIcon = new TextBlock { Text = "", FontSize = 12, Margin = new WpfThickness(0, 0, 6, 0) };
            var obsTitle = new TextBlock { Text = "OBS Studio Live Filter Matrix", FontSize = 11.5, FontWeight = FontWeights.Bold, Foreground = System.Windows.Media.Brushes.White };
            obsHeaderLeft.Children.Add(obsIcon);
            obsHeaderLeft.Children.Add(obsTitle);
            obsHeaderLeft.Children.Add(CreateHelpBadge("Real-time synchronized OBS Studio audio chain.\nStreamTune creates filters on launch and completely purges them from OBS on exit."));
            obsHeaderGrid.Children.Add(obsHeaderLeft);
            obsStack.Children.Add(obsHeaderGrid);

            // Flat vertical list of filter rows
            obsStack.Children.Add(CreateFilterRow("Noise Defense Engine", "Studio Gate Only (0% Tone Loss)", out filterNoiseStat));
            obsStack.Children.Add(CreateFilterRow("Studio Vocal EQ", "+8.0dB Chest Warmth (Full Body)", out filterEqStat));
            obsStack.Children.Add(CreateFilterRow("Broadcast Compressor", "+4.0dB Broadcast Glue (Rich)", out filterCompStat));
            obsStack.Children.Add(CreateFilterRow("Studio Noise Gate", "Soft Studio Gate (-32dB)", out filterGateStat));
            obsStack.Children.Add(CreateFilterRow("BGM Auto-Ducker", "Broadcast (-12dB Dip)", out filterDuckStat));

            obsCard.Child = obsStack;
            mainDashboardLayout.Children.Add(obsCard);

            // System status banner
            Border systemLogBanner = new Border {
                Background = new SolidColorBrush(MediaColor.FromRgb(15, 23, 42)),
                BorderBrush = new SolidColorBrush(MediaColor.FromRgb(30, 41, 59)),
                BorderThickness = new WpfThickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new WpfThickness(12, 9, 12, 9),
                Margin = new WpfThickness(0, 8, 0, 0)
            };
            // A star column for the status text and an Auto column sized to the right-hand label.
            // The left part takes whatever width remains after statusRight is measured.
            WpfGrid systemLogGrid = new WpfGrid();
            systemLogGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            systemLogGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            StackPanel statusLeft = new StackPanel { Orientation = WpfOrientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            // statusDot and statusText are locals and are not stored in any field, so no field
            // reference exists for changing them after building.
            var statusDot = new Border { Width = 6, Height = 6, CornerRadius = new CornerRadius(3), Background = new SolidColorBrush(MediaColor.FromRgb(52, 211, 153)), Margin = new WpfThickness(0, 0, 6, 0) };
            var statusText = new TextBlock { 
                Text = "48kHz WASAPI Direct • 0.0ms Added Latency", 
                FontSize = 9.5, 
                FontWeight = FontWeights.SemiBold, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(148, 163, 184)) 
            };
            statusLeft.Children.Add(statusDot);
            statusLeft.Children.Add(statusText);
            systemLogGrid.Children.Add(statusLeft);

            var statusRight = new TextBlock { 
                Text = "CPU < 0.05% • 64-Bit DSP", 
                FontSize = 9, 
                FontWeight = FontWeights.Bold, 
                Foreground = new SolidColorBrush(MediaColor.FromRgb(56, 189, 248)), 
                HorizontalAlignment = WpfHorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Center 
            };
            // statusRight goes in the Auto column, while statusLeft, with no column set, defaults
            // to column 0.
            WpfGrid.SetColumn(statusRight, 1);
            systemLogGrid.Children.Add(statusRight);

            systemLogBanner.Child = systemLogGrid;
            // Added last, so the banner sits at the bottom of the dashboard stack, below the
            // filter summary card.
            mainDashboardLayout.Children.Add(systemLogBanner);
        }
    }
}
