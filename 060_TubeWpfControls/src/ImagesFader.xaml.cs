/*
 * Shows a slideshow of the ImageSources collection by cross-fading two Image elements. Once the
 * control has loaded, no images leaves it empty, one image is set on ImageStatic, and two or more
 * start an ImageFader. The fader takes images from a circular list and alternately fades
 * ImageFading out and back in, giving the image at opacity 0 a new source after each fade.
 * RestingTimePerImage_ms and FadingDuration_ms are read only at load, so they must be set before
 * then.
 */
namespace TubeWpfControls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using AuxiliaryFunctions;

    using DurationTimeSpan = System.Windows.Duration;

    /// <summary>
    /// Interaction logic for ImagesFader.xaml
    /// </summary>
    [ContentProperty("ImageSources")]
    public partial class ImagesFader : UserControl
    {
        public ImagesFader()
        {
            // Each control gets its own collection before InitializeComponent, so images given as
            // XAML content (the ContentProperty) go into it and not into the single default
            // instance held in the property metadata, which every ImagesFader would otherwise
            // share.
            this.ImageSources = new ObservableCollection<ImageSource>();

            this.InitializeComponent();

            this.Loaded += this.OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            switch (this.ImageSources.Count)
            {
                case 0:
                    return;
                case 1:
                    this.ImageStatic.Source = this.ImageSources[0];
                    return;
            }

            // The fader object is not kept; the cycle continues through the Completed handlers it
            // attaches to its storyboards.
            new ImageFader(this.ImageStatic, this.ImageFading, this.RestingTimePerImage_ms, this.FadingDuration_ms, this.ImageSources);
        }

        /// <summary>
        /// Full time per image, fade included; with the defaults an image rests 8000 ms and then
        /// fades for 2000 ms.
        /// </summary>
        public int RestingTimePerImage_ms { get; set; } = 10000;

        public int FadingDuration_ms { get; set; } = 2000;

        public ObservableCollection<ImageSource> ImageSources
        {
            get => (ObservableCollection<ImageSource>)this.GetValue(ImageSourcesProperty);
            set => this.SetValue(ImageSourcesProperty, value);
        }
        
        
        public static readonly DependencyProperty ImageSourcesProperty = DependencyProperty.Register(
            "ImageSources",
            typeof(ObservableCollection<ImageSource>),
            typeof(ImagesFader),
            new PropertyMetadata(new ObservableCollection<ImageSource>()));

        private class ImageFader : DependencyObject
        {
            public ImageFader(Image imageStatic, Image imageFading, int restingTimePerImage_ms, int fadingTime_ms, ObservableCollection<ImageSource> sources)
            {
                // Fades are delayed so they end as each storyboard ends: with 10000 and 2000 the
                // fade starts at 8000 ms and finishes at 10000 ms.
                int beginningTime_ms = restingTimePerImage_ms - fadingTime_ms;

                this.CreateImageFader(imageStatic, imageFading, restingTimePerImage_ms, fadingTime_ms, beginningTime_ms, this.GetImageSequence(sources));
            }

            /// <summary>
            /// Returns the sequence of the images used for fading
            /// </summary>
            /// <param name="sources">The sources.</param>
            /// <returns>A queue of images sources</returns>
            private CircularLinkedList<ImageSource> GetImageSequence(ObservableCollection<ImageSource> sources)
            {
                CircularLinkedList<ImageSource> queue = new CircularLinkedList<ImageSource>();

                ImageSource[] reverseOrder = sources.ToArray();

                queue.InsertRange(reverseOrder);

                return queue;
            }

            /// <summary>
            /// Creates the image fader.
            /// </summary>
            /// <param name="imageStatic">The image static.</param>
            /// <param name="imageFading">The image fading.</param>
            /// <param name="restingTimePerImage_ms">The resting time per image ms.</param>
            /// <param name="fadingTime_ms">The fading time ms.</param>
            /// <param name="beginTime_ms">The begin time ms.</param>
            /// <param name="sources">The sources.</param>
            private void CreateImageFader(Image imageStatic, Image imageFading, int restingTimePerImage_ms, int fadingTime_ms, int beginTime_ms, CircularLinkedList<ImageSource> sources)
            {
                Duration restingDuration = TimeSpan.FromMilliseconds(restingTimePerImage_ms);
                Duration fadingDuration = TimeSpan.FromMilliseconds(fadingTime_ms);
                TimeSpan beginTime = TimeSpan.FromMilliseconds(beginTime_ms);

                // The first two sources returned by MoveNext go to ImageFading and ImageStatic, so
                // the first fade-out of ImageFading moves the view from the first image to the
                // second.
                imageFading.Source = sources.MoveNext();
                imageStatic.Source = sources.MoveNext();

                DoubleAnimation fadeOut = this.CreateAnimation(1, 0, fadingDuration, beginTime);
                DoubleAnimation fadeIn = this.CreateAnimation(0, 1, fadingDuration, beginTime);

                Storyboard fadeOutStory = new Storyboard { BeginTime = TimeSpan.FromMilliseconds(0), Duration = restingDuration };
                // Cloned before any child is added, so both storyboards share BeginTime and the
                // resting Duration but each holds only its own animation.
                Storyboard fadeInStory = fadeOutStory.Clone();

                fadeOutStory.Children.Add(fadeOut);
                fadeInStory.Children.Add(fadeIn);

                Storyboard.SetTarget(fadeOutStory, imageFading);
                Storyboard.SetTargetProperty(fadeOutStory, new PropertyPath(UIElement.OpacityProperty));

                // Once ImageFading is fully opaque again, ImageStatic receives the next source and
                // the fade-out restarts, so the two storyboards alternate indefinitely.
                fadeInStory.Completed += (sender, e) =>
                {
                    imageStatic.Source = sources.MoveNext();

                    Storyboard.SetTarget(fadeOutStory, imageFading);
                    Storyboard.SetTargetProperty(fadeOutStory, new PropertyPath(UIElement.OpacityProperty));

                    fadeOutStory.Begin();

                };
                // Once ImageFading is fully transparent, it receives the next source while at
                // opacity 0 and then fades back in.
                fadeOutStory.Completed += (sender, e) =>
                {
                    imageFading.Source = sources.MoveNext();

                    Storyboard.SetTarget(fadeInStory, imageFading);
                    Storyboard.SetTargetProperty(fadeInStory, new PropertyPath(UIElement.OpacityProperty));

                    fadeInStory.Begin();

                };

                fadeOutStory.Begin();

            }

            private DoubleAnimation CreateAnimation(double @from, double to, Duration duration, TimeSpan beginTime)
            {
                // From and To are both set, so each fade starts at full or zero opacity whatever
                // value the previous storyboard left.
                return new DoubleAnimation { To = to, From = @from, Duration = duration, BeginTime = beginTime };
            }
        }
    }
}
