/*
 * Secondary window for advanced OCR zone options. It hides itself when it loses focus, is
 * deactivated or closes, unless its bound model reports that it cannot hide yet.
 */
namespace JalbeNix.NumberRecognition.UI {
   using System.ComponentModel;
   using System.Windows;
   using AuxiliaryFunctions;
   using JalbeNix.InspectionFeatureLogic.UI;

   /// <summary>
   /// Interaction logic for OcrZoneDataWindow.xaml
   /// </summary>
   public partial class OcrZoneDataWindow : Window {
      public OcrZoneDataWindow(object context) {
         DataContext = context;
         InitializeComponent();
      }

      private void Window_LostFocus(object sender, RoutedEventArgs e) {
         // LostFocus bubbles up from child elements, so only focus lost by the window itself
         // triggers hiding.
         if (!ReferenceEquals(e.OriginalSource, sender)) {
            return;
         }

         TryToHide();
      }

      private void Window_Deactivated(object sender, System.EventArgs e) {
         TryToHide();
      }

      private void Window_Closing(object sender, CancelEventArgs e) {
         TryToHide();
      }

      /// <summary>
      /// Unwraps a DynamicWeakDecorator to reach the model. A model implementing ICanHide with
      /// CanHide false keeps the window visible, while a null context or any other model lets it
      /// hide.
      /// </summary>
      private void TryToHide() {
         if (DataContext != null) {
            var model = DataContext;
            if (model is DynamicWeakDecorator decorator) {
               model = decorator.GetModel();
            }

            if (model is ICanHide hide) {
               if (!hide.CanHide) {
                  return;
               }
            }
         }

         Hide();
      }
   }
}
