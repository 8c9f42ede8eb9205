/*
 * Shows an endlessly looping loader animation of eight frames. A System.Threading.Timer fires
 * every 80 ms on a pool thread and hands each tick to the control's Dispatcher, where the next
 * frame is set on Loader. The animation starts on construction. StopRound asks it to end once the
 * current cycle reaches its last frame, and Stop then disposes the timer and hides the control.
 * DoRound clears that request and restarts the timer if it was stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Jalmebex.View.Controls
{
    public partial class ActivityImage : UserControl
    {
        private const string ImagePath = @"pack://application:,,,/JalmebexGui;component/Resources/Loader/loader_0";
        private List<BitmapImage> Images;
        private Timer timer;
        private int index;
        private bool EndRound;

        public ActivityImage()
        {
            InitializeComponent();
            Images = CreateImages();
            Start();
        }

        private void Start()
        {
            // Due time 0 makes the first frame show at once, then every 80 ms.
            timer = new Timer(Tick, null, 0, 80);
        }

        private void Tick(object state)
        {
            // Loader may only be touched on the UI thread, so the pool-thread callback is queued
            // to the Dispatcher.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                DoTick();
            }));
        }

        private void DoTick()
        {

            // Wraps the index to 0–7 for the eight frames, so after frame 7 the next tick shows
            // frame 0.
            index = index % 8;
            Loader.Source = Images[index];
            // Stopping waits for frame 7 so that a requested stop always finishes a whole cycle.
            if (index == 7 && EndRound)
            {
                Stop();
            }
            ++index;
        }

       public void DoRound()
        {
            if (timer == null)
            {
                Visibility = System.Windows.Visibility.Visible;
                // A restart always begins at the first frame.
                index = 0;
                Start();
            }
            EndRound = false;
        }

        public void StopRound()
        {
            EndRound = true;
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            Visibility = System.Windows.Visibility.Hidden;
        }

        private List<BitmapImage> CreateImages()
        {
            List<BitmapImage> imgs = new List<BitmapImage>();
            for (int i = 1; i <= 8; ++i)
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // Frames load from ImagePath followed by 1 to 8 and ".gif".
                image.UriSource = new Uri(ImagePath + i + ".gif", UriKind.RelativeOrAbsolute);
                image.EndInit();
                imgs.Add(image);
            }

            return imgs;
        }
    }
}
