/*
 * A two-option toggle whose white highlight border slides between the left and right halves of the
 * control. A click sets Status to 1, picks the direction from the highlight's current margin,
 * swaps the label colours and starts a 300 ms margin animation. Its Completed handler then settles
 * Status on 0 (highlight right) or 2 (highlight left). ShowStatue turns that state into a Boolean,
 * and uses the IsRight direction flag while the animation is still running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BoxV2_02_Aiot.Resource.ControlSelf
{
    /// <summary>
    /// SwitchButton.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchButton : UserControl
    {
        /// <summary>
        /// 0 means the highlight is on the right, 2 means it is on the left, and 1 means an
        /// animation is in progress.
        /// </summary>
        private int _status;

        public int Status
        {
            get { return _status; }
            set
            {
                try
                {
                    // Only 0 and 2 move the highlight and recolour the labels; any other value,
                    // including 1, is stored without a visual change.
                    switch (value)
                    {
                        case 0:
                            bord1.BeginAnimation(Border.MarginProperty, null);
                            bord1.Margin = TknsRight;
                            lbLeft.Foreground = brushwhite;
                            lbRight.Foreground = brushblack;
                            break;
                        case 2:
                            bord1.BeginAnimation(Border.MarginProperty, null);
                            bord1.Margin = TknsLeft;
                            lbLeft.Foreground = brushblack;
                            lbRight.Foreground = brushwhite;
                            break;
                    }
                    _status = value;
                }
                catch {}
            }
        }

        /// <summary>
        /// bord1 is 90 wide and left-aligned in a 180-wide control, so a left margin of 0 covers
        /// the left half and 90 covers the right half.
        /// </summary>
        Thickness TknsLeft = new Thickness(0, 0, 0, 0);
        Thickness TknsRight = new Thickness(90, 0, 0, 0);

        Brush brushwhite = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
        Brush brushblack = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));

        private string _textleft;

        public string TextLeft
        {
            get { return _textleft; }
            set
            {
                lbLeft.Content = value;
                _textleft = value;
            }
        }

        private string _textright;

        public string TextRight
        {
            get { return _textright; }
            set
            {
                lbRight.Content = value;
                _textright = value;
            }
        }


        /// <summary>
        /// The captions are still unset here; TextLeft and TextRight assigned later reach the
        /// labels through their setters.
        /// </summary>
        public SwitchButton()
        {
            InitializeComponent();
            lbLeft.Content = TextLeft;
            lbRight.Content = TextRight;
        }
        /// <summary>
        /// Direction of the latest click: true when the highlight is sliding to the right.
        /// </summary>
        bool IsRight;

        public Boolean ShowStatue
        {
            get
            {
                switch (Status)
                {
                    case 0:
                        return true;
                    case 2:
                        return false;
                }
                // Reached while Status is 1 or any other value, so the result follows the side the
                // highlight is heading to.
                if (IsRight)
                    return true;
                else
                    return false;
            }
        }


        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bord2.IsMouseOver)
            {

                // Status 1 marks the switch as moving, so that SbQueOnCompleted knows to settle
                // it.
                Status = 1;
                if (bord1.Margin == TknsRight)
                {
                    IsRight = false;
                    // The label that will sit on the white highlight turns black, and the other
                    // turns white.
                    lbLeft.Foreground = brushblack;
                    lbRight.Foreground = brushwhite;
                    ThicknessAnimation tknAnm = new ThicknessAnimation();
                    tknAnm.From = TknsRight;
                    tknAnm.To = TknsLeft;
                    tknAnm.Duration = TimeSpan.FromMilliseconds(300);
                    Storyboard.SetTarget(tknAnm, bord1);
                    Storyboard.SetTargetProperty(tknAnm, new PropertyPath("(Border.Margin)"));
                    Storyboard sbTknAnm = new Storyboard();
                    sbTknAnm.Children.Add(tknAnm);
                    sbTknAnm.Completed += SbQueOnCompleted;
                    sbTknAnm.Begin();
                }
                if (bord1.Margin == TknsLeft)
                {
                    IsRight = true;
                    lbLeft.Foreground = brushwhite;
                    lbRight.Foreground = brushblack;
                    Storyboard sbTknAnm = new Storyboard();
                    ThicknessAnimation tknAnm = new ThicknessAnimation();
                    tknAnm.From = TknsLeft;
                    tknAnm.To = TknsRight;
                    tknAnm.Duration = TimeSpan.FromMilliseconds(300);
                    Storyboard.SetTarget(tknAnm, bord1);
                    Storyboard.SetTargetProperty(tknAnm, new PropertyPath("(Border.Margin)"));
                    sbTknAnm.Children.Add(tknAnm);
                    sbTknAnm.Completed += SbQueOnCompleted;
                    sbTknAnm.Begin();
                }
            }
        }

        public void SbQueOnCompleted(object sender, EventArgs eventArgs)
        {
            // Example: a click with the highlight on the right sets IsRight to false, so Status
            // becomes 2 here and ShowStatue turns false.
            if(Status==1)
            {
                if (IsRight)
                    Status = 0;
                else
                    Status = 2;
            }
        }
    }
}
