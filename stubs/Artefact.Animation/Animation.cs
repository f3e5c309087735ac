// Stand-in for the Artefact.Animation WPF animation library: rotations on an element's transform
// group, and a timeout with a completion callback.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Artefact.Animation
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Gives the element a transform group of scale, skew, rotate and translate.
        /// </summary>
        public static void NormalizeTransformGroup(this UIElement element)
        {
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new SkewTransform());
            group.Children.Add(new RotateTransform());
            group.Children.Add(new TranslateTransform());
            element.RenderTransform = group;
        }

        /// <summary>
        /// Turns the element to the angle in the given seconds, the ease mapping elapsed fraction
        /// to progress.
        /// </summary>
        public static EaseObject RotateTo(this UIElement element, double angle, double seconds, Func<double, double> ease)
        {
            var rotate = (element.RenderTransform as TransformGroup)?.Children.OfType<RotateTransform>().FirstOrDefault();
            if (rotate == null)
            {
                element.NormalizeTransformGroup();
                rotate = ((TransformGroup)element.RenderTransform).Children.OfType<RotateTransform>().First();
            }
            var result = new EaseObject();
            var animation = new DoubleAnimation(angle, TimeSpan.FromSeconds(seconds))
            {
                EasingFunction = new FuncEase(ease)
            };
            animation.Completed += (s, e) => result.RaiseComplete();
            rotate.BeginAnimation(RotateTransform.AngleProperty, animation);
            return result;
        }

        private class FuncEase : EasingFunctionBase
        {
            private readonly Func<double, double> _ease;

            public FuncEase(Func<double, double> ease)
            {
                _ease = ease;
            }

            protected override double EaseInCore(double normalizedTime) => _ease(normalizedTime);

            protected override Freezable CreateInstanceCore() => new FuncEase(_ease);
        }
    }

    /// <summary>
    /// A running animation; Complete is raised with its progress (1) when it ends.
    /// </summary>
    public class EaseObject
    {
        public event Action<EaseObject, double> Complete;

        internal void RaiseComplete() => Complete?.Invoke(this, 1d);
    }

    /// <summary>
    /// Calls back once the milliseconds have passed, on the dispatcher of the thread that made it.
    /// </summary>
    public class Timeout
    {
        private readonly DispatcherTimer _timer;
        private Action<Timeout> _onComplete;

        public Timeout(int milliseconds, bool start)
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                _onComplete?.Invoke(this);
            };
            if (start) _timer.Start();
        }

        public Timeout OnComplete(Action<Timeout> onComplete)
        {
            _onComplete = onComplete;
            return this;
        }
    }
}
