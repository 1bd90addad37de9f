using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System;

namespace BoxV2_02.UI.MsgWin
{
	public class MsgWinProcess : Window, IComponentConnector
	{
		internal ProgressBar pgsbarshow;

		internal Label lbScale;

		private bool _contentLoaded;

		public MsgWinProcess()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			pgsbarshow.Maximum = 100.0;
			pgsbarshow.Value = 0.0;
		}

		public double ProScale
		{
			get
			{
				return pgsbarshow.Value;
			}
			set
			{
				ShowProgress(value);
			}
		}

		private void ShowProgress(double scale)
		{
			base.Dispatcher.Invoke(delegate {
				pgsbarshow.Value = scale;
				lbScale.Content = MLanguage.Switch("完成进度: ", "Progress:") + scale + "%";
			});
			base.Dispatcher.Invoke(new Action<DependencyProperty, object>(pgsbarshow.SetValue), DispatcherPriority.Background
				, RangeBase.ValueProperty, scale);
		}

		
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/BoxV2_02;component/ui/msgwin/msgwinprocess.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((MsgWinProcess)target).Loaded += Window_Loaded;
				break;
			case 2:
				pgsbarshow = (ProgressBar)target;
				break;
			case 3:
				lbScale = (Label)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
