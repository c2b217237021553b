/*
 * Turns operator input into named values by matching it against a configurable regular expression.
 * The input is either a single barcode box, or separate order, article and roll boxes joined as
 * "order.article-roll". QLink settings supply the input mode, the expression text, the required
 * group names and a lane barcode expression, and a PropertyChanged subscription keeps the control
 * in step with them until the host closes. Each edit runs UpdateResults, which clears and refills
 * Results and ListViewModel together and sets IsResultValid; a valid input is stored as the
 * settings' last sample. In Text mode, a valid order and article can also prefill the roll box
 * with the next roll number.
 */
using AuxiliaryFunctions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeNix.QLink.Services;
using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using TubeContracts.QLink;

using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;

using TubeWpfControls;
using TubeWpfControls.Extensions;

namespace JalbeNix.QLink.Services
{
    /// <summary>
    /// Interaction logic for QLinkRollInfoInputControl.xaml
    /// </summary>
    public partial class QLinkRollInfoInputControl : UserControl
    {
        public QLinkRollInfoInputControl()
        {
            DataContext = this;
            InitializeComponent();

            // In the designer, construction stops here, so no settings are read and no handlers
            // are attached.
            if (this.InVisualStudio() == true)
            {
                return;
            }

            // Assigning Mode runs ModePropertyChangedCallback, which switches the panels and
            // evaluates the current input.
            Mode = m_QLinkSettings.RollInfoInputMode;

            // The required names must be loaded before UpdateExpression runs, so that names the
            // expression lacks are shown as "-".
            AddNamedCaptureGroups(m_QLinkSettings.NamedCaptureGroups);
            UpdateExpression();

            TextBoxBarcode.TextChanged += TextBoxBarcode_TextChanged;
            TextBoxBarcode.PreviewKeyDown += TextBlockBarcode_PreviewKeyDown;
            textBoxFilterExpression.TextChanged += TextBoxFilterExpression_TextChanged;

            SubScribe();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TextBoxOrder.KeyboardClosed += OnTextBoxOrderKeyboardClosed;
            TextBoxArticle.KeyboardClosed += OnTextBoxArticleKeyboardClosed;

            // Unsubscribe is tied to the closing of whichever host holds the control: a WPF window
            // if there is one, otherwise a Windows Forms form.
            var wnd = this.GetParentWindow();
            if (wnd != null)
            {
                wnd.Closing -= (p, o) => Unsubscribe();
                wnd.Closing += (p, o) => Unsubscribe();
            }
            else
            {
                var form = this.FindForm();
                if (form != null)
                {
                    form.FormClosing -= (p, o) => Unsubscribe();
                    form.FormClosing += (p, o) => Unsubscribe();
                }
            }
        }

        /// <summary>
        /// When the on-screen keyboard for the order box closes with non-blank text, focus moves to
        /// the article box. The article handler below moves it on to the roll box in the same way.
        /// </summary>
        private void OnTextBoxOrderKeyboardClosed(object sender, KeyboardClosedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                TextBoxArticle.Focus();
            }
        }

