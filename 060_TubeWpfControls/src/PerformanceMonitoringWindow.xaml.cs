/*
 * Window code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace TubeWpfControls
{
	public partial class PerformanceMonitoringWindow : Window
	{
		public PerformanceMonitoringWindow()
		{
			InitializeComponent();
		}
	}
}
