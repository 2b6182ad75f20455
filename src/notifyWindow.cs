/*
 * Shows a topmost notification popup whose start position, animated property and end value come
 * from TrayPos.getXY for the window's size. Once loaded, that property animates to its end value
 * over one second. Clicking the close label or a 5-second timer started on becoming visible fades
 * the opacity from 1 to 0 over one second and then closes the window, while moving the mouse over
 * it closes it at once. The constructor shows the window itself, so the static Show only needs to
 * create one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace CP
{
	/// <summary>
	/// Interaction logic for notifyWindow.xaml
	/// </summary>
	public partial class notifyWindow : Window
	{
		#region Moving
		DoubleAnimation anim;
		int left;
		int top;
		DependencyProperty prop;
		int end;

		public static void Show(string text)
		{
			new notifyWindow(text);
		}

		public notifyWindow(string text)
		{
			InitializeComponent();

			TrayPos tp = new TrayPos();
			tp.getXY((int)Width, (int)Height, out top, out left, out prop, out end);

			Top = top;
			Left = left;

			anim = new DoubleAnimation(end, new Duration(TimeSpan.FromSeconds(1)));
			Topmost = true;

			label.Content = text;
			Show();
		}

		private void Window_Loaded_1(object sender, RoutedEventArgs e)
		{
			AnimationClock ac = anim.CreateClock();
			this.ApplyAnimationClock(prop, ac);
			close.MouseLeftButtonUp += new MouseButtonEventHandler(AnimationClosing);
		}

		private void Window_MouseEnter(object sender, MouseEventArgs e)
		{
			Close();
		}
		#endregion

		private void Label_MouseEnter(object sender, MouseEventArgs e)
		{
			close.Foreground = Brushes.Red;
		}

		private void close_MouseLeave(object sender, MouseEventArgs e)
		{
			close.Foreground = Brushes.White;
		}

		private void close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			
		}

		/// <summary>
		/// The storyboard targets the window by its Name, and any exception from building or
		/// starting it is shown in a message box instead of propagating.
		/// </summary>
		private void AnimationClosing(object sender, EventArgs e)
		{
			try
			{
				Storyboard sb = new Storyboard();
				DoubleAnimation Fader = new DoubleAnimation(1, 0, new System.Windows.Duration(TimeSpan.FromSeconds(1)));
				Fader.Completed += new EventHandler(this.OnFadeComplete);
				Storyboard.SetTargetName(Fader, this.Name);
				Storyboard.SetTargetProperty(Fader, new PropertyPath(UIElement.OpacityProperty));
				sb.Children.Add(Fader);
				sb.Begin(this);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
		}

		private void OnFadeComplete(object sender, EventArgs e)
		{
			this.Close();
		}


		DispatcherTimer time;

		private void win2_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
		{
			// the timer of the last showing stops when the window is hidden or closed
			if (time != null)
				time.Stop();
			if (!IsVisible)
				return;
			// A fresh timer is made on each showing, and AnimationClosing runs on every 5-second
			// tick until the window closes.
			time = new DispatcherTimer();
			time.Tick += new EventHandler(AnimationClosing);
			time.Interval = new TimeSpan(0, 0, 5);
			time.Start();
		}
	}
}
