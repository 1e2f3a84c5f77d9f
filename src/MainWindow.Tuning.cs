/*
 * Keeps the control panel's preset, noise-defense and ducking selectors in step with three integer
 * selections, and pushes the resulting microphone filter chain to the broadcasting app. Each Set
 * method stores a new selection and restyles the matching button row and status texts. Only while
 * isTunedActive is true does it then call ApplyPresetToObs with currentPresetIndex, so the app
 * picks up the change at once. ApplyPresetToObs opens a new local websocket connection on every
 * call and identifies itself. It then creates the named filters, moves the EQ and sends one batch
 * of settings and enable flags built from the preset index, noiseDefenseMode and duckingLevel. A
 * last batch turns desktop-audio ducking on or off.
 */
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace StreamTunePro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Restyles the five preset deck buttons. Only the one at currentPresetIndex gets the
        /// sky-blue gradient, a 1.5 border and a white label, and the rest get the dark fill, a
        /// 1-unit border and a grey label. Both arrays are indexed 0 to 4 with no null test, so
        /// they must hold five live elements before this runs. An index outside 0–4 leaves every
        /// button unhighlighted.
        /// </summary>
        private void UpdatePresetDeckStyle()
        {
            // Every button is rewritten on each pass, so a previously selected one is reset
            // without the old index being tracked.
            for (int i = 0; i < 5; i++)
            {
                if (i == currentPresetIndex)
                {
                    presetDeckBtns[i].Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45);
                    presetDeckBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                    presetDeckBtns[i].BorderThickness = new Thickness(1.5);
                    presetDeckLabels[i].Foreground = System.Windows.Media.Brushes.White;
                }
                else
                {
                    presetDeckBtns[i].Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));
                    presetDeckBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                    presetDeckBtns[i].BorderThickness = new Thickness(1);
                    presetDeckLabels[i].Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                }
            }
        }

        /// <summary>
        /// Cycles the noise mode 0→1→2→0. For example, mode 2 gives (2 + 1) % 3 = 0, which is
        /// Studio again.
        /// </summary>
        private void ToggleNoiseMode()
        {
            SetNoiseMode((noiseDefenseMode + 1) % 3);
        }

        /// <summary>
        /// Stores the mode with no range check and restyles before anything is sent, so the UI
        /// changes even if the app is never reached. A value outside 0–2 highlights no segment and
        /// leaves the status texts as they were. In ApplyPresetToObs it also matches none of the
        /// noise branches, so suppression stays disabled.
        /// </summary>
        private void SetNoiseMode(int mode)
        {
            noiseDefenseMode = mode;
            UpdateNoiseModeStyle();
            // Only while tuning is active is the whole chain re-sent; a change made before tuning
            // affects the UI until the next ApplyPresetToObs call.
            if (isTunedActive)
            {
                ApplyPresetToObs(currentPresetIndex);
            }
        }

        private void UpdateNoiseModeStyle()
        {
            // Highlight physical segment buttons
            for (int i = 0; i < 3; i++)
            {
                // Unassigned segments are skipped, so this can run before every control exists.
                if (noiseSegmentBtns[i] == null || noiseSegmentLabels[i] == null) continue;
                if (i == noiseDefenseMode)
                {
                    // Each mode has its own color: 0 is emerald, 1 sky blue and 2 violet. The same
                    // hues are reused for the status texts below and for ducking levels 1–3.
                    switch (i)
                    {
                        case 0:
                            noiseSegmentBtns[i].Background = new LinearGradientBrush(Color.FromRgb(16, 185, 129), Color.FromRgb(5, 150, 105), 45);
                            noiseSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                            noiseSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                        case 1:
                            noiseSegmentBtns[i].Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45);
                            noiseSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                            noiseSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                        case 2:
                            noiseSegmentBtns[i].Background = new LinearGradientBrush(Color.FromRgb(139, 92, 246), Color.FromRgb(109, 40, 217), 45);
                            noiseSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(168, 85, 247));
                            noiseSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                    }
                }
                else
                {
                    noiseSegmentBtns[i].Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));
                    noiseSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                    noiseSegmentLabels[i].Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                }
            }

            // Sets both the main status line and the filter summary, skipping whichever is null. A
            // mode outside 0–2 matches no case and leaves the earlier text in place.
            switch (noiseDefenseMode)
            {
                case 0:
                    if (noiseStatusText != null)
                    {
                        noiseStatusText.Text = "Studio Gate • 0% Tone Loss";
                        noiseStatusText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    }
                    if (filterNoiseStat != null)
                    {
                        filterNoiseStat.Text = "Studio Gate (0% Tone Loss)";
                        filterNoiseStat.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    }
                    break;
                case 1:
                    if (noiseStatusText != null)
                    {
                        noiseStatusText.Text = "Highway • Speex -28dB + 75Hz";
                        noiseStatusText.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                    }
                    if (filterNoiseStat != null)
                    {
                        filterNoiseStat.Text = "Highway Speex -28dB (Active)";
                        filterNoiseStat.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                    }
                    break;
                case 2:
                    if (noiseStatusText != null)
                    {
                        noiseStatusText.Text = "AI Deep Clean • RNNoise";
                        noiseStatusText.Foreground = new SolidColorBrush(Color.FromRgb(168, 85, 247));
                    }
                    if (filterNoiseStat != null)
                    {
                        filterNoiseStat.Text = "AI RNNoise Neural (Active)";
                        filterNoiseStat.Foreground = new SolidColorBrush(Color.FromRgb(168, 85, 247));
                    }
                    break;
            }
        }

        /// <summary>
        /// Cycles ducking 0→1→2→3→0. From level 3, (3 + 1) % 4 = 0 switches ducking off.
        /// </summary>
        private void ToggleAutoDuckSwitch()
        {
            SetDuckingLevel((duckingLevel + 1) % 4);
        }

        /// <summary>
        /// Follows the same order as SetNoiseMode: store, restyle, then re-send the chain only
        /// while isTunedActive is true.
        /// </summary>
        private void SetDuckingLevel(int lvl)
        {
            duckingLevel = lvl;
            // isAutoDuckOn is derived here and is true exactly when the level is positive; a
            // negative value also counts as off. ApplyPresetToObs checks both isAutoDuckOn and
            // duckingLevel.
            isAutoDuckOn = duckingLevel > 0;
            UpdateAutoDuckSwitchStyle();
            if (isTunedActive)
            {
                ApplyPresetToObs(currentPresetIndex);
            }
        }

        private void UpdateAutoDuckSwitchStyle()
        {
            // Highlight physical segment buttons
            for (int i = 0; i < 4; i++)
            {
                if (duckSegmentBtns[i] == null || duckSegmentLabels[i] == null) continue;
                if (i == duckingLevel)
                {
                    // Unlike the noise row, the selected segment at level 0 gets a neutral slate
                    // highlight instead of a color, so "off" still shows as the chosen segment.
                    // Levels 1–3 use emerald, sky blue and violet.
                    switch (i)
                    {
                        case 1:
                            duckSegmentBtns[i].Background = new LinearGradientBrush(Color.FromRgb(16, 185, 129), Color.FromRgb(5, 150, 105), 45);
                            duckSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                            duckSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                        case 2:
                            duckSegmentBtns[i].Background = new LinearGradientBrush(Color.FromRgb(14, 165, 233), Color.FromRgb(2, 132, 199), 45);
                            duckSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                            duckSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                        case 3:
                            duckSegmentBtns[i].Background = new LinearGradientBrush(Color.FromRgb(139, 92, 246), Color.FromRgb(109, 40, 217), 45);
                            duckSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(168, 85, 247));
                            duckSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                        default: // 0
                            duckSegmentBtns[i].Background = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                            duckSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(71, 85, 105));
                            duckSegmentLabels[i].Foreground = System.Windows.Media.Brushes.White;
                            break;
                    }
                }
                else
                {
                    duckSegmentBtns[i].Background = new SolidColorBrush(Color.FromRgb(15, 23, 42));
                    duckSegmentBtns[i].BorderBrush = new SolidColorBrush(Color.FromRgb(51, 65, 85));
                    duckSegmentLabels[i].Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                }
            }

            // The default case covers level 0 and any value outside 1–3, so an out-of-range level
            // reads as bypass in both status texts.
            switch (duckingLevel)
            {
                case 1:
                    if (duckStatusText != null)
                    {
                        duckStatusText.Text = "Subtle • -6dB (Chat)";
                        duckStatusText.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    }
                    if (filterDuckStat != null)
                    {
                        filterDuckStat.Text = "Subtle (-6dB Dip)";
                        filterDuckStat.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                    }
                    break;
                case 2:
                    if (duckStatusText != null)
                    {
                        duckStatusText.Text = "Broadcast • -12dB (Game)";
                        duckStatusText.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                    }
                    if (filterDuckStat != null)
                    {
                        filterDuckStat.Text = "Broadcast (-12dB Dip)";
                        filterDuckStat.Foreground = new SolidColorBrush(Color.FromRgb(56, 189, 248));
                    }
                    break;
                case 3:
                    if (duckStatusText != null)
                    {
                        duckStatusText.Text = "Heavy • -18dB (Cinema)";
                        duckStatusText.Foreground = new SolidColorBrush(Color.FromRgb(168, 85, 247));
                    }
                    if (filterDuckStat != null)
                    {
                        filterDuckStat.Text = "Heavy (-18dB Deep Dip)";
                        filterDuckStat.Foreground = new SolidColorBrush(Color.FromRgb(168, 85, 247));
                    }
                    break;
                default:
                    if (duckStatusText != null)
                    {
                        duckStatusText.Text = "OFF • Normal Volume";
                        duckStatusText.Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                    }
                    if (filterDuckStat != null)
                    {
                        filterDuckStat.Text = "Bypass (Full Volume)";
                        filterDuckStat.Foreground = new SolidColorBrush(Color.FromRgb(148, 163, 184));
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread over a new connection each time, so every
        /// change costs a connect, a handshake and several blocking reads. index picks one of five
        /// voice presets (0–4). The result also depends on noiseDefenseMode, duckingLevel,
        /// isAutoDuckOn and isTunedActive as they stand when the call is made.
        /// </summary>
        private void ApplyPresetToObs(int index)
        {
            // Any exception lands in the empty catch at the end, for example no listener on port
            // 4455, a read that passes the timeout, or a failure in the helper calls. The method
            // then returns silently and the UI keeps its new selection whether or not the app was
            // updated.
            try
            {
                // 1. Connect to OBS WebSocket v5
                using (TcpClient client = new TcpClient("127.0.0.1", 4455))
                {
                    // The nested usings dispose the stream first and then the client, which closes
                    // the connection at the end of every call.
                    using (NetworkStream stream = client.GetStream())
                    {
                        // The timeouts are set before any read or write, so they govern every
                        // later Write and Read on this connection; 2000 is milliseconds.
                        client.ReceiveTimeout = 2000;
                        client.SendTimeout = 2000;

                        // Handshake
                        string handshake = "GET / HTTP/1.1\r\n" +
                                           "Host: 127.0.0.1:4455\r\n" +
                                           "Upgrade: websocket\r\n" +
                                           "Connection: Upgrade\r\n" +
                                           "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\n" +
                                           "Sec-WebSocket-Version: 13\r\n\r\n";
                        // The upgrade request is plain HTTP text sent as UTF-8 bytes without
                        // websocket framing. Only messages sent after the upgrade go through
                        // SendWsFrame.
                        byte[] handshakeBytes = Encoding.UTF8.GetBytes(handshake);
                        stream.Write(handshakeBytes, 0, handshakeBytes.Length);

                        // Read HTTP response up to its empty line
                        // The server's reply is discarded. Neither the status line nor any header
                        // is checked, so the code moves on whatever arrives.
                        ReadHttpReply(stream);

                        // Read OBS WebSocket 'Hello' message
                        // Nothing from the greeting feeds the Identify below, which carries only
                        // rpcVersion.
                        ReadObsMessage(stream, 0, null);

                        // Send 'Identify' message
                        string identify = "{\"op\":1,\"d\":{\"rpcVersion\":1}}";
                        // Op 1 is the identify step, and it must come before every op 6 and op 8
                        // message on this connection.
                        SendWsFrame(stream, identify);

                        // Read 'Identified' message
                        // The identify reply is consumed and not inspected.
                        ReadObsMessage(stream, 2, null);

                        // 2. Resolve Mic name
                        string mic = ResolveMicSource(stream);

                        // 3. Batch Request 1: Create missing high-end filters
                        string createBatch = "{\"op\":8,\"d\":{\"requestId\":\"batch_init\",\"haltOnFailure\":false,\"executionType\":0,\"requests\":[" +
                            "{\"requestType\":\"CreateSourceFilter\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"0. AI Noise Suppression (RNNoise)\",\"filterKind\":\"noise_suppress_filter_v2\",\"filterSettings\":{\"method\":\"rnnoise\"}}}," +
                            "{\"requestType\":\"CreateSourceFilter\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"0b. Deep Clean (RNNoise x2)\",\"filterKind\":\"noise_suppress_filter_v2\",\"filterSettings\":{\"method\":\"rnnoise\"}}}," +
                            "{\"requestType\":\"CreateSourceFilter\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"1. Studio Noise Gate\",\"filterKind\":\"noise_gate_filter\",\"filterSettings\":{\"open_threshold\":-32.0,\"close_threshold\":-38.0,\"attack_time\":10,\"hold_time\":150,\"release_time\":100}}}," +
                            "{\"requestType\":\"CreateSourceFilter\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"2. Studio Vocal EQ\",\"filterKind\":\"basic_eq_filter\",\"filterSettings\":{\"low\":-1.5,\"mid\":1.0,\"high\":4.5}}}," +
                            "{\"requestType\":\"CreateSourceFilter\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"3. Broadcast Compressor\",\"filterKind\":\"compressor_filter\",\"filterSettings\":{\"ratio\":3.0,\"threshold\":-20.0,\"output_gain\":4.5,\"attack_time\":15,\"release_time\":100}}}," +
                            "{\"requestType\":\"CreateSourceFilter\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"4. Hard Limiter\",\"filterKind\":\"limiter_filter\",\"filterSettings\":{\"threshold\":-1.5,\"release_time\":50}}}" +
                            "]}}";
                        // Creates all six filters on the mic source with haltOnFailure false, so a
                        // create that fails, such as one whose name already exists, does not stop
                        // the later requests. The initial settings here match the defaults
                        // assigned below, so a newly created filter already holds the base values
                        // before the apply batch overlays the preset.
                        SendWsFrame(stream, createBatch);

                        // The batch reply is waited for and discarded; the per-request results
                        // are not examined.
                        ReadObsMessage(stream, 9, "batch_init");

                        // 4. Sequential EQ Index positioning: Place Vocal EQ at index 3 (before Compressor) before updating EQ settings
                        string moveEqReq = "{\"op\":6,\"d\":{\"requestType\":\"SetSourceFilterIndex\",\"requestId\":\"idx_eq\",\"requestData\":{\"sourceName\":\"" + mic + "\",\"filterName\":\"2. Studio Vocal EQ\",\"filterIndex\":3}}}";
                        // Op 6 sends a single request rather than a batch. filterIndex counts from
                        // 0. With only these six filters in creation order, AI Noise Suppression
                        // is 0, Deep Clean 1, Noise Gate 2, EQ 3 and Compressor 4, so index 3
                        // keeps the EQ just ahead of the compressor. Other filters already on the
                        // mic can shift those positions.
                        SendWsFrame(stream, moveEqReq);
                        ReadObsMessage(stream, 7, "idx_eq");

                        // 5. Preset Multiple Configuration Profiles (Human Voice High-Fidelity)
                        double c_ratio = 3.0;
                        // These base values apply to any field a preset case leaves alone. Every
                        // case 0–4 overwrites all the compressor, gate, limiter and EQ values, so
                        // these reach the app only when index is outside 0–4.
                        double c_thr = -20.0;
                        double c_out = 4.5;
                        int c_atk = 15;
                        int c_rel = 100;

                        double g_open = -32.0;
                        double g_close = -38.0;
                        int g_atk = 10;
                        int g_hold = 150;
                        int g_rel = 100;

                        double l_thr = -1.5;
                        int l_rel = 50;

                        double eq_low = -1.5;
                        double eq_mid = 1.0;
                        double eq_high = 4.5;

                        // These flags feed the SetSourceFilterEnabled requests. The gate, EQ,
                        // compressor and limiter flags are never changed below, so this method
                        // always enables those four filters.
                        bool rnnoise_on = false;
                        bool rnnoise_x2 = false;
                        bool gate_on = true;
                        bool eq_on = true;
                        bool comp_on = true;
                        bool limiter_on = true;

                        // noise_method and speex_db decide the settings sent to the "0. AI Noise
                        // Suppression" filter; speex_db matters only when noise_method is "speex".
                        string noise_method = "rnnoise";
                        int speex_db = -28;

                        // Assign the preset's configuration, combined with Noise Defense
                        if (noiseDefenseMode == 0) // Studio
                        {
                            // Studio turns both suppression filters off and leaves the gate to
                            // handle noise. noise_method stays "rnnoise", so the disabled filter
                            // still receives rnnoise settings. The summary text is set again here
                            // without its color, which UpdateNoiseModeStyle handles.
                            rnnoise_on = false;
                            rnnoise_x2 = false;
                            if (filterNoiseStat != null) filterNoiseStat.Text = "Studio Gate (0% Tone Loss)";
                        }
                        else if (noiseDefenseMode == 1) // Highway
                        {
                            // Highway enables the first suppression filter but switches its method
                            // to speex at -28, so one filter name serves both methods. Every
                            // preset case replaces the eq_low of -4.0 set here, so it is set
                            // again after the switch.
                            rnnoise_on = true;
                            rnnoise_x2 = false;
                            noise_method = "speex";
                            speex_db = -28;
                            eq_low = -4.0;
                            if (filterNoiseStat != null) filterNoiseStat.Text = "Highway Speex -28dB (Active)";
                        }
                        else if (noiseDefenseMode == 2) // AI Neural
                        {
                            // AI mode enables the same filter with the rnnoise method. The preset
                            // cases also test noiseDefenseMode == 2 to raise the gate thresholds.
                            rnnoise_on = true;
                            rnnoise_x2 = false;
                            noise_method = "rnnoise";
                            if (filterNoiseStat != null) filterNoiseStat.Text = "AI RNNoise Neural (Active)";
                        }

                        // Each case sets every compressor, gate, limiter and EQ value, so the
                        // result does not depend on which preset ran before. The gate's open and
                        // close thresholds always stay 6 dB apart. In presets 0, 2 and 3 both rise
                        // by 4 dB in AI mode: Deep Podcast's -32/-38 becomes -28/-34. Presets 1 and
                        // 4 use -26/-32 in every mode.
                        switch (index)
                        {
                            case 0: // Deep Podcast
                                c_ratio = 3.0;
                                c_thr = -22.0;
                                c_out = 4.5;
                                c_atk = 15;
                                c_rel = 100;
                                g_open = noiseDefenseMode == 2 ? -28.0 : -32.0;
                                g_close = noiseDefenseMode == 2 ? -34.0 : -38.0;
                                g_atk = 10;
                                g_hold = 180;
                                g_rel = 120;
                                l_thr = -1.5;
                                l_rel = 50;
                                eq_low = 3.0;
                                eq_mid = -1.5;
                                eq_high = 3.5;
                                // The filter summaries describe this case's EQ and compressor
                                // choices. They are set only here, so they change only when a call
                                // gets past the connection steps above.
                                if (filterEqStat != null) filterEqStat.Text = "+3.0dB Chest Warmth • -1.5dB Mud Notch";
                                if (filterCompStat != null) filterCompStat.Text = "+4.5dB Broadcast Body (FM Radio)";
                                break;

                            case 1: // Competitive FPS
                                c_ratio = 3.2;
                                c_thr = -20.0;
                                c_out = 4.0;
                                c_atk = 8;
                                c_rel = 60;
                                g_open = -26.0;
                                g_close = -32.0;
                                g_atk = 5;
                                g_hold = 100;
                                g_rel = 70;
                                l_thr = -1.5;
                                l_rel = 40;
                                eq_low = 1.5;
                                eq_mid = -1.0;
                                eq_high = 3.5;
                                if (filterEqStat != null) filterEqStat.Text = "+1.5dB Punch Body • +3.5dB Razor Clarity";
                                if (filterCompStat != null) filterCompStat.Text = "+4.0dB Game Leveler (Punchy & Full)";
                                break;

                            case 2: // The Deep Focus
                                c_ratio = 2.2;
                                c_thr = -16.0;
                                c_out = 2.5;
                                c_atk = 20;
                                c_rel = 140;
                                g_open = noiseDefenseMode == 2 ? -32.0 : -36.0;
                                g_close = noiseDefenseMode == 2 ? -38.0 : -42.0;
                                g_atk = 15;
                                g_hold = 280;
                                g_rel = 180;
                                l_thr = -2.0;
                                l_rel = 60;
                                eq_low = 2.0;
                                eq_mid = 0.0;
                                eq_high = 2.0;
                                if (filterEqStat != null) filterEqStat.Text = "+2.0dB Natural Body • +2.0dB Breath Air";
                                if (filterCompStat != null) filterCompStat.Text = "+2.5dB Transparent Soft Glue";
                                break;

                            case 3: // The Deep Narrator
                                c_ratio = 3.8;
                                c_thr = -24.0;
                                c_out = 5.5;
                                c_atk = 12;
                                c_rel = 120;
                                g_open = noiseDefenseMode == 2 ? -26.0 : -30.0;
                                g_close = noiseDefenseMode == 2 ? -32.0 : -36.0;
                                g_atk = 8;
                                g_hold = 200;
                                g_rel = 140;
                                l_thr = -1.0;
                                l_rel = 50;
                                eq_low = 4.5;
                                eq_mid = -2.0;
                                eq_high = 3.5;
                                if (filterEqStat != null) filterEqStat.Text = "+4.5dB Deep Thunder • +3.5dB Hollywood Air";
                                if (filterCompStat != null) filterCompStat.Text = "+5.5dB Heavy Broadcast Punch";
                                break;

                            case 4: // The Clear Articulator
                                c_ratio = 2.8;
                                c_thr = -18.0;
                                c_out = 3.5;
                                c_atk = 10;
                                c_rel = 70;
                                g_open = -26.0;
                                g_close = -32.0;
                                g_atk = 5;
                                g_hold = 100;
                                g_rel = 80;
                                l_thr = -1.5;
                                l_rel = 45;
                                eq_low = 0.5;
                                eq_mid = 0.0;
                                eq_high = 4.0;
                                if (filterEqStat != null) filterEqStat.Text = "+0.5dB Clean Body • +4.0dB Consonants";
                                if (filterCompStat != null) filterCompStat.Text = "+3.5dB Crisp Diction Leveler";
                                break;
                        }
                        // Highway's low cut (its "+ 75Hz") replaces the preset's low band.
                        if (noiseDefenseMode == 1) eq_low = -4.0;

                        // For Highway this yields {"method":"speex","suppress_level":-28}; every
                        // other mode gets the plain rnnoise object. The doubled braces in
                        // interpolated strings are literal JSON braces.
                        string noiseSettings = (noise_method == "speex") ? $"{{\"method\":\"speex\",\"suppress_level\":{speex_db}}}" : "{\"method\":\"rnnoise\"}";

                        // Batch Request 2: Apply settings and toggle filter enablement
                        string applyBatch = "{\"op\":8,\"d\":{\"requestId\":\"batch_apply\",\"haltOnFailure\":false,\"executionType\":0,\"requests\":[" +
                            $"{{\"requestType\":\"SetSourceFilterSettings\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"0. AI Noise Suppression (RNNoise)\",\"filterSettings\":{noiseSettings},\"overlay\":true}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterSettings\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"2. Studio Vocal EQ\",\"filterSettings\":{{\"low\":{eq_low},\"mid\":{eq_mid},\"high\":{eq_high}}},\"overlay\":true}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterSettings\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"3. Broadcast Compressor\",\"filterSettings\":{{\"ratio\":{c_ratio},\"threshold\":{c_thr},\"output_gain\":{c_out},\"attack_time\":{c_atk},\"release_time\":{c_rel}}},\"overlay\":true}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterSettings\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"1. Studio Noise Gate\",\"filterSettings\":{{\"open_threshold\":{g_open},\"close_threshold\":{g_close},\"attack_time\":{g_atk},\"hold_time\":{g_hold},\"release_time\":{g_rel}}},\"overlay\":true}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterSettings\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"4. Hard Limiter\",\"filterSettings\":{{\"threshold\":{l_thr},\"release_time\":{l_rel}}},\"overlay\":true}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"0. AI Noise Suppression (RNNoise)\",\"filterEnabled\":{(rnnoise_on ? "true" : "false")}}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"0b. Deep Clean (RNNoise x2)\",\"filterEnabled\":{(rnnoise_x2 ? "true" : "false")}}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"1. Studio Noise Gate\",\"filterEnabled\":{(gate_on ? "true" : "false")}}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"2. Studio Vocal EQ\",\"filterEnabled\":{(eq_on ? "true" : "false")}}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"3. Broadcast Compressor\",\"filterEnabled\":{(comp_on ? "true" : "false")}}}}}," +
                            $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{mic}\",\"filterName\":\"4. Hard Limiter\",\"filterEnabled\":{(limiter_on ? "true" : "false")}}}}}" +
                            "]}}";
                        // In this batch the settings requests come before the enable flags.
                        // overlay true merges the listed keys into each filter's current settings
                        // instead of resetting the filter. Doubles use default formatting, so 3.0
                        // is written as 3.
                        SendWsFrame(stream, applyBatch);

                        // The reply to the eleven-request batch is also discarded.
                        ReadObsMessage(stream, 9, "batch_apply");

                        // 6. Auto-Ducking Batch
                        string duckSource = ResolveDesktopAudioSource(stream);
                        // The ducking source is resolved on every call, even when ducking is off,
                        // because the else branch needs it to disable the filter. All three
                        // conditions must hold, so when isTunedActive is false ducking is switched
                        // off even at a positive level.
                        if (isAutoDuckOn && isTunedActive && duckingLevel > 0)
                        {
                            // Sidechain compressor settings based on selected duckingLevel
                            double d_ratio = 7.0;
                            // The starting values equal level 2. Higher levels lower the threshold
                            // and raise the ratio and release: level 1 uses a ratio of 3.5 at -24,
                            // and level 3 uses 14 at -32 with a release of 700.
                            double d_thr = -28.0;
                            int d_atk = 15;
                            int d_rel = 550;

                            if (duckingLevel == 1) // subtle (-6dB)
                            {
                                d_ratio = 3.5;
                                d_thr = -24.0;
                                d_atk = 20;
                                d_rel = 450;
                            }
                            else if (duckingLevel == 2) // broadcast (-12dB - Standard)
                            {
                                d_ratio = 7.0;
                                d_thr = -28.0;
                                d_atk = 15;
                                d_rel = 550;
                            }
                            else if (duckingLevel == 3) // heavy (-18dB)
                            {
                                d_ratio = 14.0;
                                d_thr = -32.0;
                                d_atk = 10;
                                d_rel = 700;
                            }

                            // Create, then set, then enable makes this step repeatable. On first
                            // use the create adds the compressor; on later calls a failing create
                            // does not halt the batch, and the set request carries the new level.
                            // sidechain_source names the mic, so the desktop source is compressed
                            // by the mic signal, and output_gain 0.0 adds no makeup gain.
                            string duckBatch = "{\"op\":8,\"d\":{\"requestId\":\"batch_duck\",\"haltOnFailure\":false,\"executionType\":0,\"requests\":[" +
                                $"{{\"requestType\":\"CreateSourceFilter\",\"requestData\":{{\"sourceName\":\"{duckSource}\",\"filterName\":\"StreamTune Auto-Duck\",\"filterKind\":\"compressor_filter\",\"filterSettings\":{{\"sidechain_source\":\"{mic}\",\"ratio\":{d_ratio},\"threshold\":{d_thr},\"attack_time\":{d_atk},\"release_time\":{d_rel},\"output_gain\":0.0}}}}}}," +
                                $"{{\"requestType\":\"SetSourceFilterSettings\",\"requestData\":{{\"sourceName\":\"{duckSource}\",\"filterName\":\"StreamTune Auto-Duck\",\"filterSettings\":{{\"sidechain_source\":\"{mic}\",\"ratio\":{d_ratio},\"threshold\":{d_thr},\"attack_time\":{d_atk},\"release_time\":{d_rel},\"output_gain\":0.0}},\"overlay\":true}}}}," +
                                $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{duckSource}\",\"filterName\":\"StreamTune Auto-Duck\",\"filterEnabled\":true}}}}" +
                                "]}}";
                            SendWsFrame(stream, duckBatch);

                            // The duck batch reply is consumed and not checked.
                            ReadObsMessage(stream, 9, "batch_duck");
                        }
                        else
                        {
                            // Disable ducking filter
                            string unduck = "{\"op\":8,\"d\":{\"requestId\":\"batch_unduck\",\"haltOnFailure\":false,\"executionType\":0,\"requests\":[" +
                                $"{{\"requestType\":\"SetSourceFilterEnabled\",\"requestData\":{{\"sourceName\":\"{duckSource}\",\"filterName\":\"StreamTune Auto-Duck\",\"filterEnabled\":false}}}}" +
                                "]}}";
                            // Only the enable flag is cleared; the filter and its last settings
                            // stay on the desktop source until the next positive level overwrites
                            // them. If the filter was never created, this request has nothing to
                            // disable, and its reply is discarded like the others.
                            SendWsFrame(stream, unduck);
                            ReadObsMessage(stream, 9, "batch_unduck");
                        }
                    }
                }
            }
            catch { }
        }
    }
}