        private void OnTextBoxArticleKeyboardClosed(object sender, KeyboardClosedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                TextBoxRoll.Focus();
            }
        }

        private void OnQLinkSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Settings notifications may arrive off the UI thread, while the handlers touch
            // controls and dependency properties, so the work is queued on the control's
            // dispatcher.
            Dispatcher.InvokeAsync(() =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_QLinkSettings.RollInfoInputMode):
                        Mode = m_QLinkSettings.RollInfoInputMode;
                        break;
                    case nameof(m_QLinkSettings.NamedCaptureGroups):
                        AddNamedCaptureGroups(m_QLinkSettings.NamedCaptureGroups);
                        break;
                    case nameof(m_QLinkSettings.InputExpression):
                    // A change to either expression reloads the filter box text and re-evaluates
                    // the current input.
                    case nameof(m_QLinkSettings.LoadRollBarcodeRegex):
                        UpdateExpression();
                        break;
                }
            });
        }

        private void SubScribe()
        {
            m_QLinkSettings.PropertyChanged += OnQLinkSettingsChanged;
        }

        private void Unsubscribe()
        {
            m_QLinkSettings.PropertyChanged -= OnQLinkSettingsChanged;
        }

        #region ExpressionMode DependencyProperty

        public QLinkExpressionInputMode Mode
        {
            get => (QLinkExpressionInputMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(
                "Mode",
                typeof(QLinkExpressionInputMode),
                typeof(QLinkRollInfoInputControl),
                new PropertyMetadata(QLinkExpressionInputMode.None, ModePropertyChangedCallback));

        private static void ModePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is QLinkRollInfoInputControl that) || e.NewValue == e.OldValue)
            {
                return;
            }

            var value = (QLinkExpressionInputMode)e.NewValue;
            // None leaves the panels and the results exactly as they were.
            if (value == QLinkExpressionInputMode.None)
            {
                return;
            }

            // The variable names describe Barcode mode, where the barcode panel is shown and the
            // text panel collapsed. Text mode swaps both values and focuses the order box.
            var collapsed = Visibility.Collapsed;
            var visible = Visibility.Visible;
            if (value == QLinkExpressionInputMode.Text)
            {
                collapsed = Visibility.Visible;
                visible = Visibility.Collapsed;

                that.TextBoxOrder.Focus();
            }

            that.PanelBarcode.Visibility = visible;
            that.PanelText.Visibility = collapsed;
            that.UpdateResults();
        }

        #endregion

        #region  ResultEvaluation

        public bool IsResultValid
        {
            get => (bool)GetValue(IsResultValidProperty);
            protected set => SetValue(IsResultValidProperty, value);
        }

        public static readonly DependencyProperty IsResultValidProperty =
            DependencyProperty.Register(
                nameof(IsResultValid),
                typeof(bool),
                typeof(QLinkRollInfoInputControl),
                new PropertyMetadata(false));

        public bool ConfigurationEnabled
        {
            get => (bool)GetValue(ConfigurationEnabledProperty);
            set => SetValue(ConfigurationEnabledProperty, value);
        }

        public static readonly DependencyProperty ConfigurationEnabledProperty =
            DependencyProperty.Register(
                "ConfigurationEnabled",
                typeof(bool),
                typeof(QLinkRollInfoInputControl),
                new PropertyMetadata(false));

        /// <summary>
        /// When true, UpdateResults first tries the lane barcode expression before falling back to
        /// the filter expression alone.
        /// </summary>
        public bool ParseLane { get; internal set; }

        public bool PredictNextRollID { get; internal set; } = true;

        /// <summary>
        /// UpdateResults clears and refills this same instance, so holders of the reference, such
        /// as the window's Results, see every re-evaluation.
        /// </summary>
        public Dictionary<string, string> Results { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Only group names in this list are copied into Results. Adding skips duplicates and
        /// nothing is ever removed, so a settings change can add names but never drop one.
        /// </summary>
        private readonly List<string> m_NamedCaptureGroups = new List<string>();

        private ListViewModel m_ListViewModel = new ListViewModel();

        public ListViewModel ListViewModel
        {
            get
            {
                return m_ListViewModel;
            }

            set
            {
                if (m_ListViewModel != value)
                {
                    m_ListViewModel = value;
                }
            }
        }
        #endregion

        private IRollInfoInput m_RollInfo = new RollInfoInput(true, string.Empty, string.Empty, string.Empty);

        private IQLinkSettings m_QLinkSettings = ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;

        /// <summary>
        /// A null argument leaves the control unchanged. The order and article boxes are disabled
        /// only when the roll info forbids changes and already carries a value for that box.
        /// </summary>
        public void SetRollInputInfo(IRollInfoInput rollInfo)
        {
            if (rollInfo == null)
            {
                return;
            }

            TextBoxBarcode.Text = rollInfo.Barcode;

            TextBoxOrder.Text = rollInfo.OrderID;
            TextBoxOrder.IsEnabled = rollInfo.AllowChanges || string.IsNullOrEmpty(rollInfo.OrderID);

            TextBoxArticle.Text = rollInfo.ArticleID;
            TextBoxArticle.IsEnabled = rollInfo.AllowChanges || string.IsNullOrEmpty(rollInfo.ArticleID);

            TextBoxRoll.Text = rollInfo.RollNumber;

            // The roll info is stored after the boxes are filled, so the final UpdateResults below
            // compares against the new predecessor values.
            m_RollInfo = rollInfo;

            UpdateResults();
        }

        /// <summary>
        /// Edits re-evaluate the input and are written back to the settings. If the settings raise
        /// InputExpression in response, UpdateExpression detaches this handler while it sets the
        /// text, so the write does not loop.
        /// </summary>
        private void TextBoxFilterExpression_TextChanged(object sender, EventArgs e)
        {
            IsResultValid = UpdateResults();
            m_QLinkSettings.InputExpression = textBoxFilterExpression.Text;
        }

        /// <summary>
        /// Blank text returns early, so clearing the box (as Return does below) leaves
        /// IsResultValid at its last value.
        /// </summary>
        private void TextBoxBarcode_TextChanged(object sender, EventArgs e)
        {
            // get the perfordormed input diretly since it must be evaluated immediatly
            if (!(sender is TextBox field) || Mode != QLinkExpressionInputMode.Barcode || string.IsNullOrWhiteSpace(field.Text))
            {
                return;
            }

            string currentFieldText = TextBoxBarcode.Text;
            //for dynamic expressions we allow setup input and give feedback if a valid roll info input was performed
            IsResultValid = UpdateResults();

            // Only a valid barcode becomes the settings' last sample input.
            if (IsResultValid)
            {
                m_QLinkSettings.LastSampleRollInput = new RollInfoInput(false, currentFieldText);
            }
        }

        private void TextBlockBarcode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Mode != QLinkExpressionInputMode.Barcode)
            {
                return;
            }

            // Return, which often ends a scanner read, empties the box for the next scan and is
            // marked handled so it goes no further.
            if (e.Key == Key.Return)
            {
                TextBoxBarcode.Text = string.Empty;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The input is evaluated first, so that the IsResultValid check below reflects the text
        /// just entered.
        /// </summary>
        private void TextBoxTextInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            EvaluateResult();

            if (PredictNextRollID == false)
            {
                return;
            }

            // If correct order and article are set, alter the roll according to highest roll in this order and article combination
            try
            {
                // Prediction needs a valid result that contains both the order and the article
                // key.
                if (IsResultValid && Results.TryGetValue(nqConst.KeyName_OrderID, out string orderId))
                {
                    if (Results.TryGetValue(nqConst.KeyName_ArticleID, out string articleId))
                    {
                        IOrder order = OrderService.FindOrder(orderId);
                        if (order != null)
                        {
                            IOrderPosition environment = order.FindOrderPosition(articleId);
                            if (environment != null)
                            {
                                // The last roll counter of the matching order position is taken as
                                // the highest roll. If its RollID parses to the number 7, for
                                // example, the roll box is set to "8".
                                RollNetCounter rollCounter = environment.RollCounters.LastOrDefault();
                                if (rollCounter != null)
                                {
                                    var lastHighestRollId = rollCounter.Roll.RollID;
                                    if (NextRollService.TryParseRollInfoFromRollID(lastHighestRollId, out (string, int) rollInfo))
                                    {
                                        TextBoxRoll.Text = (rollInfo.Item2 + 1).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        private void TextBoxRoll_TextChanged(object sender, TextChangedEventArgs e)
        {
            EvaluateResult();
        }

        // Fill the results and check if all results are valid
        private void EvaluateResult()
        {
            // Barcode mode is evaluated by its own TextChanged handler, so these box edits are
            // ignored there.
            if (Mode != QLinkExpressionInputMode.Text)
            {
                return;
            }

            IsResultValid = UpdateResults();

            if (IsResultValid)
            {
                // in Text mode we just use the prefilled data without barcode
                m_QLinkSettings.LastSampleRollInput = new RollInfoInput(false, TextBoxOrder.Text, TextBoxArticle.Text, TextBoxRoll.Text);
            }

        }

        private string GetInputString()
        {
            string input = string.Empty;
            switch (Mode)
            {
                default:
                    break;
                case QLinkExpressionInputMode.Text:
                    // For example, order "A12", article "B7" and roll "3" become "A12.B7-3", so
                    // the filter expression has to match this joined form.
                    input = $"{TextBoxOrder.Text}.{TextBoxArticle.Text}-{TextBoxRoll.Text}";
                    break;
                case QLinkExpressionInputMode.Barcode:
                    input = TextBoxBarcode.Text;
                    break;
                case QLinkExpressionInputMode.None:
                    break;
            }

            return input;
        }

        /// <summary>
        /// Returns whether the input is valid. Results and ListViewModel are always cleared first,
        /// so a failed evaluation leaves only what the failing path added.
        /// </summary>
        private bool UpdateResults()
        {
            string input = GetInputString();

            Results.Clear();
            ListViewModel.Clear();

            try
            {
                // try parse lane roll id, if ParseLane is set
                if (ParseLane == true)
                {
                    string key = nqConst.KeyName_Lane;
                    var regex = new Regex(m_QLinkSettings.LoadRollBarcodeRegex);
                    var match = regex.Match(input);
                    // The lane expression's RollID group is checked against the filter expression.
                    // On success, the lane value is added to the entries that EvaluateRollID
                    // already recorded.
                    if (match.Success && EvaluateRollID(match.Groups[nqConst.KeyName_RollID].Value))
                    {
                        AddExpressionResult(key, match.Groups[key].Value);
                        return true;
                    }

                    // When the lane form does not apply, any partial entries are dropped and the
                    // whole input is evaluated again.
                    Results.Clear();
                    ListViewModel.Clear();
                }

                return EvaluateRollID(input);
            }
            catch (ArgumentException)
            {
                // invalid pattern results in failed evaluation; all named tags must be part of them
                Results.Clear();
                ListViewModel.Clear();
                AddMissingTags(new string[] { });
            }

            return false;
        }


        /// <summary>
        /// When there is no match, it returns false before adding anything. Otherwise it records
        /// each required group name the expression defines, using an empty string for a group that
        /// did not take part in the match. Returns true unless an order or article check failed,
        /// even if some required names were missing and shown as "-".
        /// </summary>
        private bool EvaluateRollID(string input)
        {
            string error = string.Empty;

            var regex = new Regex(textBoxFilterExpression.Text);
            var match = regex.Match(input);

            // no match found
            if (!match.Success)
            {
                return false;
            }

            foreach (string name in regex.GetGroupNames())
            {
                Group value = match.Groups[name];
                if (IsKnownName(name))
                {
                    var isValid = true;
                    // This check applies only when the predecessor forbids changes and has a
                    // value. Any required group whose name contains "order", in any case, must
                    // equal the predecessor's order ID, compared without regard to case.
                    if (!m_RollInfo.AllowChanges && name.ToLower().Contains("order") && !string.IsNullOrEmpty(m_RollInfo.OrderID) && value.Value.ToLower() != m_RollInfo.OrderID.ToLower())
                    {
                        error += $"Order is not equal to precedessor roll.\n";
                        isValid = false;
                    }
                    else if (!m_RollInfo.AllowChanges && name.ToLower().Contains("article") && !string.IsNullOrEmpty(m_RollInfo.ArticleID) && value.Value.ToLower() != m_RollInfo.ArticleID.ToLower())
                    {
                        error += $"Article is not equal to precedessor roll.\n";
                        isValid = false;
                    }

                    // A mismatching value is still recorded, but flagged invalid so that the list
                    // can show it.
                    AddExpressionResult(name, value.Value, isValid);
                }
            }

            // Add values not found to the results
            AddMissingTags(regex.GetGroupNames());

            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Every required name not in the given list gets the placeholder "-". An empty array
        /// therefore marks all required names.
        /// </summary>
        private void AddMissingTags(string[] availableNames)
        {
            var list = new List<string>(availableNames);

            // Add values not found to the results
            foreach (var name in m_NamedCaptureGroups)
            {
                if (!list.Contains(name))
                {
                    AddExpressionResult(name, "-");
                }
            }
        }

        /// <summary>
        /// Adds a known name to the list, that'll be used to determine, wether
        /// or not the expressions captured groups match with the the required
        /// named capture groups.
        /// </summary>
        /// <param name="groups"></param>
        private void AddNamedCaptureGroups(IEnumerable<string> groups)
        {
            foreach (string group in groups)
            {
                if (!IsKnownName(group))
                {
                    m_NamedCaptureGroups.Add(group);
                }
            }
        }

        private bool IsKnownName(string name)
        {
            return m_NamedCaptureGroups.Any(p => p == name);
        }

        /// <summary>
        /// Keeps Results and the display list in step. Dictionary.Add throws on a repeated key, and
        /// UpdateResults catches that exception.
        /// </summary>
        private void AddExpressionResult(string key, string value, bool isValid = true)
        {
            Results.Add(key, value);
            ListViewModel.AddKeyValue(key, value, isValid);
        }

        /// <summary>
        /// The service is looked up from the registry on every access rather than cached.
        /// </summary>
        private static INextRollService NextRollService => ServiceExtensions.Services[ServiceType.NextRollTicket] as INextRollService;

        private static IOrderService OrderService => ServiceExtensions.Services[ServiceType.Order] as IOrderService;

        /// <summary>
        /// The handler is detached while the text is set from the settings, so the loaded value is
        /// not written straight back to them.
        /// </summary>
        private void UpdateExpression()
        {
            textBoxFilterExpression.TextChanged -= TextBoxFilterExpression_TextChanged; 
            textBoxFilterExpression.Text = m_QLinkSettings.InputExpression;  // do not update settings 
            IsResultValid = UpdateResults();
            textBoxFilterExpression.TextChanged += TextBoxFilterExpression_TextChanged;
        }
    }

    /// <summary>
    /// Ordered display list that mirrors Results, with each key and value carrying a validity flag
    /// for the view.
    /// </summary>
    public class ListViewModel : NotifyPropertyChanged
    {
        public ObservableCollection<ListViewItemModel> Items { get; private set; } = new ObservableCollection<ListViewItemModel>();

        public ListViewModel() { }

        public void AddKeyValue(string key, string value, bool isValid = true) 
        { 
            Items.Add(new ListViewItemModel(key, value, isValid)); 
        }

        public void Clear() 
        {
            Items.Clear();
        }
    }

    /// <summary>
    /// Its key, value and validity are fixed at construction, because the setters are private and
    /// used only by the constructor.
    /// </summary>
    public class ListViewItemModel : NotifyPropertyChanged
    {
        public ListViewItemModel(string key, string value, bool isValid)
        {
            Key = key;
            Value = value;
            IsValid = isValid;
        }

        private string m_Value = string.Empty;
        private string m_Key = string.Empty;
        private bool m_IsValid = true;

        public string Key
        {
            get { return m_Key; }
            private set { if (m_Key != value) { m_Key = value; NotifyPropertyChange(nameof(Key)); } }
        }

        public string Value
        {
            get { return m_Value; }
            private set { if (m_Value != value) { m_Value = value; NotifyPropertyChange(nameof(Value)); } }
        }

        public bool IsValid
        {
            get { return m_IsValid; }
            private set { if (m_IsValid != value) { m_IsValid = value; NotifyPropertyChange(nameof(IsValid)); } }
        }
    }
}
