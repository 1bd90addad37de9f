/*
 * A one-line text that scrolls from right to left through its area, for the alarm notice in the
 * main window's title bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BoxUser.Resource.ControlSelf
{
    public class RuningText : Canvas
    {
        private readonly TextBlock textBlock = new TextBlock();
        private readonly TranslateTransform transform = new TranslateTransform();

        public RuningText()
        {
            ClipToBounds = true;
            textBlock.Foreground = Brushes.White;
            textBlock.RenderTransform = transform;
            Children.Add(textBlock);
            SizeChanged += (s, e) => Restart();
        }

        /// <summary>
        /// 滚动文字
        /// </summary>
        public string Text
        {
            get { return textBlock.Text; }
            set
            {
                textBlock.Text = value;
                Restart();
            }
        }

        private void Restart()
        {
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            SetTop(textBlock, Math.Max(0, (ActualHeight - textBlock.DesiredSize.Height) / 2));
            double from = ActualWidth;
            double to = -textBlock.DesiredSize.Width;
            double seconds = Math.Max(1, (from - to) / 60);
            DoubleAnimation animation = new DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            transform.BeginAnimation(TranslateTransform.XProperty, animation);
        }
    }
}
