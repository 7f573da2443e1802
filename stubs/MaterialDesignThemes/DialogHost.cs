// Stand-in for the DialogHost of the MaterialDesignThemes package (MaterialDesignThemes.Wpf), which NuGet does not
// serve here: only what Mockingboard FW Selector calls. The host shows its content; Show lays the dialog content over
// it (a dimmed layer with a white box in the middle) until CloseDialogCommand reaches the host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace MaterialDesignThemes.Wpf
{
	public class DialogHost : ContentControl
	{
		public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();
		public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));
		public object Identifier { get => GetValue(IdentifierProperty); set => SetValue(IdentifierProperty, value); }

		static readonly List<DialogHost> loaded = new List<DialogHost>();
		static readonly ControlTemplate template = (ControlTemplate)XamlReader.Parse(
			"<ControlTemplate TargetType='ContentControl' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
			"<Grid><ContentPresenter/><Grid x:Name='Overlay' Background='#80000000' Visibility='Collapsed'>" +
			"<Border Background='White' Padding='16' HorizontalAlignment='Center' VerticalAlignment='Center'><ContentControl x:Name='Dialog'/></Border>" +
			"</Grid></Grid></ControlTemplate>");
		TaskCompletionSource<object> open;
		Grid overlay;
		ContentControl dialog;

		public DialogHost()
		{
			Template = template;
			Loaded += (s, e) => { if (!loaded.Contains(this)) loaded.Add(this); };
			Unloaded += (s, e) => loaded.Remove(this);
			CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => Close(e.Parameter)));
		}

		/// <summary>Opens content on the loaded host with this identifier; completes with the close parameter.</summary>
		public static Task<object> Show(object content, object identifier)
		{
			DialogHost host = loaded.Find(h => Equals(h.Identifier, identifier));
			if (host == null || host.open != null)
				return Task.FromException<object>(new InvalidOperationException("No loaded DialogHost with a closed dialog has the identifier " + identifier + "."));
			host.open = new TaskCompletionSource<object>();
			host.dialog.Content = content;
			host.overlay.Visibility = Visibility.Visible;
			return host.open.Task;
		}

		void Close(object result)
		{
			if (open == null) return;
			TaskCompletionSource<object> closed = open;
			open = null;
			overlay.Visibility = Visibility.Collapsed;
			dialog.Content = null;
			closed.SetResult(result);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			overlay = (Grid)GetTemplateChild("Overlay");
			dialog = (ContentControl)GetTemplateChild("Dialog");
		}
	}
}
