namespace ZensaVel
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for MediaControlBar.xaml
    /// </summary>
    public partial class MediaControlBar : ContentControl
    {
        private MediaElement _mediaPlayer;
        private MediaClock _clock;
        private MediaTimeline _timeLine;
        private Window _container;

        public MediaControlBar()
        {
            this.InitializeComponent();
        }

        public void init(Window cont, MediaElement me, string fileName)
        {
            _container = cont;
            _timeLine = new MediaTimeline();
            _timeLine.Source = new Uri(fileName);
            _mediaPlayer = me;
            // The element and the timeline share one Uri, and assigning the clock afterwards hands
            // playback control to the clock.
            _mediaPlayer.Source = _timeLine.Source;
            _mediaPlayer.MediaOpened += new RoutedEventHandler(this.Element_MediaOpened);
            _mediaPlayer.MediaEnded += new RoutedEventHandler(this.Element_MediaEnded);
            _clock = _timeLine.CreateClock();
            _mediaPlayer.Clock = _clock;
        }

        private void Element_MediaOpened(object sender, EventArgs e)
        {
            // Initialize the MediaElement property values.
            this.VolumeSlider.Value = _mediaPlayer.Volume;

            // Initialize the SeekSlider
            TheTimeLineSlider.Maximum = _mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;

            // The clock starts only once the duration is known, so the seek slider's maximum is
            // set before any TimeChanged update moves it.
            _clock.Controller.Begin();

            // Add a handler for the clock's CurrentTimeInvalidated event
            _clock.CurrentTimeInvalidated += new EventHandler(this.TimeChanged);
        }

        private void Element_MediaEnded(object sender, EventArgs e)
        {
        }

        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            stop();
        }

        public void stop()
        {
            // Pause comes before Stop, and Play then restarts from the beginning because the clock
            // state is Stopped.
            _clock.Controller.Pause();
            _clock.Controller.Stop();
            this.PlayPauseBtn.Content = "Play";
            this.PlayPauseBtn.IsEnabled = true;
        }

        private void PlayPauseBtn_Click(object sender, RoutedEventArgs e)
        {
            // if the clock has state of Stop or is paused, start it up
            if ((_clock.CurrentState == ClockState.Stopped) || _clock.IsPaused)
            {
                // Check if the clock needs started or just resumed
                if (_clock.CurrentState == ClockState.Stopped)
                    _clock.Controller.Begin();
                // Begin on a paused clock may leave it paused, so Resume is checked separately
                // rather than as an else.
                if (_clock.IsPaused)
                    _clock.Controller.Resume();
                this.PlayPauseBtn.Content = "Pause";
            }
            else
            {
                // otherwise pause the clock
                _clock.Controller.Pause();
                this.PlayPauseBtn.Content = "Play";
            }
        }  
        
        // Seek the media clock to the slider position
        private void TheTimeLineSlider_ValueChanged(object sender,
                                System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            
            int sliderValue = (int)this.TheTimeLineSlider.Value;

            // Overloaded constructor takes the arguments days, hours, minutes, seconds, milliseconds.
            // Create a TimeSpan with miliseconds equal to the slider value.
            TimeSpan ts = new TimeSpan(0, 0, 0, 0, sliderValue);
            // TimeChanged also sets this slider during playback; the 5000 ms gap separates a user
            // drag from those small playback updates, so normal playback never seeks itself.
            if (Math.Abs(sliderValue - _mediaPlayer.Position.TotalMilliseconds) > 5000 )
            {
                _clock.Controller.Pause();
                PlayPauseBtn.Content = "Play";
                _clock.Controller.Seek(ts, System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);               
            }
            
            // At the end of the media Play is disabled until the slider moves back below the
            // maximum.
            if (sliderValue >= TheTimeLineSlider.Maximum)
            {
                _clock.Controller.Pause();
                PlayPauseBtn.Content = "Play";
                PlayPauseBtn.IsEnabled = false; 
            }
            else
            {
                if (!PlayPauseBtn.IsEnabled)
                {
                    PlayPauseBtn.IsEnabled = true;
                }            
            }

        }

        // Change the movie volume.
        private void VolumeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            _mediaPlayer.Volume = VolumeSlider.Value;
        }

        private void TimeChanged(object sender, EventArgs e)
        {
            // Synchronize the SeekTo position with the media element's position
            TheTimeLineSlider.Value = _mediaPlayer.Position.TotalMilliseconds;
            
        }

    }
}
