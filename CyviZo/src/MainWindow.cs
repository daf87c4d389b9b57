/*
 * Drives a MIDI-to-audio converter window. MIDI paths are added to lbFiles by dialog or drag and
 * drop, and each path gets a SynthesizerAudioConfiguration at the same index in lsConfigs.
 * Pressing convert locks the UI and starts a worker thread. For each file, the worker renders the
 * MIDI through a synthesizer loaded with the current soundfont into a WAV or FLAC file, then for
 * MP3, AAC or OGG feeds that temporary file to an encoder and waits for it to finish. Progress and
 * status reach the UI thread through Dispatcher.Invoke. A named system event lets only one
 * instance run and brings the first window forward when another launch is attempted.
 */
using LanvaTor;
using LanvaTor.Activator;
using LanvaTor.Configurator;
using LanvaTor.Messaging;
using static LanvaTor.Messaging.CommonDialogExtensions;
using NAudio.SoundFont;
using LanvaTor.Update;
using LanvaTorSynthWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Media;
using DorlaTor;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Label = System.Windows.Controls.Label;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace CyviZo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Internal variables
        /// <summary>
        /// Parallel to lbFiles.Items: entry i holds the settings for list row i. Every place that
        /// adds or removes a row changes both lists in the same order, and code looks up a row's
        /// settings with lbFiles.Items.IndexOf, so the two must never drift apart.
        /// </summary>
        internal List<SynthesizerAudioConfiguration> lsConfigs = new List<SynthesizerAudioConfiguration>();

        /// <summary>
        /// Set by LoadSoundfont. CheckReadyToConvert treats a blank value as not ready, and the
        /// worker reloads this path into a fresh synthesizer for every file.
        /// </summary>
        internal string SoundfontPath = "";

        /// <summary>
        /// Name of the machine-wide event used by CheckFirstInstance. The first instance creates it
        /// and waits on it, and any later launch opens it and sets it.
        /// </summary>
        internal const string OneInstanceEventName = "AVMIDIONEINSTANCE_D9B13118-D384-46C9-B0E8-2BA7D624DEAE";

        /// <summary>
        /// Static and set on the first Activated event, so the activation check and the automatic
        /// update check run once, not on every focus change.
        /// </summary>
        internal static bool FirstActivation = false;
        #endregion

        #region Private Variables
        private string ConversionText = "";
        private string ConversionFileName = "";
        /// <summary>
        /// Extension of the file the synthesizer writes. It is reset to "wav" for every file and
        /// changed only for FLAC, so the encoded codecs always get a temporary .wav.
        /// </summary>
        private string LosslessExtension = "wav";
        /// <summary>
        /// Share of the current file's progress bar given to rendering. For MP3, AAC and OGG,
        /// rendering fills 0 to 0.5 and encoder progress fills 0.5 to 1. For FLAC and WAV,
        /// rendering fills the whole bar.
        /// </summary>
        private double AudiolizeProcessFactor = 0.5;
        /// <summary>
        /// The worker thread fills these two lists. The UI thread reads them in
        /// ShowConversionReport and EndConversionProcess only after the worker's loop has ended,
        /// and BeginConversionProcess clears them.
        /// </summary>
        private List<string> SuccessedFiles = new List<string>();
        private List<string> FailedFiles = new List<string>();

        /// <summary>
        /// Polls the render position every 100 ms while a file is being rendered; the worker starts
        /// it before playback and stops it in its finally block.
        /// </summary>
        private DispatcherTimer progressTimer = new DispatcherTimer();


        /// <summary>
        /// These animation objects are shared by every element that uses them. daShowOpacity has
        /// only a To value, so it fades from whatever opacity the element currently has up to 1.
        /// </summary>
        private DoubleAnimation daShowOpacity = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.2)));
        /// <summary>
        /// Fades from 1 to 0.7 instead of 0, so the soundfont and options labels stay readable
        /// after the mouse leaves them.
        /// </summary>
        private DoubleAnimation daHideSFOpacity = new DoubleAnimation(1, 0.7, new Duration(TimeSpan.FromSeconds(0.2)));
        private DoubleAnimation daHideOpacity = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.2)));
        private DoubleAnimation daDefocusOpacity = new DoubleAnimation(1, 0.5, new Duration(TimeSpan.FromSeconds(0.2)));
        /// <summary>
        /// Repeat and reverse settings for this blink are applied in CheckReadyToConvert when the
        /// window becomes ready.
        /// </summary>
        private DoubleAnimation daBlink = new DoubleAnimation(0.5, 1, new Duration(TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Animate the first gradient stop of a label's foreground brush between grey and SteelBlue
        /// on hover; used by FocusLabel and DefocusLabel.
        /// </summary>
        private ColorAnimation caShowStop1 = new ColorAnimation(Color.FromRgb(55, 55, 55), Colors.SteelBlue, new Duration(TimeSpan.FromMilliseconds(200)));
        private ColorAnimation caHideStop1 = new ColorAnimation(Colors.SteelBlue, Color.FromRgb(55, 55, 55), new Duration(TimeSpan.FromMilliseconds(200)));



        // Config variable
        bool PlayDing = true, OpenFolderAfterward = true, RemoveSuccess = true;
        /// <summary>
        /// FileConflictResolution follows the cases in ProcessPath: 0 ask, 1 rename, 2 overwrite, 3
        /// skip. FileSavingLocation is 0 for next to the source file, 1 to ask for a folder each
        /// conversion, and 2 for FileSavingSpecificFolder. Both are reloaded from configuration in
        /// Messenger_ConfigurationLoaded.
        /// </summary>
        int FileConflictResolution = 1, FileSavingLocation = 1;
        string FileSavingSpecificFolder = "";


        FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
        /// <summary>
        /// Played at the end of a conversion when PlayDing is set.
        /// </summary>
        SoundPlayer spSuccessSound = new SoundPlayer(Properties.Resources.SuccessSound);

        // For drawing
        private bool InConversionProcess = false;
        /// <summary>
        /// ReadyToConvert is recomputed on every CheckReadyToConvert call. IsReady remembers which
        /// visual state is on screen, so the ready and not-ready animations run only when the state
        /// actually changes.
        /// </summary>
        private bool ReadyToConvert = false;
        private bool IsReady = false;
        /// <summary>
        /// Index of the file the worker is on. The worker advances it on every path out of a loop
        /// pass, including skips, and SetCurrentPercentage uses it to compute overall progress.
        /// </summary>
        int CurrentFile = 0;

        /// <summary>
        /// Codec index given to newly added files and compared against the combo box to decide
        /// whether to offer the set-as-default link.
        /// </summary>
        int GlobalCodec = 0;
        /// <summary>
        /// Holds the worker started by imgConvertNow_MouseDown; it runs ConvertingProcess.
        /// </summary>
        Thread convertingThread;

        // Audio engine stuff
        private Player renderPlayer;
        /// <summary>
        /// These audio objects are fields rather than locals because progressTimer_Tick reads
        /// renderPlayer from the UI thread. The worker recreates them for each file and disposes
        /// them in its finally block.
        /// </summary>
        private Synthesizer synth;
        private FileRenderer renderer;
        private LanvaTor.MediaEncoder.EncoderBase encoder;
        private Settings settings;
        private SoundFont sf;

        // Supported codecs
        private string[] CodecName = { "MP3", "AAC/MP4", "OGG", "FLAC", "PCM Wav" };
        /// <summary>
        /// Output folder for the current run, set in imgConvertNow_MouseDown for saving locations 1
        /// and 2. Location 0 writes next to each source file and leaves this field unchanged.
        /// </summary>
        string SelectedSaveDestination;

        // Thumb button
        ThumbButtonInfo btnBrowse;
        /// <summary>
        /// Taskbar thumbnail buttons built in the constructor. BeginConversionProcess and
        /// EndConversionProcess toggle them, and CheckReadyToConvert enables Convert only when the
        /// window is ready.
        /// </summary>
        ThumbButtonInfo btnConvert;


        // Native functions for toggling taskbar blinking
        [DllImport("user32.dll", EntryPoint = "FlashWindowEx")]
        public static extern int FlashWindowEx(ref FLASHWINFO pfwi);

        /// <summary>
        /// Mirrors the native FLASHWINFO layout field by field. Sequential layout keeps the members
        /// in this order for marshalling, and cbSize must hold the struct's size in bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public int dwFlags;
            public uint uCount;
            public int dwTimeout;
        };

        /// <summary>
        /// Bit flags that can be combined; FLASHW_ALL is CAPTION plus TRAY, and FLASHW_TIMERNOFG
        /// includes the FLASHW_TIMER bit.
        /// </summary>
        public enum FLASHWINFOFLAGS : int
        {
            FLASHW_STOP = 0,
            FLASHW_CAPTION = 1,
            FLASHW_TRAY = 2,
            FLASHW_ALL = 3,
            FLASHW_TIMER = 4,
            FLASHW_TIMERNOFG = 12
        }

        #endregion

        #region Main

        /// <summary>
        /// InitializeComponent must come first so the named controls exist. A second instance
        /// closes before building anything else. Opacity and the bar widths start at zero so the
        /// Window_Loaded animations begin from a blank window. Configuration is read directly here
        /// because the ConfigurationLoaded subscription is made only later, in Window_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            MessagingManager.AttachOwner(this);
            // CheckFirstInstance returns false when another instance already owns the event, after
            // signalling it to come forward, or when opening the event fails.
            if (!CheckFirstInstance()) { Close(); return; }
            TaskbarItemInfo = new TaskbarItemInfo();
            // Setting thumb buttons
            btnBrowse = new ThumbButtonInfo();
            btnBrowse.Click += new EventHandler(btnBrowseThumb_Click);
            btnBrowse.Description = "Browse for MIDI files";
            btnBrowse.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/BrowseThumbButton.png"));




            TaskbarItemInfo.Description = "MIDI Converter";

            btnConvert = new ThumbButtonInfo();
            btnConvert.Click += new EventHandler(btnThumbConvert_Click);
            btnConvert.Description = "Convert now";
            btnConvert.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/ConvertThumb.png"));
            // Convert stays disabled until CheckReadyToConvert finds files, a visible format
            // picker and a soundfont.
            btnConvert.IsEnabled = false;


            TaskbarItemInfo.ThumbButtonInfos.Add(btnBrowse);
            TaskbarItemInfo.ThumbButtonInfos.Add(btnConvert);





            Opacity = 0;
            gridGrowLine.Width = 0;
            gridBlueGlowLine.Width = 0;
            imgTotal.Width = 0;
            imgCurrent.Width = 0;

            progressTimer.Tick += progressTimer_Tick;
            progressTimer.Interval = TimeSpan.FromMilliseconds(100);
            SoundfontPath = AppDomain.CurrentDomain.BaseDirectory + @"\Soundfonts\Default.sf2";

            // Only reads the bank name for display; the synthesizer loads the soundfont itself
            // during conversion.
            LoadSoundfont(SoundfontPath);
            if (App.DebugMode)
                Title += " [Debug mode]";
            Messenger_ConfigurationLoaded(this,null);
        }

        /// <summary>
        /// Activated fires on every focus change. The static flag is set before CheckActivate, so
        /// any dialog shown during the check that reactivates this window does not repeat the
        /// check.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (!FirstActivation)
            {
                MainWindow.FirstActivation = true;
                // A failed activation check closes the window before the update check runs.
                if (!CheckActivate())
                {
                    Close();
                    return;
                }

                MessagingManager.GetObject().AutoCheckForUpdate(new Wpf32Window(this));
            }
        }

        void btnThumbConvert_Click(object sender, EventArgs e)
        {
            // Reuses the convert-image handler; null event args are safe because that handler
            // never reads them.
            imgConvertNow_MouseDown(sender, null);
        }

        /// <summary>
        /// With an empty list the browse handler also switches the view to the file list. With
        /// files already listed, the add handler only appends.
        /// </summary>
        void btnBrowseThumb_Click(object sender, EventArgs e)
        {
            if (lbFiles.Items.Count == 0)
                imgBrowse_MouseLeftButtonDown(sender, null);
            else
                btnAdd_MouseLeftButtonDown(sender, null);
        }

        /// <summary>
        /// Every MouseLeave handler goes through here. During a conversion the instruction label is
        /// put back to the progress status text instead of fading, so hover hints never hide the
        /// status.
        /// </summary>
        private void HideInstruction()
        {
            if(InConversionProcess)
                SetConversionStatusText();
            else
                HideOpacity(lbInstruction);
        }

        #endregion

        #region Window Functions

        /// <summary>
        /// Subscribes to configuration reloads and starts the entrance effects: the window fades 0
        /// to 1 over 1 s, the grey line grows 0 to 540 px over 2 s, and the two images share one
        /// TranslateTransform so they slide together from +20 to -20.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MessagingManager.Messenger.ConfigurationLoaded += new EventHandler(Messenger_ConfigurationLoaded);


            // Begin first animations

            // For LOADING VISUAL EFFECT

            DoubleAnimation daOpac = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1)));
            DoubleAnimation daGrowLine = new DoubleAnimation(0, 540, new Duration(TimeSpan.FromSeconds(2)));
            DoubleAnimation daMoveY = new DoubleAnimation(20, -20, new Duration(TimeSpan.FromSeconds(2)));
            TranslateTransform tsTransform = new TranslateTransform();

            imgBrowse.RenderTransform = tsTransform;
            imgFormat.RenderTransform = tsTransform;
            this.BeginAnimation(Window.OpacityProperty, daOpac);
            gridGrowLine.BeginAnimation(Grid.WidthProperty, daGrowLine);
            tsTransform.BeginAnimation(TranslateTransform.YProperty, daMoveY);
        }

        /// <summary>
        /// Each GetValue call supplies a default used when the key is absent, and the casts assume
        /// the stored types match. Concatenating with "" turns the folder value into a string. The
        /// default folder is a subfolder of the user's Documents directory.
        /// </summary>
        void Messenger_ConfigurationLoaded(object sender, EventArgs e)
        {
            LanvaTor.Configurator.Configuration Config = MessagingManager.GetObject().GlobalConfiguration;
            // Get Configurations

            PlayDing = (bool)Config.GetValue("CvrPlayDing", true);
            OpenFolderAfterward = (bool)Config.GetValue("CvrOpenFolder", true);
            FileConflictResolution = (int)Config.GetValue("CvrCnflct", 1);
            FileSavingLocation = (int)Config.GetValue("CvrSave", 1);
            FileSavingSpecificFolder = "" + Config.GetValue("CvrSvFolder_v2", (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MIDI Converter Files\"));
            RemoveSuccess = (bool)Config.GetValue("CvrRemoveSuccess", true);

            // On Top
            Topmost = (bool)Config.GetValue("CnvterTopM", false);
        }

        /// <summary>
        /// The window is ready only with at least one file, the format picker shown and a non-blank
        /// soundfont path. On a change to ready, the blue line grows, the convert image appears and
        /// the indicator starts blinking. On a change back, those steps are reversed.
        /// </summary>
        void CheckReadyToConvert()
        {
            ReadyToConvert = true;
            if (lbFiles.Items.Count == 0)
                ReadyToConvert = false;
            if (cbFormats.Visibility == Visibility.Hidden)
                ReadyToConvert = false;
            if (SoundfontPath.Trim().Length == 0)
                ReadyToConvert = false;

            if (ReadyToConvert)
            {
                if (!IsReady)
                {
                    // Change the color of the line
                    DoubleAnimation daGrowLine = new DoubleAnimation(0, 540, new Duration(TimeSpan.FromSeconds(1)));

                    // With AutoReverse and Forever, the indicator pulses 0.5 to 1 and back each
                    // second until the animation is cleared.
                    daBlink.AutoReverse = true;
                    daBlink.RepeatBehavior = RepeatBehavior.Forever;

                    gridBlueGlowLine.BeginAnimation(Grid.WidthProperty, daGrowLine);
                    imgConvertNow.Visibility = Visibility.Visible;
                    imgConvertIndicator.Visibility = Visibility.Visible;
                    imgConvertIndicator.BeginAnimation(Window.OpacityProperty, daBlink);

                    btnConvert.IsEnabled = true;
                    // Hide the line below

                    ShowOpacity(imgConvertNow);
                    HideOpacity(gridGrowLine);
                    HideOpacity(imgConverterMAX);

                    IsReady = true;
                }
            }
            else
            {
                if (IsReady)
                {
                    // This ends the endless blink started when the window became ready and hides
                    // the indicator again.
                    imgConvertIndicator.BeginAnimation(Window.OpacityProperty, null);
                    imgConvertIndicator.Visibility = Visibility.Hidden;

                    DoubleAnimation daGrowLine = new DoubleAnimation(540, 0, new Duration(TimeSpan.FromSeconds(1)));
                    gridBlueGlowLine.BeginAnimation(Grid.WidthProperty, daGrowLine);
                    imgConvertNow.Visibility = Visibility.Hidden;

                    btnConvert.IsEnabled = false;

                    HideOpacity(imgConvertNow);
                    ShowOpacity(imgConverterMAX);
                    ShowOpacity(gridGrowLine);

                    IsReady = false;
                }

            }
        }

        /// <summary>
        /// Starting a new animation on Opacity replaces any running one. The finished animation
        /// keeps holding its end value, so these helpers, not direct Opacity assignments, are how
        /// element opacity changes visibly.
        /// </summary>
        private void ShowOpacity(FrameworkElement ctr)
        {
            ctr.BeginAnimation(Window.OpacityProperty, daShowOpacity);
        }

        private void HideOpacity(FrameworkElement ctr)
        {
            ctr.BeginAnimation(Window.OpacityProperty, daHideOpacity);
        }

        /// <summary>
        /// Control buttons rest at 0.5 opacity through DefocusControlButton and go to full opacity
        /// on hover.
        /// </summary>
        private void FocusControlButton(FrameworkElement i)
        {
            ShowOpacity(i);
        }

        private void DefocusControlButton(FrameworkElement i)
        {
            i.BeginAnimation(Window.OpacityProperty, daDefocusOpacity);
        }

        /// <summary>
        /// Expects the label's Foreground to be a LinearGradientBrush with at least one stop; only
        /// stop 0 is recoloured.
        /// </summary>
        private void FocusLabel(Label l)
        {
            LinearGradientBrush lgb = l.Foreground as LinearGradientBrush;
            lgb.GradientStops[0].BeginAnimation(GradientStop.ColorProperty, caShowStop1);
        }

        private void DefocusLabel(Label l)
        {
            LinearGradientBrush lgb = l.Foreground as LinearGradientBrush;
            lgb.GradientStops[0].BeginAnimation(GradientStop.ColorProperty, caHideStop1);
        }
        /// <summary>
        /// Readiness is rechecked first, then the browse prompt is swapped for the list and its
        /// Add, Remove and Clear buttons.
        /// </summary>
        private void ShowFilesList()
        {
            CheckReadyToConvert();
            lbFiles.Visibility = Visibility.Visible;
            btnAdd.Visibility = Visibility.Visible;
            btnRemove.Visibility = Visibility.Visible;
            btnClearList.Visibility = Visibility.Visible;

            imgBrowse.Visibility = Visibility.Hidden;
            imgFilesToConvert.Visibility = Visibility.Visible;

            HideOpacity(imgBrowse);
            ShowOpacity(imgFilesToConvert);
            ShowOpacity(lbFiles);
            ShowOpacity(btnAdd);
            ShowOpacity(btnRemove);
            ShowOpacity(btnClearList);
        }
        /// <summary>
        /// Returns the window to its first-load look with only the browse prompt, after rechecking
        /// readiness.
        /// </summary>
        private void HideFilesList()
        {
            CheckReadyToConvert();
            imgBrowse.Visibility = Visibility.Visible;
            lbFiles.Visibility = Visibility.Hidden;
            btnAdd.Visibility = Visibility.Hidden;
            btnRemove.Visibility = Visibility.Hidden;
            btnClearList.Visibility = Visibility.Hidden;

            imgFilesToConvert.Visibility = Visibility.Hidden;

            ShowOpacity(imgBrowse);
        }

        /// <summary>
        /// The MouseEnter handlers below each put a hint into lbInstruction and fade it in; the
        /// matching MouseLeave handlers go through HideInstruction.
        /// </summary>
        private void imgFormat_MouseEnter(object sender, MouseEventArgs e)
        {
            imgSelectOver2.Visibility = System.Windows.Visibility.Visible;
            ShowOpacity(imgSelectOver2);
            ShowOpacity(lbInstruction);
            lbInstruction.Content = "Select and customize your favourite destination audio format to convert your files to";
        }

        private void imgBrowse_MouseEnter(object sender, MouseEventArgs e)
        {
            // Changing instruction

            imgSelectOver1.Visibility = System.Windows.Visibility.Visible;

            ShowOpacity(imgSelectOver1);
            lbInstruction.Content = "Browse or drag and drop your MIDI files to begin conversion process";
            ShowOpacity(lbInstruction);
        }

        private void lbFiles_MouseEnter(object sender, MouseEventArgs e)
        {
            lbInstruction.Content = "All of your selected files are shown here. Double click to set the audio configurations";
            ShowOpacity(lbInstruction);
        }

        private void btnAdd_MouseEnter(object sender, MouseEventArgs e)
        {
            lbInstruction.Content = "Add more MIDI files to convert";
            ShowOpacity(lbInstruction);
            FocusLabel(btnAdd);
        }

        private void btnRemove_MouseEnter(object sender, MouseEventArgs e)
        {
            lbInstruction.Content = "Remove selected MIDI files from list";
            ShowOpacity(lbInstruction);
            FocusLabel(btnRemove);
        }

        private void lbClearList_MouseEnter(object sender, MouseEventArgs e)
        {
            lbInstruction.Content = "Remove every selected file from list";
            ShowOpacity(lbInstruction);
            FocusLabel(btnClearList);
        }
        private void lbAdvancedCodec_MouseEnter(object sender, MouseEventArgs e)
        {
            lbInstruction.Content = "Customize advance configurations to your selected audio format";
            ShowOpacity(lbInstruction);
            FocusLabel(lbAdvancedCodec);
        }

        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusControlButton(btnClose);
            lbInstruction.Content = "Exit the program";
            ShowOpacity(lbInstruction);
            ShowOpacity(imgGlowClose);
        }
        private void btnMinimize_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusControlButton(btnMinimize);
            lbInstruction.Content = "Minimize this window";
            ShowOpacity(lbInstruction);
            ShowOpacity(imgGlowMinimize);
        }
        private void btnHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            FocusControlButton(btnHelp);
            lbInstruction.Content = "Show help menu";
            ShowOpacity(lbInstruction);
            ShowOpacity(imgGlowHelp);
        }
        private void lbSoundfont_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowOpacity(lbSoundfont);
            ShowOpacity(imgSoundfontGlow);

            lbInstruction.Content = "This is the current soundfont which the program will use to convert your file. Click to change another";
            ShowOpacity(lbInstruction);

        }
        /// <summary>
        /// The hint depends on the selection in the same way as lbFiles_SelectionChanged: no
        /// selection with files means all files, an empty list means the default, and one or many
        /// selected rows mean just those rows.
        /// </summary>
        private void cbFormats_MouseEnter(object sender, MouseEventArgs e)
        {
            if (lbFiles.SelectedItems.Count == 0)
            {
                if (lbFiles.Items.Count > 0)
                    lbInstruction.Content = "Select the output format for all MIDI files";
                else
                    if (lbFiles.Items.Count == 0)
                        lbInstruction.Content = "Select the default output format";
            }
            else
                if (lbFiles.SelectedItems.Count == 1)
                    lbInstruction.Content = "Select the output format for currently selected file";
                else lbInstruction.Content = "Select the output format for currently selected group of files";

            ShowOpacity(lbInstruction);
        }
        /// <summary>
        /// During a conversion the convert image shows no hint, so the status text is left alone.
        /// </summary>
        private void imgConvertNow_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!InConversionProcess)
            {
                lbInstruction.Content = "Start the conversion";
                ShowOpacity(lbInstruction);
                ShowOpacity(imgFade);
            }
        }
        private void lbSetAsDefault_MouseEnter(object sender, MouseEventArgs e)
        {
            lbInstruction.Content = "Select the current output format default for every selected and future added files";
            ShowOpacity(lbInstruction);
        }
        private void imgBrowse_MouseLeave(object sender, MouseEventArgs e)
        {
            HideOpacity(imgSelectOver1);
            HideInstruction();
        }

        private void imgFormat_MouseLeave(object sender, MouseEventArgs e)
        {
            HideOpacity(imgSelectOver2);
            HideInstruction();
        }

        private void lbFiles_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
        }

        private void btnAdd_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
            DefocusLabel(btnAdd);
        }

        private void btnRemove_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
            DefocusLabel(btnRemove);
        }

        private void lbClearList_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
            DefocusLabel(btnClearList);
        }
        private void lbAdvancedCodec_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
            DefocusLabel(lbAdvancedCodec);
        }
        private void btnHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            DefocusControlButton(btnHelp);
            HideInstruction();
            HideOpacity(imgGlowHelp);
        }
        private void btnMinimize_MouseLeave(object sender, MouseEventArgs e)
        {
            DefocusControlButton(btnMinimize);
            HideInstruction();
            HideOpacity(imgGlowMinimize);
        }
        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            DefocusControlButton(btnClose);
            HideInstruction();
            HideOpacity(imgGlowClose);
        }
        /// <summary>
        /// Returns the soundfont label to 0.7 rather than 0.
        /// </summary>
        private void lbSoundfont_MouseLeave(object sender, MouseEventArgs e)
        {
            lbSoundfont.BeginAnimation(Window.OpacityProperty, daHideSFOpacity);
            HideOpacity(imgSoundfontGlow);
            HideInstruction();
        }

        private void cbFormats_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
        }
        private void imgConvertNow_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!InConversionProcess)
            {
                HideInstruction();
                HideOpacity(imgFade);
            }
        }
        private void lbSetAsDefault_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
        }

        /// <summary>
        /// Each chosen file goes through AddFile, which ignores duplicates, and then the list view
        /// is shown. Cancelling the dialog changes nothing.
        /// </summary>
        private void imgBrowse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.Filter = "MIDI files (*.mid;*.midi)|*.mid;*.midi";

            ofd.Multiselect = true;

            if (ofd.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string s in ofd.FileNames)
                    AddFile(s);
                ShowFilesList();
            }
        }

        /// <summary>
        /// Both lists are cleared together to keep their indexes paired.
        /// </summary>
        private void btnClearList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Kind of erase everything and make this window to be 'first load'

            lsConfigs.Clear();
            lbFiles.Items.Clear();

            HideFilesList();
        }

        private void btnAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Act as open file dialog
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.Filter = "MIDI files (*.mid;*.midi)|*.mid;*.midi";

            ofd.Multiselect = true;

            if (ofd.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string s in ofd.FileNames)
                    AddFile(s);
            }


        }

        /// <summary>
        /// Walks the selection from last to first. Removing an item from Items also drops it from
        /// SelectedItems, so counting down keeps i valid. Each row's settings are removed before
        /// the row itself, because IndexOf finds the row only while it is still in the list.
        /// AddFile rejects duplicates, so IndexOf always finds the intended row.
        /// </summary>
        private void btnRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            for (int i = lbFiles.SelectedItems.Count - 1 ; i >= 0 ; i--)
            {
                lsConfigs.RemoveAt(lbFiles.Items.IndexOf(lbFiles.SelectedItems[i]));
                lbFiles.Items.RemoveAt(lbFiles.Items.IndexOf(lbFiles.SelectedItems[i]));
            }
            // When the last row goes, the view falls back to the browse prompt and readiness is
            // rechecked.
            if(lbFiles.Items.Count == 0)
                HideFilesList();
        }

        /// <summary>
        /// Loads the chosen soundfont at once. Cancelling keeps the current soundfont.
        /// </summary>
        private void lbSoundfont_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            ofd.Filter = "Soundfont file (*.sf2)|*.sf2";

            if (ofd.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                LoadSoundfont(ofd.FileName);
        }

        private void lbAdvancedCodec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessagingManager.GetObject().LoadConfigUI(2);
        }

        /// <summary>
        /// Applies the shown format to every file and to GlobalCodec, then hides the link. The
        /// confirmation text is faded in and then immediately faded out by HideInstruction, whose
        /// animation starts from 1.
        /// </summary>
        private void lbSetAsDefault_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetDefaultFormat(cbFormats.SelectedIndex);
            lbInstruction.Content = "" + CodecName[cbFormats.SelectedIndex] + " has been set as default format";
            ShowOpacity(lbInstruction);
            HideOpacity(lbSetAsDefault);
            lbSetAsDefault.IsHitTestVisible = false;
            HideInstruction();
        }

        /// <summary>
        /// DragMove lets the window be dragged by this image; the same is done for imgHUD below.
        /// </summary>
        private void imgColorOverlay_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void imgHUD_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void btnMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }
        /// <summary>
        /// Validation comes first. When the configured sample rate is above 48000, any listed file
        /// set to MP3 (codec 0) or OGG (codec 2) stops the whole conversion. Then the destination
        /// is resolved. Only after both succeed are the UI locked and the worker started.
        /// </summary>
        private void imgConvertNow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Check for apropriate settings before conversion
            var Config = MessagingManager.GetObject().GlobalConfiguration;
            // The rate is read as text and parsed; a missing key gives 44100, which passes. For
            // example, 96000 with one MP3 file shows the MP3 error and nothing is converted.
            if (double.Parse("" + Config.GetValue("SRte", "44100")) > 48000)
            {
                int codec;
                foreach (object o in lbFiles.Items)
                {
                    codec = lsConfigs[lbFiles.Items.IndexOf(o)].SelectedCodec;
                    if (codec == 0)
                    {
                        System.Windows.MessageBox.Show(this, "MPEG Audio Layer 3 (.MP3 file format) does not support sample rates above 48000 Hz. Please select lower sample rate or choose another file format.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else if (codec == 2)
                    {
                        System.Windows.MessageBox.Show(this, "OGG Vorbis Audio (.OGG file format) does not support sample rates above 48000 Hz. Please select lower sample rate or choose another file format.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }

            try
            {
                // Location 1 asks for a folder on every run, and cancelling aborts. Location 2
                // creates the fixed folder when needed and aborts with a message if that fails.
                // Location 0 sets no folder.
                if (FileSavingLocation == 1)
                {
                    if (folderBrowser.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        SelectedSaveDestination = folderBrowser.SelectedPath;
                    }
                    else return;
                }
                else
                {
                    if (FileSavingLocation == 2)
                    {
                        if (!Directory.Exists(FileSavingSpecificFolder))
                        {
                            try
                            {
                                Directory.CreateDirectory(FileSavingSpecificFolder);
                            }
                            catch (Exception)
                            {
                                System.Windows.MessageBox.Show("Cannot access directory: " + FileSavingSpecificFolder + "\n\r.Please setup your saving folder again", "Problem occured", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                        SelectedSaveDestination = FileSavingSpecificFolder;
                    }
                }


                // The UI is locked and InConversionProcess is set before the thread starts, so
                // status updates from the worker meet the conversion layout.
                BeginConversionProcess();

                convertingThread = new Thread(ConvertingProcess);
                convertingThread.Start();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message + "\n\r" + ex.StackTrace);
                App.AppendToLog(ex);
            }
        }


        /// <summary>
        /// Reveals the format controls in place of the format image. cbFormats visibility is one of
        /// the readiness conditions, so readiness is rechecked afterwards.
        /// </summary>
        private void imgFormat_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            cbFormats.Visibility = System.Windows.Visibility.Visible;
            lbAdvancedCodec.Visibility = System.Windows.Visibility.Visible;
            imgSelectFormat.Visibility = System.Windows.Visibility.Visible;
            lbFormatInstruction.Visibility = System.Windows.Visibility.Visible;
            lbSetAsDefault.Visibility = System.Windows.Visibility.Visible;

            imgFormat.Visibility = System.Windows.Visibility.Hidden;


            ShowOpacity(cbFormats);
            ShowOpacity(lbAdvancedCodec);
            ShowOpacity(imgSelectFormat);

            cbFormats.Focus();

            CheckReadyToConvert();
        }

        /// <summary>
        /// The settings dialog opens modally and only when at least one row is selected.
        /// </summary>
        private void lbFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbFiles.SelectedItems.Count > 0)
            {
                AudioSettings asdlg = new AudioSettings(this);
                asdlg.ShowDialog();
            }
        }

        #endregion
        // Other functions
        #region Soundfont loader

        private void LoadSoundfont(string FileName)
        {
            // The path is stored before parsing. The parsed SoundFont object is used here only for
            // its bank name, since each conversion loads the file again from SoundfontPath.
            SoundfontPath = FileName;

            sf = new SoundFont(FileName);

            lbSoundfont.Content = sf.FileInfo.BankName;

            // Append to debug log

            App.AppendToLog("Soundfont information loaded: " + FileName);

        }
        #endregion
        #region Files loader
        /// <summary>
        /// Offers a drop effect only when the drag carries files; other data keeps the default
        /// effect.
        /// </summary>
        private void FilesDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                e.Effects = System.Windows.DragDropEffects.All;
        }

        /// <summary>
        /// Only paths ending in .mid or .midi, in any case, are added, and other dropped files are
        /// ignored. The list view is switched on only if it was hidden and at least one file was
        /// added.
        /// </summary>
        private void FilesDrop(object sender, DragEventArgs e)
        {
            // Note that you can have more than one file.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            foreach (string file in files)
            {
                if (file.EndsWith(".mid", StringComparison.CurrentCultureIgnoreCase) || file.EndsWith(".midi", StringComparison.CurrentCultureIgnoreCase))
                    AddFile(file);

            }

            

            if (lbFiles.Visibility == Visibility.Hidden)
                if (lbFiles.Items.Count > 0)
                    ShowFilesList();
        }

        /// <summary>
        /// Duplicates are detected with the list's own equality test on the path string, so the
        /// same path with different letter case counts as a new entry. A new row's settings start
        /// with the current default codec.
        /// </summary>
        private void AddFile(string FileName)
        {

            if (!lbFiles.Items.Contains(FileName))
            {
                lbFiles.Items.Add(FileName);

                SynthesizerAudioConfiguration cfg = new SynthesizerAudioConfiguration();
                cfg.SelectedCodec = GlobalCodec;
                lsConfigs.Add(cfg);
            }
        }
        #endregion
        #region Conversion process

        /// <summary>
        /// Guarded by InConversionProcess, so a second call during a run does nothing. Disables the
        /// thumb buttons and options, resets CurrentFile, hides the editing controls, shows the
        /// progress controls, turns off hit testing on the inputs, slides the blue-line group up 75
        /// px over 1 s and clears the result lists.
        /// </summary>
        private void BeginConversionProcess()
        {
            if (!InConversionProcess)
            {
                btnBrowse.IsEnabled = false;
                btnConvert.IsEnabled = false;
                lbOptions.IsEnabled = false;
                CurrentFile = 0;
                InConversionProcess = true;
                HideOpacity(imgFade);
                imgBtnLeft.Visibility = System.Windows.Visibility.Hidden;
                imgBtnRight.Visibility = System.Windows.Visibility.Hidden;
                imgColorOverlay.Visibility = System.Windows.Visibility.Hidden;

                btnAdd.Visibility = System.Windows.Visibility.Hidden;
                btnRemove.Visibility = System.Windows.Visibility.Hidden;
                btnClearList.Visibility = System.Windows.Visibility.Hidden;

                lbFiles.Visibility = System.Windows.Visibility.Hidden;
                imgSelectFormat.Visibility = System.Windows.Visibility.Hidden;
                lbAdvancedCodec.Visibility = System.Windows.Visibility.Hidden;
                cbFormats.Visibility = System.Windows.Visibility.Hidden;

                lbCurrentSF.Visibility = System.Windows.Visibility.Hidden;
                lbSoundfont.Visibility = System.Windows.Visibility.Hidden;

                imgFilesToConvert.Visibility = System.Windows.Visibility.Hidden;
                lbSetAsDefault.Visibility = System.Windows.Visibility.Hidden;
                lbFormatInstruction.Visibility = System.Windows.Visibility.Hidden;


                gridReport.Visibility = System.Windows.Visibility.Hidden;
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

                lbSetAsDefault.Visibility = System.Windows.Visibility.Hidden;

                lbCurrentFile.Visibility = System.Windows.Visibility.Visible;
                lbTotal.Visibility = System.Windows.Visibility.Visible;
                lbCurrentFilePercentage.Visibility = System.Windows.Visibility.Visible;
                lbTotalPercentage.Visibility = System.Windows.Visibility.Visible;
                gridTotal.Visibility = System.Windows.Visibility.Visible;
                gridCurrent.Visibility = System.Windows.Visibility.Visible;

                ShowOpacity(lbCurrentFile);
                ShowOpacity(lbTotal);
                ShowOpacity(lbCurrentFilePercentage);
                ShowOpacity(lbTotalPercentage);
                ShowOpacity(gridTotal);
                ShowOpacity(gridCurrent);

                lbSoundfont.IsHitTestVisible = false;
                imgSelectFormat.IsHitTestVisible = false;
                cbFormats.IsHitTestVisible = false;
                imgConvertNow.IsHitTestVisible = false;

                // Blue line transition
                TranslateTransform TransitionMove = new TranslateTransform();
                DoubleAnimation daMove = new DoubleAnimation(0, -75, new Duration(TimeSpan.FromSeconds(1)));
                gridBlueGlowLine.RenderTransform = TransitionMove;
                imgConvertNow.RenderTransform = TransitionMove;
                imgAV.RenderTransform = TransitionMove;
                lbInstruction.RenderTransform = TransitionMove;
                lbInstruction.Content = "Conversion process is in progress";

                TransitionMove.BeginAnimation(TranslateTransform.YProperty, daMove);
                imgConvertNow.Cursor = Cursors.Arrow;

                SuccessedFiles.Clear();
                FailedFiles.Clear();
            }
        }

        /// <summary>
        /// Runs on the UI thread after the worker's loop ends and before EndConversionProcess
        /// removes finished rows, so the total still includes them. For example, 3 files with 2
        /// successes give "2 of 3 files converted successfully" and "1 of 3 file failed". Files
        /// skipped by the conflict policy are counted in neither list.
        /// </summary>
        private void ShowConversionReport()
        {
            lbCurrentFile.Visibility = System.Windows.Visibility.Hidden;
            lbTotal.Visibility = System.Windows.Visibility.Hidden;
            lbCurrentFilePercentage.Visibility = System.Windows.Visibility.Hidden;
            lbTotalPercentage.Visibility = System.Windows.Visibility.Hidden;
            gridTotal.Visibility = System.Windows.Visibility.Hidden;
            gridCurrent.Visibility = Visibility.Hidden;

            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

            HideOpacity(lbCurrentFile);
            HideOpacity(lbTotal);
            HideOpacity(lbCurrentFilePercentage);
            HideOpacity(lbTotalPercentage);
            HideOpacity(gridTotal);
            HideOpacity(gridCurrent);

            lbReportSuccess.Content = "" + SuccessedFiles.Count + " of " + lbFiles.Items.Count + (SuccessedFiles.Count > 1 ? " files" : " file") + " converted successfully";
            lbReportFailed.Content = "" + FailedFiles.Count + " of " + lbFiles.Items.Count + (FailedFiles.Count > 1 ? " files" : " file") + " failed";


            lbInstruction.Content = "Conversion completed";


            gridReport.Visibility = Visibility.Visible;
            ShowOpacity(gridReport);
            ShowOpacity(lbInstruction);
        }


        /// <summary>
        /// Resets the title, plays the sound and flashes the taskbar when enabled, and opens the
        /// output folder. It can remove the successful rows, then restores the editing UI and
        /// slides the blue-line group back down.
        /// </summary>
        private void EndConversionProcess()
        {
            if (InConversionProcess)
            {
                Title = "MIDI Converter";
                if (PlayDing)
                {
                    spSuccessSound.Play();

                    // Native put taskbar to blink function when flashing
                    FLASHWINFO fInfo = new FLASHWINFO();

                    // The native call reads cbSize to know the struct's size, so it must be the
                    // marshalled size of FLASHWINFO in bytes.
                    fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(FLASHWINFO)));
                    fInfo.hwnd = (new WindowInteropHelper(this)).Handle;
                    // FLASHW_ALL flashes both the caption and the taskbar button, and
                    // FLASHW_TIMERNOFG keeps them flashing until the window comes to the
                    // foreground. A timeout of 0 uses the default flash rate.
                    fInfo.dwFlags = ((int)(FLASHWINFOFLAGS.FLASHW_ALL | FLASHWINFOFLAGS.FLASHW_TIMERNOFG));
                    fInfo.dwTimeout = 0;

                    FlashWindowEx(ref fInfo);
                }

                // The folder opens only for saving locations 1 and 2 and only if at least one file
                // succeeded. The path is quoted so spaces survive as a single argument.
                if (OpenFolderAfterward)
                    if (FileSavingLocation > 0 && SuccessedFiles.Count > 0)
                        new Process()
                        {
                            StartInfo = new ProcessStartInfo("explorer.exe", "\"" + (new DirectoryInfo(SelectedSaveDestination)).FullName + "\"")
                            {
                                UseShellExecute = true
                            }
                        }.Start();

                // Each finished row is found by its path; its settings are removed first and then
                // the row, at the same index, keeping the two lists paired. A path no longer in
                // the list (index -1) is skipped.
                if (RemoveSuccess)
                    foreach (string s in SuccessedFiles)
                    {
                        int index = lbFiles.Items.IndexOf(s);
                        if (index >= 0)
                        {
                            lsConfigs.RemoveAt(index);
                            lbFiles.Items.RemoveAt(index);
                        }
                    }
                InConversionProcess = false;
                HideOpacity(lbInstruction);
                imgBtnLeft.Visibility = Visibility.Visible;
                imgBtnRight.Visibility = Visibility.Visible;
                imgColorOverlay.Visibility = Visibility.Visible;

                btnAdd.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnClearList.Visibility = Visibility.Visible;

                lbFiles.Visibility = Visibility.Visible;
                imgSelectFormat.Visibility = Visibility.Visible;
                lbAdvancedCodec.Visibility = Visibility.Visible;
                cbFormats.Visibility = Visibility.Visible;

                lbCurrentSF.Visibility = Visibility.Visible;
                lbSoundfont.Visibility = Visibility.Visible;

                imgFilesToConvert.Visibility = Visibility.Visible;
                lbSetAsDefault.Visibility = Visibility.Visible;
                lbFormatInstruction.Visibility = Visibility.Visible;

                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;


                ShowOpacity(imgBtnLeft);
                ShowOpacity(imgBtnRight);
                ShowOpacity(imgColorOverlay);


                ShowOpacity(btnAdd);
                ShowOpacity(btnRemove);
                ShowOpacity(btnClearList);

                ShowOpacity(lbFiles);
                ShowOpacity(imgSelectFormat);
                ShowOpacity(lbAdvancedCodec);
                ShowOpacity(cbFormats);

                ShowOpacity(lbCurrentSF);
                ShowOpacity(lbSoundfont);

                ShowOpacity(imgFilesToConvert);
                ShowOpacity(lbFormatInstruction);


                lbSoundfont.IsHitTestVisible = true;
                imgSelectFormat.IsHitTestVisible = true;
                cbFormats.IsHitTestVisible = true;
                imgConvertNow.IsHitTestVisible = true;

                // Blue line transition
                TranslateTransform TransitionMove = new TranslateTransform();
                DoubleAnimation daMove = new DoubleAnimation(-75, 0, new Duration(TimeSpan.FromSeconds(1)));
                gridBlueGlowLine.RenderTransform = TransitionMove;
                imgConvertNow.RenderTransform = TransitionMove;
                imgAV.RenderTransform = TransitionMove;
                lbInstruction.RenderTransform = TransitionMove;


                TransitionMove.BeginAnimation(TranslateTransform.YProperty, daMove);

                btnBrowse.IsEnabled = true;
                btnConvert.IsEnabled = true;
                lbOptions.IsEnabled = true;

                imgConvertNow.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Lets the encoder's progress callback pass SetCurrentPercentage to Dispatcher.Invoke with
        /// a single double argument.
        /// </summary>
        private delegate void SetPercentage(double percent);

        /// <summary>
        /// Runs on the worker thread. For each listed file it picks an encoder from the codec and
        /// works out the output path. It applies the conflict policy, renders the MIDI with the
        /// synthesizer, and for encoded formats encodes the temporary WAV while blocking until the
        /// encoder ends. After the loop it shows the report, pauses 2.5 s and restores the UI.
        /// </summary>
        private void ConvertingProcess()
        {
            bool ConversionSuccess;
            string FileName;

            bool Success = false;

            SetPercentage sp = new SetPercentage(SetCurrentPercentage);



            // CurrentFile advances once per pass, including skipped files, so
            // lbFiles.Items[CurrentFile] stays the same entry as FileInput.
            foreach (string FileInput in lbFiles.Items)
            {
                // Reset for each file because the encoder's Done callback is what sets it for
                // encoded formats.
                Success = false;



                // Only the file name without its folder is shown in the status text.
                ConversionFileName = (new FileInfo("" + lbFiles.Items[CurrentFile])).Name;
                ConversionSuccess = true;

                // There is one auto-reset event per file, disposed when the file is done. Done or
                // Canceled sets it, and the worker blocks on it at the encode stage, so the next
                // file starts only after this file's encoder has finished.
                EventWaitHandle SecondStageWait = new EventWaitHandle(false, EventResetMode.AutoReset);
                FileName = "";
                try
                {
                    SynthesizerAudioConfiguration Config = lsConfigs[lbFiles.Items.IndexOf(FileInput)];
                    FileInfo finfo = new FileInfo(FileInput);

                    // Reset for each file so FLAC settings from an earlier file do not carry over
                    // to the next.
                    LosslessExtension = "wav";

                    AudiolizeProcessFactor = 0.5;
                    Configuration GlobalConfig = MessagingManager.GetObject().GlobalConfiguration;

                    // MP3, AAC and OGG create an encoder configured from the global settings. FLAC
                    // and WAV set no encoder, and the synthesizer writes the final file itself.
                    switch (Config.SelectedCodec)
                    {
                        case 0: // MP3

                            encoder = new LanvaTor.MediaEncoder.MP3Encoder();
                            ConfigurationUtil.BindEncoderSettings(GlobalConfig, encoder);
                            break;

                        case 1: // AAC

                            encoder = new LanvaTor.MediaEncoder.AACEncoder();
                            ConfigurationUtil.BindEncoderSettings(GlobalConfig, encoder);
                            break;

                        case 2: // OGG

                            encoder = new LanvaTor.MediaEncoder.OGGEncoder();
                            ConfigurationUtil.BindEncoderSettings(GlobalConfig, encoder);
                            break;

                        case 3: // FLAC
                            LosslessExtension = "flac";
                            AudiolizeProcessFactor = 1;
                            encoder = null;
                            break;


                        case 4: // PCM WAV

                            encoder = null;
                            AudiolizeProcessFactor = 1;

                            break;

                    }

                    // The input path is a placeholder; both branches below replace FileName with
                    // the file the synthesizer will write.
                    FileName = FileInput;

                    if (encoder != null)
                    {
                        // Encoded formats render first to a randomly named .wav in the temp
                        // folder. That file is the encoder's input and is deleted after encoding.
                        FileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + "." + LosslessExtension);

                        // Maps encoder progress onto the second half of the file's bar: p percent
                        // becomes 0.5 + p/200, so 40% shows as 0.7. Invoke blocks the callback
                        // until the UI thread has applied it.
                        encoder.Progress += new LanvaTor.MediaEncoder.EncoderBase.ProgressEventHandler((LanvaTor.MediaEncoder.EncoderProgress progress) =>
                            {
                                this.Dispatcher.Invoke(sp, 0.5 + (progress.PercentDone / 100d) * 0.5);
                            });
                        // Done marks the file successful and releases the worker. Canceled only
                        // releases it, so a cancelled encode counts as a failure.
                        encoder.Done += new LanvaTor.MediaEncoder.EncoderBase.DoneEventHandler(() =>
                            {

                                Success = true;
                                SecondStageWait.Set();
                            });
                        encoder.Canceled += new LanvaTor.MediaEncoder.EncoderBase.CanceledEventHandler(() =>
                            {

                                SecondStageWait.Set();
                            });

                        encoder.InputFile = FileName;



                        // The codec extension is appended to the full source name, so song.mid
                        // becomes song.mid.mp3. The file goes next to the source for location 0,
                        // otherwise into SelectedSaveDestination.
                        string EncodedDest = "";
                        if (FileSavingLocation == 0)
                            EncodedDest = finfo.FullName + "." + encoder.EncoderFileExtension;
                        else
                            EncodedDest = System.IO.Path.Combine(SelectedSaveDestination, finfo.Name + "." + encoder.EncoderFileExtension);

                        string ProcessedDest;
                        // A false result means the conflict policy chose to skip: the event is
                        // disposed, the index advances and the loop moves on without adding the
                        // file to either result list.
                        if (ProcessPath(EncodedDest, out ProcessedDest))
                        {
                            encoder.OutputFile = ProcessedDest;
                        }
                        else
                        {
                            SecondStageWait.Dispose();
                            CurrentFile++;
                            continue;
                        }

                    }
                    else
                    {

                        // Lossless output is rendered straight to its final path, named the same
                        // way as encoded output, for example song.mid.wav.
                        if (FileSavingLocation == 0)
                            FileName = finfo.FullName + "." + LosslessExtension;
                        else
                            FileName = System.IO.Path.Combine(SelectedSaveDestination, finfo.Name + "." + LosslessExtension);

                        string ProcessedDest;
                        if (ProcessPath(FileName, out ProcessedDest))
                        {
                            FileName = ProcessedDest;
                        }
                        else
                        {
                            SecondStageWait.Dispose();
                            CurrentFile++;
                            continue;
                        }



                    }


                    // The status fields are written here, then SetConversionStatusText runs on the
                    // UI thread to show them.
                    ConversionText = "Audiolizing: ";
                    this.Dispatcher.Invoke(new ThreadStart(SetConversionStatusText));
                    settings = new Settings();

                    // This setting tells the synthesizer's file output where to write the rendered
                    // audio.
                    settings.SetStr("audio.file.name", FileName);

                    settings.SynthMidiChannels = 24;

                    // Global synthesizer settings are applied after the fixed channel count and
                    // output file name.
                    ConfigurationUtil.BindSynthesizerSettings(settings, MessagingManager.GetObject().GlobalConfiguration);

                    synth = new Synthesizer(settings);
                    // The soundfont is loaded from its full path into the fresh synthesizer for
                    // every file.
                    synth.SFontLoad(new FileInfo(SoundfontPath).FullName);

                    // Applies the file's own chorus, reverb and gain values before switching
                    // chorus and reverb on or off from the same settings.
                    Config.SetChorusValue(synth);
                    Config.SetReverbValue(synth);
                    Config.SetGain(synth);

                    synth.Chorus(Config.ChorusEnabled);
                    synth.Reverb(Config.ReverbEnabled);

                    renderer = new FileRenderer(synth);
                    // The timer is started before playback so the bar moves during rendering. The
                    // code after this block treats the rendered file as complete once Render
                    // returns.
                    renderPlayer = renderer.StartRenderer(FileInput, FileName);

                    progressTimer.Start();
                    renderPlayer.Play();
                    renderer.Render();

                }
                catch (Exception ex)
                {
                    // Append to debug session

                    App.AppendToLog(ex);
                    // Any failure while preparing or rendering is logged and marks the file
                    // failed, which also skips the encoding stage.
                    ConversionSuccess = false;
                }
                finally
                {

                    // Runs whether rendering succeeded or threw, stopping the progress poll and
                    // disposing this file's audio objects.
                    progressTimer.Stop();
                    if (renderPlayer != null)
                        renderPlayer.Dispose();
                    if (renderer != null)
                        renderer.Dispose();

                    if (synth != null)
                        synth.Dispose();

                    if (settings != null)
                        settings.Dispose();
                }
                // Second stage for encoded formats: the worker starts the encoder and blocks until
                // Done or Canceled sets the event. It then deletes the temporary WAV whatever the
                // outcome. Lossless files succeed as soon as rendering succeeds.
                if (ConversionSuccess)
                {
                    if (encoder != null)
                    {
                        ConversionText = "Encoding to " + encoder.EncoderFileExtension + ": ";
                        this.Dispatcher.Invoke(new ThreadStart(SetConversionStatusText));
                        encoder.Start();
                        SecondStageWait.WaitOne();

                        File.Delete(FileName);
                    }
                    else Success = true;
                }

                if (Success)
                    SuccessedFiles.Add(FileInput);
                else
                    FailedFiles.Add(FileInput);

                SecondStageWait.Dispose();
                CurrentFile++;

            }

            // The report stays on screen for 2.5 s. Sleeping on the worker keeps the UI thread
            // responsive meanwhile.
            this.Dispatcher.Invoke(new ThreadStart(ShowConversionReport));
            Thread.Sleep(2500);
            this.Dispatcher.Invoke(new ThreadStart(EndConversionProcess));
        }


        /// <summary>
        /// Applies FileConflictResolution to a target path. True means write to ProcessedPath, and
        /// false means skip this file. Only the rename case changes the path, and the ask case
        /// shows a Yes/No box only when the file exists.
        /// </summary>
        private bool ProcessPath(string OriginalPath, out string ProcessedPath)
        {
            ProcessedPath = OriginalPath;

            switch (FileConflictResolution)
            {
                case 1: // Rename
                    FileInfo fi = new FileInfo(OriginalPath);
                    int DupCount = 1;
                    while (File.Exists(ProcessedPath))
                    {
                        // The numbered name is always built from the original name, so existing
                        // copies give song.mid_1.mp3, then song.mid_2.mp3, and so on until a free
                        // name is found.
                        ProcessedPath = Path.Combine(fi.DirectoryName, fi.Name.Replace(fi.Extension, "_" + (DupCount++) + fi.Extension));
                    }
                    return true;

                case 2: // Overwrite
                    return true;

                case 3: // Skip
                    // Skip proceeds only when nothing exists at the target yet.
                    return (!File.Exists(OriginalPath));

                case 0: // Ask
                    if (File.Exists(OriginalPath))
                    {
                        if (System.Windows.MessageBox.Show("File \"" + OriginalPath + "\"already exist. Overwrite it?", "MIDI Converter", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return false;
                        }
                    }
                    return true;

                default: // Should be not be executed but anyway
                    return true;
            }




        }

        /// <summary>
        /// Combines the stage text and file name written by the worker; the worker calls it through
        /// Dispatcher.Invoke, and HideInstruction calls it while a conversion is running.
        /// </summary>
        private void SetConversionStatusText()
        {
            lbInstruction.Content = ConversionText + ConversionFileName;
            ShowOpacity(lbInstruction);
        }

        /// <summary>
        /// Runs on the UI thread while rendering. The render fraction is the current tick over the
        /// total ticks, scaled by AudiolizeProcessFactor. For example, tick 960 of 3840 with factor
        /// 0.5 gives 0.125.
        /// </summary>
        void progressTimer_Tick(object sender, EventArgs e)
        {
            SetCurrentPercentage((double)renderPlayer.CurrentTick() / renderPlayer.TotalTicks() * AudiolizeProcessFactor);

        }

        /// <summary>
        /// percent is the current file's fraction from 0 to 1. Overall progress is (CurrentFile +
        /// percent) / file count. For example, with 4 files, CurrentFile 1 and percent 0.5, the
        /// result is 0.375. Both bars are 450 px wide at 100%. The "#.#" format prints nothing for
        /// zero, so a label can briefly read just "%".
        /// </summary>
        private void SetCurrentPercentage(double percent)
        {
            // Morph
            try
            {
                double totalpercent = (1.0 / lbFiles.Items.Count) * CurrentFile + (percent / lbFiles.Items.Count);
                imgCurrent.Width = 450d * percent;
                imgTotal.Width = 450d * totalpercent;
                TaskbarItemInfo.ProgressValue = totalpercent;
                Title = "MIDI Converter (" + (totalpercent * 100).ToString("#.#") + "%)";
                lbCurrentFilePercentage.Content = "" + (percent * 100).ToString("#.#") + "%";
                lbTotalPercentage.Content = "" + (totalpercent * 100).ToString("#.#") + "%";

            }
            catch (Exception)
            {
                // Intentionally ignore. Because background SCHandleThread problem.
            }
        }


        /// <summary>
        /// Selection categories: 0 means files but none selected, 1 means an empty list, 2 means
        /// one row, 3 means several. The label fades in again only when the category changes.
        /// </summary>
        private int OldSelectionType = 0, SelectionType = 0;
        private void lbFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the codec of the first selected row. If this changes the combo's index,
            // cbFormats_SelectionChanged runs and writes that codec to every selected row.
            if (lbFiles.SelectedItems.Count > 0)
                cbFormats.SelectedIndex = lsConfigs[lbFiles.SelectedIndex].SelectedCodec;
            if (lbFiles.SelectedItems.Count == 0)
            {
                if (lbFiles.Items.Count > 0)
                {
                    lbFormatInstruction.Content = "Select output format for every file:";
                    SelectionType = 0;
                }
                else
                    if (lbFiles.Items.Count == 0)
                    {
                        lbFormatInstruction.Content = "Select the default output format";
                        SelectionType = 1;
                    }
            }
            else
                if (lbFiles.SelectedItems.Count == 1)
                {
                    lbFormatInstruction.Content = "Select output format for selected file:";
                    SelectionType = 2;
                }
                else
                {
                    lbFormatInstruction.Content = "Select output format for the selected group:";
                    SelectionType = 3;
                }

            if (SelectionType != OldSelectionType)
            {
                OldSelectionType = SelectionType;
                ShowOpacity(lbFormatInstruction);
            }
            
        }

        /// <summary>
        /// With no rows selected, the choice becomes the default for all files and for new ones;
        /// otherwise it is written to each selected row only. The set-as-default link fades in when
        /// the choice differs from GlobalCodec and fades out when they match again. The Opacity
        /// checks stop the same fade from restarting.
        /// </summary>
        private void cbFormats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            if (lbFiles.SelectedItems.Count == 0)
                SetDefaultFormat(cbFormats.SelectedIndex);
            else
                foreach (object o in lbFiles.SelectedItems)
                    lsConfigs[lbFiles.Items.IndexOf(o)].SelectedCodec = cbFormats.SelectedIndex;
            // Guards the case where this handler runs before the lbSetAsDefault field has been
            // assigned.
            if (lbSetAsDefault != null)
                if (cbFormats.SelectedIndex != GlobalCodec && lbSetAsDefault.Opacity != 1)
                {
                    ShowOpacity(lbSetAsDefault);
                    lbSetAsDefault.IsHitTestVisible = true;

                }
                else
                    if (cbFormats.SelectedIndex == GlobalCodec && lbSetAsDefault.Opacity != 0)
                    {
                        HideOpacity(lbSetAsDefault);
                        lbSetAsDefault.IsHitTestVisible = false;
                    }

        }

        /// <summary>
        /// Overwrites the codec of every listed file, not just selected ones, and sets GlobalCodec,
        /// which AddFile gives to files added later.
        /// </summary>
        private void SetDefaultFormat(int Index)
        {
            foreach (SynthesizerAudioConfiguration sac in lsConfigs)
                sac.SelectedCodec = Index;
            this.GlobalCodec = Index;
        }
        #endregion

        /// <summary>
        /// Controls are enabled only when the check passes. On failure the caller closes the
        /// window, so nothing here is disabled.
        /// </summary>
        private bool CheckActivate()
        {
            bool status = LanvaTor.Activator.Activator.CheckActivate(new Wpf32Window(this));
            if (status)
            {

                btnBrowse.IsEnabled = true;
                imgBrowse.IsEnabled = true;
                imgConvertNow.IsEnabled = true;

                imgSelectFormat.IsEnabled = true;
            }

            return status;

        }

        private void lbOptions_MouseEnter(object sender, MouseEventArgs e)
        {
            // Changing instruction


            lbInstruction.Content = "Configure the program";

            ShowOpacity(lbInstruction);

            ShowOpacity(lbOptions);
        }

        /// <summary>
        /// The options label returns to 0.7 opacity, like the soundfont label.
        /// </summary>
        private void lbOptions_MouseLeave(object sender, MouseEventArgs e)
        {
            HideInstruction();
            lbOptions.BeginAnimation(Window.OpacityProperty, daHideSFOpacity);
        }

        private void lbOptions_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessagingManager.GetObject().LoadConfigUI(6);
        }

        /// <summary>
        /// A left click opens the button's context menu anchored to the button; without a context
        /// menu the click does nothing.
        /// </summary>
        private void btnHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (btnHelp.ContextMenu != null)
            {
                btnHelp.ContextMenu.PlacementTarget = btnHelp;
                btnHelp.ContextMenu.IsOpen = true;
            }
        }

        private void contextMenu_About(object sender, RoutedEventArgs e)
        {
            new frmAbout().ShowDialog(new Wpf32Window(this));
        }

        private void contextMenu_CheckForUpdate(object sender, RoutedEventArgs e)
        {
            Updater.CheckForUpdate(false, new Wpf32Window(this));
        }
        

        private void contextMenu_HelpTopics(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.midi-converter-help.example/ug/midi-converter/");
        }


        #region One Instance checker
        /// <summary>
        /// OneInstanceEvent is the named event shared between instances. windowActivateThread waits
        /// on it in the first instance and is aborted in MainWindow_Closed.
        /// </summary>
        internal EventWaitHandle OneInstanceEvent;
        internal Thread windowActivateThread;

        /// <summary>
        /// If OpenExisting succeeds, another instance owns the event, so this one sets it and
        /// returns false to close itself. If the event does not exist, this instance creates it as
        /// auto-reset and starts the listener thread. Any other error also returns false.
        /// </summary>
        bool CheckFirstInstance()
        {
            try
            {
                OneInstanceEvent = EventWaitHandle.OpenExisting(OneInstanceEventName);

            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // ..Swallow the exception..  event not found..
                OneInstanceEvent = new EventWaitHandle(false, EventResetMode.AutoReset, OneInstanceEventName);
                windowActivateThread = new Thread(WindowActivate);
                windowActivateThread.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            // Wakes the first instance's listener, which brings that window to the front.
            OneInstanceEvent.Set();
            return false;

        }

        /// <summary>
        /// Loops forever. Each Set wakes exactly one wait because the event is auto-reset, and the
        /// window is then activated on the UI thread.
        /// </summary>
        void WindowActivate()
        {
            while (true)
            {
                OneInstanceEvent.WaitOne();
                this.Dispatcher.Invoke(new MethodInvoker(() => { this.Activate(); }));
            }


        }

        /// <summary>
        /// The listener never leaves its loop and is a foreground thread, so it is aborted here to
        /// let the process end.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            if (windowActivateThread != null)
                windowActivateThread.Abort();
        }
        #endregion
    }
}
