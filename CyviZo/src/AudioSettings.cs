/*
 * A window for editing the per-file synthesizer settings shared with the owner window: master
 * gain, four reverb values and four chorus values. It can also preview the selected file with
 * those settings. Each value has a text box and a rotary knob that are kept in step. Text edits
 * are clamped and turned into a knob angle, and knob turns are turned back into a number. The
 * Rotating and TextChanging flags stop each side's handler from echoing the other. Every change is
 * written into currentConfig and, while a preview plays, pushed at once to the live synthesizer,
 * which Play builds and Stop tears down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using LanvaTor;
using LanvaTorSynthWrapper;
using System.IO;

namespace CyviZo
{
    public partial class AudioSettings : Window
    {

        // full sweep of a knob in degrees
        const int RotationAngle = 270;

        /// <summary>
        /// Shared half-second fades. show and hide go between fully transparent and fully opaque. A
        /// new BeginAnimation on the same element replaces the fade already running there, so one
        /// animation object can serve many elements.
        /// </summary>
        DoubleAnimation showOpacityDA = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
        DoubleAnimation hideOpacityDA = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
        /// <summary>
        /// Focus and defocus move between half and full opacity. They are used for hover feedback
        /// and to mark which of play and stop is active.
        /// </summary>
        DoubleAnimation focusOpacityDA = new DoubleAnimation(0.5, 1, new Duration(TimeSpan.FromSeconds(0.5)));
        DoubleAnimation defocusOpacityDA = new DoubleAnimation(1, 0.5, new Duration(TimeSpan.FromSeconds(0.5)));


        // detached configs
        List<SynthesizerAudioConfiguration> lsConfigs;
        /// <summary>
        /// The entry of lsConfigs at the index selected in cbFiles. It stays unset until a file is
        /// selected, and every handler below reads and writes through it.
        /// </summary>
        SynthesizerAudioConfiguration currentConfig;
        /// <summary>
        /// Soundfont loaded into each synthesizer that Play creates.
        /// </summary>
        string SoundfontPath;
        /// <summary>
        /// Created by Play and disposed by Stop. It is bound to the synth of the same preview.
        /// </summary>
        AudioDriver adriver;
        /// <summary>
        /// The owner's file list. Its items are file paths, and item i matches lsConfigs[i] and
        /// cbFiles item i.
        /// </summary>
        ListView lvFiles;
        /// <summary>
        /// Settings used by every synthesizer and audio driver that Play creates. The constructor
        /// fixes the driver name before any of them exist.
        /// </summary>
        Settings synthSettings = new Settings();
        
        /// <summary>
        /// The owner's data is copied before InitializeComponent and before the combo box is
        /// filled. Setting cbFiles.SelectedIndex raises SelectionChanged, which reads lsConfigs. If
        /// the owner has no selection, the index is -1, no configuration loads, and currentConfig
        /// stays unset.
        /// </summary>
        public AudioSettings(MainWindow mw)
        {
            SoundfontPath = mw.SoundfontPath;
            synthSettings.AudioDriver = "dsound";
            

            Owner = mw;
            
            lsConfigs = mw.lsConfigs;
            lvFiles = mw.lbFiles;
            
            InitializeComponent();

            cbFiles.Items.Clear();
            FileInfo fi;
            // Only the file name, without its directory, is shown. Items are added in list order,
            // so combo index i still names lvFiles item i.
            foreach (string file in lvFiles.Items)
            {
                fi = new FileInfo(file);
                cbFiles.Items.Add(fi.Name);
            }
            cbFiles.SelectedIndex = lvFiles.SelectedIndex;
        }

        /// <summary>
        /// The four helpers below start one of the shared fades on an element's Opacity.
        /// </summary>
        private void ShowOpacity(FrameworkElement c)
        {
            c.BeginAnimation(OpacityProperty, showOpacityDA);
        }

        private void HideOpacity(FrameworkElement c)
        {
            c.BeginAnimation(OpacityProperty, hideOpacityDA);
        }

        private void FocusOpacity(FrameworkElement c)
        {
            c.BeginAnimation(OpacityProperty, focusOpacityDA);
        }

        private void DefocusOpacity(FrameworkElement c)
        {
            c.BeginAnimation(OpacityProperty, defocusOpacityDA);
        }
        
        private void canvas2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        
        }

        /// <summary>
        /// DragMove moves the window while the mouse button is held on this label.
        /// </summary>
        private void label1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// True from a knob's mouse down until its mouse up. While it is set, the text handlers
        /// ignore changes, because the knob handler is the one writing the text.
        /// </summary>
        bool Rotating;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The whole window fades in from transparent when it opens.
            ShowOpacity(this);
        }

        private void cbFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the box has no selection, and nothing is loaded then.
            if (cbFiles.SelectedIndex > -1)
            {
                // A running preview is stopped first, so the old file's synthesizer is released
                // before the settings switch to another file.
                if (IsPlaying)
                {
                    btnStop_MouseLeftButtonDown(sender, null);
                }
                currentConfig = lsConfigs[cbFiles.SelectedIndex];
                LoadConfiguration();
            }
        }

        /// <summary>
        /// Set while a configuration loads, so knob AngleChanged handlers ignore the angles that
        /// the text handlers set. Only RotationStarted clears it again.
        /// </summary>
        bool TextChanging;
        private void LoadConfiguration()
        {
            
            TextChanging = true;
            // Rotating is cleared so that each Text assignment below reaches its TextChanged
            // handler. That handler clamps the value, places the knob and stores the value.
            Rotating = false;

            // Assigning Text raises TextChanged, which places ctrlMaster from this value.
            // Appending "" turns the number into a string.
            txtMaster.Text = currentConfig.Master + "";
            
            txtRoom.Text = currentConfig.RoomSize + "";
            txtDamp.Text = currentConfig.DampFactor + "";
            txtWidth.Text = currentConfig.Width + "";
            txtLevel.Text = currentConfig.ReverbLevel + "";

            txtStages.Text = currentConfig.Stages + "";
            txtChorusLevel.Text = currentConfig.ChorusLevel + "";
            txtSpeed.Text = currentConfig.Speed + "";
            txtDepth.Text = currentConfig.Depth + "";

            // The effect switches are shown last, after every value has been written.
            LoadChorusControls();
            LoadReverbControls();

        }

        /// <summary>
        /// Sets the on or off reverb image, then enables or disables the four reverb text boxes and
        /// knobs. The hit-test state of txtRoom tells whether the state really flips, so the fade
        /// plays only on a change. For example, turning reverb on from off fades from 0.5 to 1, and
        /// reloading an already-on configuration plays no fade. One animation object drives all
        /// eight elements.
        /// </summary>
        private void LoadReverbControls()
        {
            imgReverb.Source = new BitmapImage(new Uri(!currentConfig.ReverbEnabled ? "/CyviZo;component/Resources/Reverb_Off.png" : "/CyviZo;component/Resources/Reverb_On.png", UriKind.Relative)); ;
            if (txtRoom.IsHitTestVisible != currentConfig.ReverbEnabled)
            {
                var animation = new DoubleAnimation();
                animation.From = currentConfig.ReverbEnabled ? 0.5: 1;
                animation.To = currentConfig.ReverbEnabled ? 1 : 0.5;
                animation.Duration = TimeSpan.FromSeconds(0.5);

                txtRoom.BeginAnimation(OpacityProperty, animation);
                txtDamp.BeginAnimation(OpacityProperty, animation);
                txtLevel.BeginAnimation(OpacityProperty, animation);
                txtWidth.BeginAnimation(OpacityProperty, animation);

                ctrlRoom.BeginAnimation(OpacityProperty, animation);
                ctrlDamp.BeginAnimation(OpacityProperty, animation);
                ctrlRLevel.BeginAnimation(OpacityProperty, animation);
                ctrlWidth.BeginAnimation(OpacityProperty, animation);
            }

            txtRoom.IsHitTestVisible = txtDamp.IsHitTestVisible = txtLevel.IsHitTestVisible = txtWidth.IsHitTestVisible = ctrlRoom.IsEnabled = ctrlDamp.IsEnabled = ctrlRLevel.IsEnabled = ctrlWidth.IsEnabled = currentConfig.ReverbEnabled;
        }

        /// <summary>
        /// Does the same as LoadReverbControls for the chorus image and the four chorus text boxes
        /// and knobs.
        /// </summary>
        private void LoadChorusControls()
        {
            imgChorus.Source = new BitmapImage(new Uri(!currentConfig.ChorusEnabled ? "/CyviZo;component/Resources/Chorus_Off.png" : "/CyviZo;component/Resources/Chorus_On.png", UriKind.Relative)); ;
            if (txtStages.IsHitTestVisible != currentConfig.ChorusEnabled)
            {

                var animation = new DoubleAnimation();
                animation.From = currentConfig.ChorusEnabled ? 0.5 : 1;
                animation.To = currentConfig.ChorusEnabled ? 1 : 0.5;
                animation.Duration = TimeSpan.FromSeconds(0.5);

                txtStages.BeginAnimation(OpacityProperty, animation);
                txtChorusLevel.BeginAnimation(OpacityProperty, animation);
                txtSpeed.BeginAnimation(OpacityProperty, animation);
                txtDepth.BeginAnimation(OpacityProperty, animation);

                ctrlStages.BeginAnimation(OpacityProperty, animation);
                ctrlCLevel.BeginAnimation(OpacityProperty, animation);
                ctrlSpeed.BeginAnimation(OpacityProperty, animation);
                ctrlDepth.BeginAnimation(OpacityProperty, animation);

            }
            txtStages.IsHitTestVisible = txtChorusLevel.IsHitTestVisible = txtSpeed.IsHitTestVisible = txtDepth.IsHitTestVisible = currentConfig.ChorusEnabled;
            ctrlStages.IsEnabled = ctrlCLevel.IsEnabled = ctrlSpeed.IsEnabled = ctrlDepth.IsEnabled = currentConfig.ChorusEnabled;
        }

        /// <summary>
        /// Pushes the whole configuration to the current synth: gain, chorus values and reverb
        /// values, then the two effect switches. It needs synth to exist, so it runs only from
        /// Play.
        /// </summary>
        private void SetConfiguration()
        {
            currentConfig.SetGain(synth);
            currentConfig.SetChorusValue(synth);
            currentConfig.SetReverbValue(synth);
            synth.Reverb(currentConfig.ReverbEnabled);
            synth.Chorus(currentConfig.ChorusEnabled);

        }

        bool _IsPlaying;
        /// <summary>
        /// The setter also swaps the buttons. The active one is dimmed, the other is brought to
        /// full opacity, and only the other accepts mouse input. So play can't start a second
        /// synthesizer while one is running, and stop responds only while a preview runs.
        /// </summary>
        bool IsPlaying
        {
            get
            {
                return _IsPlaying;
            }
            set
            {
                _IsPlaying = value;
                
                if (value)
                {
                    DefocusOpacity(btnPlay);
                    FocusOpacity(btnStop);
                }
                else
                {
                    FocusOpacity(btnPlay);
                    DefocusOpacity(btnStop);
                }
                btnPlay.IsHitTestVisible = !value;
                btnStop.IsHitTestVisible = value;
            }
        }


        /// <summary>
        /// Each text handler follows the same pattern. It parses an integer, clamps it to the
        /// knob's range and maps it linearly onto -135..135 degrees. Here 60 gives 60/120*270-135 =
        /// 0, the centre, and 120 gives 135. Text that is not an integer is replaced by the stored
        /// value, which raises this handler again with a valid number. The config is written, and
        /// the live synth updated, only when the value actually changes.
        /// </summary>
        private void txtRoom_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtRoom.Text, out result))
                {
                    if (result > 120) result = 120;
                    else if (result < 0) result = 0;
                    ctrlRoom.Angle = result / 120.0d * RotationAngle - RotationAngle / 2;
                    ctrlRoom.UpdateLayout();
                    if (currentConfig.RoomSize != result)
                    {
                        currentConfig.RoomSize = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetReverbValue(synth);
                        }
                    }
                }
                else
                {
                    txtRoom.Text = currentConfig.RoomSize + "";
                }
            }
            
        }

        private void txtDamp_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Damp runs 0..100. For example, 25 maps to 25/100*270-135 = -67.5 degrees.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtDamp.Text, out result))
                {
                    if (result > 100) result = 100;
                    else if (result < 0) result = 0;
                    ctrlDamp.Angle = result / 100.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.DampFactor != result)
                    {
                        currentConfig.DampFactor = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetReverbValue(synth);
                        }
                    }
                }
                else
                {
                    txtDamp.Text = currentConfig.DampFactor + "";
                }
            }
        }

        private void txtWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Width uses the same 0..100 mapping. A new value is sent with the other reverb values
            // through SetReverbValue.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtWidth.Text, out result))
                {
                    if (result > 100) result = 100;
                    else if (result < 0) result = 0;
                    ctrlWidth.Angle = result / 100.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.Width != result)
                    {
                        currentConfig.Width = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetReverbValue(synth);
                        }
                    }
                }
                else
                {
                    txtWidth.Text = currentConfig.Width + "";
                }
            }
        }

        private void txtLevel_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reverb level uses the same 0..100 mapping. For example, 50 lands on 0 degrees.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtLevel.Text, out result))
                {
                    if (result > 100) result = 100;
                    else if (result < 0) result = 0;
                    ctrlRLevel.Angle = result / 100.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.ReverbLevel != result)
                    {
                        currentConfig.ReverbLevel = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetReverbValue(synth);
                        }
                    }
                }
                else
                {
                    txtLevel.Text = currentConfig.ReverbLevel + "";
                }
            }
        }

        private void txtStages_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stages runs 0..99, so 99 maps to 135 degrees and about 49.5 to the centre.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtStages.Text, out result))
                {
                    if (result > 99) result = 99;
                    else if (result < 0) result = 0;
                    ctrlStages.Angle = result / 99.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.Stages != result)
                    {
                        currentConfig.Stages = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetChorusValue(synth);
                        }
                    }
                }
                else
                {
                    txtStages.Text = currentConfig.Stages + "";
                }
            }
        }

        private void txtChorusLevel_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Chorus level uses the 0..100 mapping. A new value is sent with the other chorus
            // values through SetChorusValue.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtChorusLevel.Text, out result))
                {
                    if (result > 100) result = 100;
                    else if (result < 0) result = 0;
                    ctrlCLevel.Angle = result / 100.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.ChorusLevel != result)
                    {
                        currentConfig.ChorusLevel = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetChorusValue(synth);
                        }
                    }
                }
                else
                {
                    txtChorusLevel.Text = currentConfig.ChorusLevel + "";
                }
            }
        }

        private void txtSpeed_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Speed runs 30..500, so 30 is subtracted before scaling over the 470-wide span. For
            // example, 30 gives -135 degrees and 265 gives (235/470)*270-135 = 0.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtSpeed.Text, out result))
                {
                    if (result > 500) result = 500;
                    else if (result < 30) result = 30;
                    ctrlSpeed.Angle = (result - 30) / 470.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.Speed != result)
                    {
                        currentConfig.Speed = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetChorusValue(synth);
                        }
                    }
                }
                else
                {
                    txtSpeed.Text = currentConfig.Speed + "";
                }
            }
        }

        private void txtDepth_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Depth runs 0..210. For example, 105 lands on 0 degrees.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtDepth.Text, out result))
                {
                    if (result > 210) result = 210;
                    else if (result < 0) result = 0;
                    ctrlDepth.Angle = result / 210.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.Depth != result)
                    {
                        currentConfig.Depth = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetChorusValue(synth);
                        }
                    }
                }
                else
                {
                    txtDepth.Text = currentConfig.Depth + "";
                }
            }
        }

        private void txtMaster_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Master runs 0..300. For example, 150 lands on 0 degrees, and changes go to the synth
            // through SetGain.
            if (!Rotating)
            {
                int result;
                if (int.TryParse(txtMaster.Text, out result))
                {
                    if (result > 300) result = 300;
                    else if (result < 0) result = 0;
                    ctrlMaster.Angle = result / 300.0d * RotationAngle - RotationAngle / 2;
                    if (currentConfig.Master != result)
                    {
                        currentConfig.Master = result;
                        if (IsPlaying)
                        {
                            currentConfig.SetGain(synth);
                        }
                    }
                }
                else
                {
                    txtMaster.Text = currentConfig.Master + "";
                }
            }
        }

        /// <summary>
        /// Flips reverb in the configuration, switches it on the live synth during a preview, then
        /// refreshes the image and the enabled state of the reverb controls.
        /// </summary>
        private void imgReverb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            currentConfig.ReverbEnabled = !currentConfig.ReverbEnabled;
            if (IsPlaying)
            {
                synth.Reverb(currentConfig.ReverbEnabled);
            }
            LoadReverbControls();
        }

        /// <summary>
        /// Does the same as the reverb toggle, for chorus.
        /// </summary>
        private void imgChorus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            currentConfig.ChorusEnabled = !currentConfig.ChorusEnabled;
            if (IsPlaying)
            {
                synth.Chorus(currentConfig.ChorusEnabled);
            }
            LoadChorusControls();
        }

        /// <summary>
        /// Turns a knob angle into a fraction of the full sweep, 0 at -135 degrees and 1 at 135.
        /// Angles of 180 or more are first made negative by subtracting 360, so 315 and -45 give
        /// the same result. For 315, that is (315-360+135)/270 = 0.333. An angle of 0 gives 0.5.
        /// The result is not clamped.
        /// </summary>
        private double GetPercentage(double Angle)
        {
            if (Angle < 180)
            {
                return (Angle + RotationAngle / 2) / RotationAngle;
            }
            else
            {
                return (Angle - 360 + RotationAngle / 2) / RotationAngle;
            }
        }

        private void ctrlMaster_AngleChanged(object sender, EventArgs e)
        {
            // Angles set from text are ignored here while TextChanging is still set after a load.
            if (!TextChanging)
            {
                // The fraction is scaled to 0..300 and rounded. For example, an angle of 0 gives
                // 150 and an angle of 67.5 gives 225. Rotating is set during a drag, so writing
                // the text below does not run the text handler back.
                int result = (int)Math.Round(GetPercentage(ctrlMaster.Angle) * (300 - 0) + 0);
                txtMaster.Text = result + "";
                currentConfig.Master = result;
                if (IsPlaying)
                {
                    currentConfig.SetGain(synth);
                }
            }
        }

        /// <summary>
        /// Runs on mouse down on a knob. Angle changes from now on count as user input, and the
        /// text handlers stand aside until the button is released.
        /// </summary>
        private void RotationStarted(object sender, MouseButtonEventArgs e)
        {
            TextChanging = false;
            Rotating = true;
        }

        /// <summary>
        /// Text edits drive the knobs again once the knob is released.
        /// </summary>
        private void RotationStopped(object sender, MouseButtonEventArgs e)
        {
            Rotating = false;
        }

        /// <summary>
        /// Both exist only between Play and Stop. They are created anew for each preview.
        /// </summary>
        Synthesizer synth;
        Player player;
        /// <summary>
        /// Builds a fresh synthesizer and audio driver from the shared settings, marks playback as
        /// running and loads the soundfont. It then applies every current value to the synthesizer.
        /// Finally it starts a player on the path stored in lvFiles at the selected index.
        /// string.Concat turns that list item into its string.
        /// </summary>
        private void btnPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            synth = new LanvaTorSynthWrapper.Synthesizer(synthSettings);
            adriver = new AudioDriver(synthSettings, synth);
            IsPlaying = true;
            synth.SFontLoad(SoundfontPath);
            SetConfiguration();

            player = new Player(synth, string.Concat(lvFiles.Items[cbFiles.SelectedIndex]));
            player.Play();
        }

        private void btnPlay_MouseEnter(object sender, MouseEventArgs e)
        {
            // The four hover handlers swap each button's image between its normal and highlighted
            // picture.
            btnPlay.Source = new BitmapImage(new Uri("/CyviZo;component/Resources/Preview_O.png", UriKind.Relative));
        }

        private void btnPlay_MouseLeave(object sender, MouseEventArgs e)
        {
            btnPlay.Source = new BitmapImage(new Uri("/CyviZo;component/Resources/Preview.png", UriKind.Relative));
        }

        private void btnStop_MouseEnter(object sender, MouseEventArgs e)
        {
            btnStop.Source = new BitmapImage(new Uri("/CyviZo;component/Resources/Stop_O.png", UriKind.Relative));
        }

        private void btnStop_MouseLeave(object sender, MouseEventArgs e)
        {
            btnStop.Source = new BitmapImage(new Uri("/CyviZo;component/Resources/Stop.png", UriKind.Relative));
        }

        /// <summary>
        /// Clearing IsPlaying first stops the knob and text handlers from pushing values into a
        /// synth that is being torn down. The player is stopped and disposed, the synth reset, and
        /// then the driver is disposed before the synth it was built on. Other handlers also call
        /// this with null arguments to end a preview.
        /// </summary>
        private void btnStop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsPlaying = false;
            player.Stop();
            player.Dispose();
            synth.Reset();
            adriver.Dispose();
            synth.Dispose();
        }

        /// <summary>
        /// The other knob handlers follow the master one: fraction from GetPercentage times the
        /// range width, plus the range minimum, rounded. For room, an angle of 0 gives 60.
        /// </summary>
        private void ctrlRoom_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                int result = (int)Math.Round(GetPercentage(ctrlRoom.Angle) * (120 - 0) + 0);
                txtRoom.Text = result + "";
                currentConfig.RoomSize = result;
                if (IsPlaying)
                {
                    currentConfig.SetReverbValue(synth);
                }
            }
        }

        private void ctrlDamp_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Damp is scaled over 0..100. For example, -67.5 degrees gives 25.
                int result = (int)Math.Round(GetPercentage(ctrlDamp.Angle) * (100 - 0) + 0);
                txtDamp.Text = result + "";
                currentConfig.DampFactor = result;
                if (IsPlaying)
                {
                    currentConfig.SetReverbValue(synth);
                }
            }
        }

        private void ctrlWidth_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Width is scaled over 0..100 and sent with the other reverb values.
                int result = (int)Math.Round(GetPercentage(ctrlWidth.Angle) * (100 - 0) + 0);
                txtWidth.Text = result + "";
                currentConfig.Width = result;
                if (IsPlaying)
                {
                    currentConfig.SetReverbValue(synth);
                }
            }
        }

        private void ctrlRLevel_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Reverb level is scaled over 0..100 and written into txtLevel.
                int result = (int)Math.Round(GetPercentage(ctrlRLevel.Angle) * (100 - 0) + 0);
                txtLevel.Text = result + "";
                currentConfig.ReverbLevel = result;
                if (IsPlaying)
                {
                    currentConfig.SetReverbValue(synth);
                }
            }
        }

        private void ctrlStages_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Stages is scaled over 0..99. For example, 135 degrees gives 99.
                int result = (int)Math.Round(GetPercentage(ctrlStages.Angle) * (99 - 0) + 0);
                txtStages.Text = result + "";
                currentConfig.Stages = result;
                if (IsPlaying)
                {
                    currentConfig.SetChorusValue(synth);
                }
            }
        }

        private void ctrlCLevel_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Chorus level is scaled over 0..100 and sent through SetChorusValue.
                int result = (int)Math.Round(GetPercentage(ctrlCLevel.Angle) * (100 - 0) + 0);
                txtChorusLevel.Text = result + "";
                currentConfig.ChorusLevel = result;
                if (IsPlaying)
                {
                    currentConfig.SetChorusValue(synth);
                }
            }
        }

        private void ctrlSpeed_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Speed starts at 30. For example, a fraction of 0.5 gives 0.5*470+30 = 265, and 0
                // gives 30.
                int result = (int)Math.Round(GetPercentage(ctrlSpeed.Angle) * (500 - 30) + 30);
                txtSpeed.Text = result + "";
                currentConfig.Speed = result;
                if (IsPlaying)
                {
                    currentConfig.SetChorusValue(synth);
                }
            }
        }

        private void ctrlDepth_AngleChanged(object sender, EventArgs e)
        {
            if (!TextChanging)
            {
                // Depth is scaled over 0..210. For example, the centre gives 105.
                int result = (int)Math.Round(GetPercentage(ctrlDepth.Angle) * (210 - 0) + 0);
                txtDepth.Text = result + "";
                currentConfig.Depth = result;
                if (IsPlaying)
                {
                    currentConfig.SetChorusValue(synth);
                }
            }
        }

        private void imgBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging anywhere on the background moves the window.
            DragMove();
        }


        private void btnApplyToAll_MouseEnter(object sender, MouseEventArgs e)
        {
            // The apply and close buttons brighten to full opacity on hover and dim to half when
            // the mouse leaves.
            FocusOpacity(btnApplyToAll);
        }

        private void btnApplyToAll_MouseLeave(object sender, MouseEventArgs e)
        {
            DefocusOpacity(btnApplyToAll);
        }

        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusOpacity(btnClose);
        }

        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            DefocusOpacity(btnClose);
        }

        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A running preview is stopped before closing, so its player, driver and synthesizer
            // are released.
            if (IsPlaying) btnStop_MouseLeftButtonDown(sender, null);
            Close();
        }

        private void btnApplyToAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every other slot receives its own copy of currentConfig, and the selected file keeps
            // currentConfig itself. The list object is shared with the main window, so the main
            // window sees the change.
            for( int i=0; i<lsConfigs.Count; i++)
            {
                if (i != cbFiles.SelectedIndex) lsConfigs[i] = currentConfig.Clone();
            }
        }

    }
}
