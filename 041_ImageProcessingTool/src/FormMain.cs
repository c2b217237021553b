/*
 * Builds the per-method parameter editors for the selected algorithm inside panelMethods, keeps
 * them in step with rectangles drawn on the image, and turns the edited values into the argument
 * dictionary passed to the algorithm's Run. Every editor control carries a TagObject in its Tag
 * holding the parameter, an optional property and an optional shape. ValidateInputOfAllControls
 * uses these tags to rebuild the shared tagObjects list, and ResolveTagObjects later reads that
 * list. Control names come from the shared controlCounter, and separator positions go into
 * verticalBorderPositions; ClearAll resets both. The same form part also toggles the histogram and
 * gray-profile windows, zooms, feeds camera frames, nudges the active shape by keyboard, and
 * rotates 32bpp and 8bpp images with pointer loops.
 */
using AuxiliaryFunctions;
using ImageProcessingTool.Algorithms;
using ImageUI;
using ImageUI.Shapes;
using Brilato.Core.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TubeContracts.Enums;
using Image = Brilato.Core.ImageProcessing.Image;
using Rectangle = System.Drawing.Rectangle;


namespace ImageProcessingTool
{
    public partial class FormMain : Form
    {
        #region ------------- Building of control on UI -------------

        /// <summary>
        /// Appends one method section below lastControlYPosition: a separator position, a bold
        /// underlined title, and for each parameter a name label followed by its editing controls.
        /// It returns the y position after the last row, so the caller can chain sections one under
        /// another.
        /// </summary>
        int BuildMethodSectionOnUI(AlgorithmsBase selectedAlgorithm, string methodName, List<ParameterInfo> parameters,
            int lastControlYPosition)
        {
            var posY = lastControlYPosition + VerticalControlDistance;
            // The separator is recorded before the 7 px gap, so panelMethods_Paint draws its line
            // just above the title.
            verticalBorderPositions.Add(posY);
            posY += 7;

            var label = new Label
            {
                Location = new Point(15, posY),
                Size = new Size(panelMethods.Width - 30, 23),
                Text = methodName,
                Font = new Font("Courier New", 9.75F, FontStyle.Bold | FontStyle.Underline,
                    GraphicsUnit.Point, 0),
                ForeColor = Color.DarkBlue
            };
            panelMethods.Controls.Add(label);
            // For example, with lastControlYPosition 100 and VerticalControlDistance d, the
            // separator sits at 100+d, the title at 107+d, and the first parameter row at
            // 107+d+23+d.
            posY += label.Height + VerticalControlDistance;

            foreach (var parameter in parameters)
            {
                label = new Label
                {
                    Location = new Point(20, posY),
                    Text = parameter.Name,
                    Tag = parameter
                };
                panelMethods.Controls.Add(label);
                // posY is passed by ref because multi-row editors move it down; a rectangle editor
                // adds 32 px for its second row. The editor sits on the same row as the name
                // label.
                GetEditingControlForParameter(parameter, selectedAlgorithm.GetDefaultValue(parameter), ref posY)
                    .ForEach(x => panelMethods.Controls.Add(x));
                // The row advance uses the name label's height, so an editor taller than that
                // label would overlap the next row.
                posY += label.Height + VerticalControlDistance;
            }

            return posY;
        }

        /// <summary>
        /// Chooses a ControlType from mapParameterToControl by the parameter's CLR type, with any
        /// enum mapped to a ComboBox. It builds the matching controls at (EditControlDist, posY),
        /// and each editor gets a unique Name from GetCurrentControlIdString. Types with no mapping
        /// get a single red label instead.
        /// </summary>
        List<Control> GetEditingControlForParameter(ParameterInfo parameter, string defaultValue, ref int posY)
        {
            var posX = EditControlDist;

            var location = new Point(posX, posY);
            // The enum test checks BaseType == typeof(Enum), which is true for every declared enum
            // type.
            if (!mapParameterToControl.ContainsKey(parameter.ParameterType) && parameter.ParameterType.BaseType != typeof(Enum))
            {
                // This label still carries a TagObject, but ValidateInputOfAllControls skips
                // Labels, so the parameter never reaches the argument dictionary.
                return new List<Control>
                {
                    new Label
                    {
                        Location = location,
                        Size = new Size(160, 20),
                        Text = "Parametertype not supported!",
                        ForeColor = Color.Red,
                        Tag = new TagObject(parameter, null, null, null)
                    }
                };
            }
            var controls = new List<Control>();

            var propertyNames = new List<string>();
            ControlType controlType;

            if (parameter.ParameterType.BaseType == typeof(Enum))
                controlType = ControlType.ComboBox;

            else
                controlType = mapParameterToControl[parameter.ParameterType];

            switch (controlType)
            {
                case ControlType.CheckBox:
                    // bool.Parse accepts only "True" or "False" in any letter case. Any other
                    // default, including an empty string, throws here.
                    var cb = new CheckBox
                    {
                        Name = GetCurrentControlIdString(controlType),
                        Location = location,
                        Tag = new TagObject(parameter, null, null, null),
                        Checked = bool.Parse(defaultValue)

                    };
                    cb.CheckedChanged += OnParameterChanged;
                    controls.Add(cb);
                    break;

                case ControlType.ComboBox:
                    // No items are added to the ComboBox here. ValidateInputOfAllControls later
                    // reads SelectedIndex for enums, and for other types it reads Text as an image
                    // name.
                    var cmb = new ComboBox
                    {
                        Name = GetCurrentControlIdString(controlType),
                        Location = location,
                        Tag = new TagObject(parameter, null, null, null),
                        DropDownStyle = ComboBoxStyle.DropDownList
                    };
                    cmb.SelectedIndexChanged += OnParameterChanged;
                    controls.Add(cmb);
                    break;


                case ControlType.TextBoxPoint:
                    // A Point gets two 24 px boxes, X and Y, that share one Name and one
                    // parameter. Each box's TagObject names the property it edits.
                    propertyNames = new List<string> { "X", "Y" };
                    controls.AddRange(CreateMultiTextBox(GetCurrentControlIdString(controlType), propertyNames, 24, parameter, defaultValue, posX, posY));
                    break;

                case ControlType.TextBoxRectangle:
                    // With a default value, a movable and sizable rectangle is created in
                    // drawingContext, and all four boxes share it. Dragging the rectangle then
                    // calls OnShapeChanged, which writes the new bounds back into these boxes.
                    ImageUI.Shapes.Shape shape = null;
                    if (!string.IsNullOrEmpty(defaultValue))
                    {
                        shape = drawingContext.CreateNewRectangle(RectangleFromInvariantString(defaultValue));
                        shape.OnShapeChanged = OnShapeChanged;
                        shape.ChangeAbility = ShapeChangeAbility.Moveable | ShapeChangeAbility.Sizable;
                    }
                    propertyNames = new List<string> { "X", "Y" };
                    // GetCurrentControlIdString is called once per row, so the X/Y boxes and the
                    // Width/Height boxes get different names, for example "TextBoxRectangle0" and
                    // "TextBoxRectangle1".
                    controls.AddRange(CreateMultiTextBox(GetCurrentControlIdString(controlType), propertyNames, 48, parameter, defaultValue, posX, posY, shape));
                    posY += 32;
                    propertyNames = new List<string> { "Width", "Height" };
                    controls.AddRange(CreateMultiTextBox(GetCurrentControlIdString(controlType), propertyNames, 48, parameter, defaultValue, posX, posY, shape));
                    break;

                case ControlType.TextBoxNumeric:
                    // A numeric value uses CreateTextBox's default width of 48. A large value uses
                    // 100.
                    controls.Add(CreateTextBox(GetCurrentControlIdString(controlType), posY, parameter, defaultValue, posX: posX));
                    break;

                case ControlType.TextBoxLarge:
                    controls.Add(CreateTextBox(GetCurrentControlIdString(controlType), posY, parameter, defaultValue, posX: posX, textBoxWidth: 100));
                    break;
            }

            return controls;
        }

        /// <summary>
        /// Runs when the user moves or resizes a rectangle. It shows the new bounds in the form
        /// caption, for example "11, 21, 31, 41", and then refreshes the text boxes bound to that
        /// shape.
        /// </summary>
        void OnShapeChanged(Shape shape)
        {
            Text = RectangleToInvariantString(shape.BoundingBox);
            UpdateShapeParameters(shape);
        }

        /// <summary>
        /// Scans every control in panelMethods and rewrites only TextBoxes whose TagObject holds
        /// this same shape. Each box gets the bounding-box component named by its property. Setting
        /// Text raises TextChanged, so OnParameterChanged runs for each box that changes.
        /// </summary>
        private void UpdateShapeParameters(Shape shape)
        {
            var controls = panelMethods.Controls;
            var rectangleControls = new List<Control>();
            foreach (var element in controls)
            {
                var control = element as Control;
                var tagObject = control.Tag as TagObject;
                if (tagObject != null && tagObject.Parameter != null)
                {
                    var s = tagObject.Shape;
                    // GetType() == typeof(TextBox) matches the exact type only, so subclasses of
                    // TextBox are not updated.
                    if (s != null && control.GetType() == typeof(TextBox) && shape == s)
                    {
                        control.Text = ResolveValue(tagObject.Parameter, tagObject.Property, shape.BoundingBox);
                    }
                }
            }
        }

        string RectangleToInvariantString(Rectangle rectangle)
        {
            // Uses the invariant culture, so the string always has the form "X, Y, Width, Height"
            // whatever the user's locale.
            return new RectangleConverter().ConvertToInvariantString(rectangle);
        }

        // Example:
        // 11, 21, 31, 41
        Rectangle RectangleFromInvariantString(string invariantString)
        {
            // A string that does not parse as four integers throws from the converter.
            return (Rectangle)new RectangleConverter().ConvertFromInvariantString(invariantString);
        }

        /// <summary>
        /// Builds the id from the type name and its running count, then increments the count. For
        /// example, a count of 3 for "CheckBox" returns "CheckBox3" and stores 4. The counter must
        /// already hold a key for every ControlType; ClearControlCounter resets it.
        /// </summary>
        string GetCurrentControlIdString(ControlType controlType)
        {
            var result = controlType.ToString() + controlCounter[controlType.ToString()];
            controlCounter[controlType.ToString()]++;
            return result;
        }

        /// <summary>
        /// Point, Rectangle and Numeric text boxes are 24x20. Every other type falls to 100x20.
        /// </summary>
        Size GetTextBoxSize(ControlType textBoxType)
        {
            switch (textBoxType)
            {
                case ControlType.TextBoxPoint:
                case ControlType.TextBoxRectangle:
                case ControlType.TextBoxNumeric:
                    return new Size(24, 20);

                default:
                    return new Size(100, 20);
            }
        }

        /// <summary>
        /// For each requested property name, finds that property on the parameter type by
        /// reflection; First throws if the name is absent. It then adds a one-letter label and a
        /// text box bound to the property. With textBoxWidth 24, the label sits at posX, the box at
        /// posX+12, and the next label at posX+38.
        /// </summary>
        List<Control> CreateMultiTextBox(string name, List<string> propertyNames, int textBoxWidth, ParameterInfo parameter,
            string defaultValue, int posX, int posY, Shape shape = null, bool doCreateShowHideToggleButton = false)
        {
            var allControls = new List<Control>();
            var properties = parameter.ParameterType.GetProperties().ToList();
            foreach (var propertyName in propertyNames)
            {
                var property = properties.Where(x => x.Name == propertyName).First();


                allControls.Add(new Label
                {
                    Location = new Point(posX, posY + 2),
                    Size = new Size(10, 20),
                    Text = property.Name.Substring(0, 1).ToLower(),
                    Tag = new TagObject(parameter, null, null, null)
                });
                posX += 12;

                allControls.Add(CreateTextBox(name, posY, parameter, defaultValue, property, shape, posX));
                posX += textBoxWidth + 2;
            }

            return allControls;
        }

        /// <summary>
        /// The TagObject records the parameter, the edited property (null for single-value boxes)
        /// and the linked shape. Text comes from ResolveValue, so a rectangle box shows only its
        /// own component of the full default string.
        /// </summary>
        TextBox CreateTextBox(string name, int posY, ParameterInfo parameter, string defaultValue,
            PropertyInfo property = null, ImageUI.Shapes.Shape shape = null, int posX = 140, int textBoxWidth = 48, int textBoxHeight = 20)
        {
            var result = new TextBox
            {
                Name = name,
                Location = new Point(posX, posY),
                Size = new Size(textBoxWidth, textBoxHeight),
                Tag = new TagObject(parameter, property, null, shape),
                Text = ResolveValue(parameter, property, defaultValue)
            };
            result.TextChanged += OnParameterChanged;
            // KeyDown lets Up and Down arrows step integer values; see tb_KeyPress.
            result.KeyDown += tb_KeyPress;

            return result;
        }

        /// <summary>
        /// Up adds 1 and Down subtracts 1, but only when the text parses as an int; other text is
        /// left as is. The new Text raises TextChanged, so validation and rectangle updates run as
        /// they do for typing. For example, "41" with Up becomes "42".
        /// </summary>
        private void tb_KeyPress(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            bool? up = null;

            if (e.KeyCode == Keys.Up)
            {
                up = true;
            }
            
            if (e.KeyCode == Keys.Down)
            {
                up = false;
            }
           
            if( up != null && int.TryParse(tb.Text, out int value))
            {
                if (up.Value)
                    tb.Text = (++value).ToString();
                else
                    tb.Text = (--value).ToString();
            }
        }

        /// <summary>
        /// Returns the named component of a live bounding box for Rectangle parameters, and an
        /// empty string for any other type. property must be non-null when the type is Rectangle.
        /// </summary>
        string ResolveValue(ParameterInfo parameter, PropertyInfo property, Rectangle rectangle)
        {
            if (parameter.ParameterType == typeof(Rectangle))
                return property.GetValue(rectangle).ToString();

            return string.Empty;
        }

        // defaultValue will hold the whole rectangle string information, thus we need to compose an equivalent string for property
        string ResolveValue(ParameterInfo parameter, PropertyInfo property, string value)
        {
            if (parameter.ParameterType == typeof(Rectangle) && !string.IsNullOrEmpty(value))
            {
                var rectangle = RectangleFromInvariantString(value);
                return property.GetValue(rectangle).ToString();
            }

            if (parameter.ParameterType == typeof(Point) && property != null && !string.IsNullOrEmpty(value))
            {
                var point = (Point)new PointConverter().ConvertFromInvariantString(value);
                return property.GetValue(point).ToString();
            }

            return value;
        }

        /// <summary>
        /// Resets the selected-image and control counters, drops the section separators, clears the
        /// method controls and removes every shape from drawingContext. It is used before a new set
        /// of editors is built.
        /// </summary>
        private void ClearAll()
        {
            selectedImageCounter = 0;
            ClearControlCounter();
            verticalBorderPositions.Clear();
            foreach (var element in panelInfo.Controls)
            {
                panelMethods.Controls.Clear();
            }
            drawingContext.Shapes.Clear();
        }

        private void panelMethods_Paint(object sender, PaintEventArgs e)
        {
            // Draws each recorded separator as a dark blue line inset 10 px from both panel edges.
            verticalBorderPositions.ForEach(x => e.Graphics.DrawLine(Pens.DarkBlue, new Point(10, x), new Point(panelMethods.Width - 10, x)));
        }

        #endregion
        #region ------------- Handling for user changes in UI -------------


        /// <summary>
        /// 1) Resolves a new valid value and sets it to `tagObject`. If invalid set control color to respective color
        /// 2) Calls `CheckCanExecute` to collect all `ValidationParameters` and to resolve button state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnParameterChanged(object sender, EventArgs e)
        {
            // One handler serves the checkbox, combobox and text box editors. Controls that are
            // not text boxes skip HandleTextInput's work but still reach CheckCanExecute.
            ResolveParametersFromEvent(sender as Control);
        }

        [Obsolete]
        private void ResolveParametersFromEvent(Control control)
        {
            // A sender that is not a Control arrives here as null and is ignored.
            if (control == null)
                return;

            HandleTextInput(control);
            CheckCanExecute();
        }

        /// <summary>
        /// Traverses through the controls from methods panel reading their values and validating their value.
        /// </summary>
        /// <returns></returns>
        bool ValidateInputOfAllControls()
        {
            tagObjects.Clear();

            foreach (var element in panelMethods.Controls)
            {
                var control = element as Control;
                if(control == null || control.Tag == null || control is Label)
                    continue;

                var tagObject = control.Tag as TagObject;
                if (tagObject == null)
                    continue;

                // CAUTION: must come before CheckBox check
                ComboBox comboBox = control as ComboBox;
                if (comboBox != null && !string.IsNullOrEmpty(comboBox.Text))
                {
                    
                    if (tagObject.Parameter.ParameterType.BaseType == typeof(Enum))
                    {
                        // For an enum, the stored value comes from the selected item's position,
                        // not from its text.
                        tagObject.ValueFromEnum(comboBox.SelectedIndex);
                    }
                    else
                        tagObject.ValueFromBitmap(imageSelector.GetImageFromName(comboBox.Text));

                    tagObjects.Add(tagObject);
                    continue;
                }

                var checkbox = control as CheckBox;
                if (checkbox != null)
                {
                    tagObject.ValueFromBool(checkbox.Checked);
                    tagObjects.Add(tagObject);
                    continue;
                }

                if (!tagObject.ValidateSingleParameter(control.Text))
                {
                    tagObjects.Clear();
                    return false;
                }

                tagObjects.Add(tagObject);
            }

            return true;
        }

        [Obsolete]
        bool HandleTextInput(Control control)
        {
            if (control.GetType() != typeof(TextBox))
                return false;

            var tagObject = control.Tag as TagObject;
            bool valid = tagObject.ValidateSingleParameter(control.Text);
            control.ForeColor = valid ? Color.Black : Color.Red;

            if (!valid)
                return true;

            UpdateRectangle(control);

            return true;
        }

        [Obsolete]
        private void UpdateRectangle(Control control)
        {
            // A TagObject with no linked ImageUI rectangle is left alone. Otherwise the edited
            // component is applied to the shape's bounds, and the view redraws.
            TagObject tagObject = control.Tag as TagObject;

            if (tagObject.GetRectangle() is ImageUI.Shapes.Rectangle shape)
            {
                tagObject.ChangeBoundingBoxProperty(shape, control.Text);
                drawingContext.Redraw();
            }
        }

        /// <summary>
        /// Logs a header, runs the selected algorithm with the collected arguments and the current
        /// iteration count, and appends the formatted result. On failure it shows the message in a
        /// dialog, and only the header stays in the log.
        /// </summary>
        private void buttonRun_Click(object sender, EventArgs e)
        {
            var algorithm = SelectedAlgorithm;
            if (algorithm == null)
                return;

            AddNewRunToLog(algorithm.DisplayName);
            // The arguments come from tagObjects as it stands now; nothing here revalidates the
            // editors first.
            var executionResult = algorithm.Run(ResolveTagObjects(), iterations);

            if (executionResult.HasFailed)
            {
                MessageBox.Show(executionResult.FailureMessage, "Execution error", MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);

                return;
            }

            AddLogLine(executionResult.ToFormattedString());
        }

       void AddNewRunToLog(string title)
        {
            // The underline has as many dashes as the title has characters, so "Blur" gets "----".
            AddLogLine("");
            AddLogLine(title);
            AddLogLine(new string('-', title.Length));
        }

        /// <summary>
        /// Each entry starts on a new line because AppendLine comes first. newLine is a composite
        /// format string, so any braces in it must match format items in args.
        /// </summary>
        void AddLogLine(string newLine, params object[] args)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat(newLine, args);
            textBoxLog.AppendText(stringBuilder.ToString());
            textBoxLog.ScrollToCaret();
        }

        private void comboBoxIterations_TextChanged(object sender, EventArgs e)
        {
            // A text that does not parse resets the selection to the first item. That raises
            // TextChanged again, which parses that item into iterations.
            if (int.TryParse(comboBoxIterations.Text, out iterations))
                return;

            comboBoxIterations.SelectedIndex = 0;
        }

        private Dictionary<string, object> ResolveTagObjects()
        {
            var returnVal = new Dictionary<string, Object>();
            // Keys take the form "Member.Parameter", so parameter radius of method Blur becomes
            // "Blur.radius". Distinct keeps keys in the order they first appear.
            foreach (var parameterName in tagObjects.Select(x => $"{x.Parameter.Member.Name}.{x.Parameter.Name}").Distinct().ToList())
            {
                // Only the first TagObject for each parameter of each method is used. The rectangle and
                // point parameters create several text boxes that share one parameter, and this
                // collapses them to a single entry keyed "Member.Parameter".
                var groupableTagObjects = tagObjects.Where(x => $"{x.Parameter.Member.Name}.{x.Parameter.Name}" == parameterName).First();
                returnVal.Add($"{groupableTagObjects.Parameter.Member.Name}.{groupableTagObjects.Parameter.Name}", groupableTagObjects.Value);
            }
            return returnVal;
        }

        private void histogramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item toggles: when the window is open, a click closes it and clears the
            // field.
            if (histoWindow != null)
            {
                histoWindow.Close();
                histoWindow = null;
                return;
            }

            if (CurrentImage == null)
                return;

            // An 8bpp indexed image gets a single-channel histogram, signalled by null channel
            // names. Every other format gets Red, Green and Blue.
            var firstChannelOnly = CurrentImage.Bitmap.PixelFormat == PixelFormat.Format8bppIndexed;
            histoWindow = new FormHistogram(CurrentImage, Roi, OnHistogramThresholdChanged, OnThresholdsToImage, firstChannelOnly ? null : new List<string> { "Red", "Green", "Blue" });
            histoWindow.FormClosed += histoWindow_FormClosed;
            histoWindow.Show(this);
            histoWindow.Refresh();
        }

        void OnHistogramThresholdChanged(ColorThresholds thresholds)
        {
            // Paints pixels inside the ROI that pass the thresholds in yellow on the overlay, as a
            // preview without changing the image.
            CurrentImage.ApplyThresholds(drawingContext.Overlay, Roi, thresholds, Color.Yellow);
            drawingContext.Redraw();
        }

        void OnThresholdsToImage(ColorThresholds thresholds)
        {
            // Creates a new image from the thresholds and adds it to the image list; the source
            // image is not modified.
            var resultImage = CurrentImage.Threshold(thresholds);
            AddImage(resultImage, AddImageType.Simple);

            drawingContext.Redraw();
        }

        void histoWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribing and clearing the field let the next menu click open a fresh window.
            histoWindow.FormClosed -= histoWindow_FormClosed;
            histoWindow = null;
            drawingContext.Redraw();
        }

        private void grayValueProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This follows the same toggle pattern as the histogram window. The profile window
            // receives this form as its owner reference.
            if (grayValueProfileWindow != null)
            {
                grayValueProfileWindow.Close();
                grayValueProfileWindow = null;
                return;
            }
            if (CurrentImage == null)
                return;

            grayValueProfileWindow = new Form1DGrayValueDistribution(this);
            grayValueProfileWindow.FormClosed += grayValueProfileWindow_FormClosed;
            grayValueProfileWindow.Show(this);
            grayValueProfileWindow.Refresh();
        }

        void grayValueProfileWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            grayValueProfileWindow.FormClosed -= histoWindow_FormClosed;
            // Clearing the field lets the next menu click open a new profile window.
            grayValueProfileWindow = null;
        }

        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The zoom menu items pass true, false or null to drawingContext.Zoom, for zoom out,
            // zoom in and full view.
            drawingContext.Zoom(true);
        }

        private void zoomInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            drawingContext.Zoom(false);
        }

        private void fullViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            drawingContext.Zoom(null);
        }

        private void algorithmsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            panelInfo.Visible = !panelInfo.Visible;
            // When hidden, the panel frees its space and the picture box widens to the full client
            // width; when shown, the picture box ends at the panel's left edge.
            pictureBoxMain.Width = panelInfo.Visible ? panelInfo.Left : ClientRectangle.Width;
        }

        void StartCamera()
        {
            // Only the first camera in the list is used. cameraStarted tells FormClosing to shut
            // the cameras down.
            if (!Camera.Cameras.Any())
            {
                MessageBox.Show("No camera available!");
                return;
            }

            currentCamera = Camera.Cameras[0];
            currentCamera.CreateBuffer();
            currentCamera.OnImageUpdated = OnCameraImageUpdated;
            
            cameraStarted = true;
        }

        private void fromCameraToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartCamera();
        }

        void OnCameraImageUpdated(Bitmap bitmap)
        {
            // Frames may arrive on another thread. Invoke re-runs this method on the UI thread and
            // waits for it, and the original call then returns.
            if (InvokeRequired)
            {
                Invoke(new Action(() => OnCameraImageUpdated(bitmap)));
                return;
            }

            // The first frame adds an image named "camera0", and later frames replace its bitmap
            // in place. In both cases the frame is shown and the selected-area handling is
            // refreshed.
            if (FindImage("camera0") == null)
            {
                var image = new Image(bitmap, "camera0");
                AddImage(image, true);
            }
            else
                UpdateImage("camera0", bitmap);

            drawingContext.Image = bitmap;
            drawingContext.Redraw();

            OnSelectedAreaChanged();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(cameraStarted)
                Camera.ExitAllCameras();
        }

        public void FormMain_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+R opens the ROI submenu, but only while an image is loaded. Without an image, R
            // is not an arrow key, so the switch returns.
            if (e.KeyCode == Keys.R && e.Control && CurrentImage != null)
            {
                toolsToolStripMenuItem.ShowDropDown();
                roiToolStripMenuItem.ShowDropDown();
            }
            else
            {

                Point p = new Point();
                int scale = 1;

                // The step is 1 px, 5 px with Ctrl, and timeMeasurementLoop with Shift; Shift wins
                // when both are held. For example, Ctrl+Left moves by (-5, 0).
                if (e.Control)
                    scale = 5;

                if (e.Shift)
                    scale = timeMeasurementLoop;

                switch (e.KeyCode)
                {
                    case Keys.Up:
                        p.Y = -scale;
                        break;
                    case Keys.Down:
                        p.Y = scale;
                        break;
                    case Keys.Left:
                        p.X = -scale;
                        break;
                    case Keys.Right:
                        p.X = scale;
                        break;
                    default:
                        return;
                }

                var shape = drawingContext.GetActiveShape();
                if (shape == null)
                    return;

                shape.Move(p, shape.Clone(), false);
                drawingContext.Redraw();
                OnSelectedAreaChanged();
            }
        }

        /// <summary>
        /// Rotates the current image by writing each source pixel once to its new place in a fresh
        /// bitmap of the same pixel format, then adds that bitmap as a new image. Pixels are read
        /// as 4-byte ints and rows are addressed by width, not Stride. This holds only for 32bpp
        /// formats, whose rows take exactly 4*width bytes.
        /// </summary>
        unsafe void RotateImage32bpp(Rotation4 rotationType)
        {
            if (CurrentImage == null)
                return;
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            Bitmap bitmapTo1Bit = CurrentImage.Bitmap;
            Rectangle rcSource = new Rectangle(0, 0, bitmapTo1Bit.Width, bitmapTo1Bit.Height);

            // When the enum's underlying value is odd, width and height swap in the target;
            // otherwise the target keeps the source size.
            Rectangle rcTarget = ((int)rotationType & 0x01) == 0 ? rcSource : new Rectangle(0, 0, bitmapTo1Bit.Height, bitmapTo1Bit.Width);

            Bitmap bitmapRotated = new Bitmap(rcTarget.Width, rcTarget.Height, bitmapTo1Bit.PixelFormat);
            BitmapData bitmapDataSource = bitmapTo1Bit.LockBits(rcSource, ImageLockMode.ReadOnly, bitmapTo1Bit.PixelFormat);
            BitmapData bitmapDataTarget = bitmapRotated.LockBits(rcTarget, ImageLockMode.WriteOnly, bitmapRotated.PixelFormat);

            int* pSource = (int*)bitmapDataSource.Scan0;
            int* pTarget = (int*)bitmapDataTarget.Scan0;

            int width = bitmapDataSource.Width;
            int height = bitmapDataSource.Height;

            int hm1 = height - 1;
            int wm1 = width - 1;

            if (rotationType == Rotation4.Rotation90)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Source row i, column j goes to target row j, column h-1-i, where target
                        // rows are height pixels long. With width 4 and height 3, source (0,0)
                        // lands at target index 2.
                        pTarget[j * height + hm1 - i] = *pSource++; // src 0,0 -> target 0,h-1      src n-1,0 -> target 0,n-1
                    }
                }                                              // src 0,1 -> target 1,h-1  src n-1,1 -> target 1,n-1
            }
            else if (rotationType == Rotation4.Rotation180)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Source row i, column j goes to target row h-1-i, column w-1-j. With
                        // width 4 and height 3, source (0,0) lands at target index 11, the last
                        // pixel.
                        pTarget[(hm1 - i) * width + wm1 - j] = *pSource++;
                    }
                }
            }
            else if (rotationType == Rotation4.Rotation270)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Source row i, column j goes to target row w-1-j, column i. With width 4
                        // and height 3, source (0,0) lands at index 3*3 = 9.
                        pTarget[(wm1 - j) * height + i] = *pSource++;
                    }
                }
            }

            // Both bitmaps are unlocked before the result is handed to AddImage. Any rotation
            // value other than the three handled leaves the new bitmap as constructed.
            bitmapTo1Bit.UnlockBits(bitmapDataSource);
            bitmapRotated.UnlockBits(bitmapDataTarget);
            AddImage(new Image(bitmapRotated, CurrentImage.Name + "_" + rotationType.ToString()), AddImageType.Simple);
            stopWatch.Stop();

            // The timing includes locking, copying and AddImage.
            InternalTrace.WriteLine("{0} required {1} ms", rotationType.ToString(), stopWatch.Elapsed.TotalMilliseconds);
            toolStripStatusLabelElapsed.Text = string.Format("{0:#.00} ms", stopWatch.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Same mapping as the 32bpp version, but one byte per pixel and rows addressed by each
        /// bitmap's Stride. Stride can exceed width because of row padding; a 5-pixel-wide 8bpp row
        /// normally takes 8 bytes. The target bitmap comes from the Image constructor, so it can
        /// carry that class's pixel format and palette.
        /// </summary>
        unsafe void RotateImage8bpp(Rotation4 rotationType)
        {
            if (CurrentImage == null)
                return;
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            Bitmap bitmapTo1Bit = CurrentImage.Bitmap;
            Rectangle rcSource = new Rectangle(0, 0, bitmapTo1Bit.Width, bitmapTo1Bit.Height);

            Rectangle rcTarget = ((int)rotationType & 0x01) == 0 ? rcSource : new Rectangle(0, 0, bitmapTo1Bit.Height, bitmapTo1Bit.Width);


            var imageRotated = new Image(rcTarget.Width, rcTarget.Height, true, CurrentImage.Name + "_" + rotationType.ToString(), false, true);
            Bitmap bitmapRotated = imageRotated.Bitmap;

            BitmapData bitmapDataSource = bitmapTo1Bit.LockBits(rcSource, ImageLockMode.ReadOnly, bitmapTo1Bit.PixelFormat);
            BitmapData bitmapDataTarget = bitmapRotated.LockBits(rcTarget, ImageLockMode.WriteOnly, bitmapRotated.PixelFormat);

            byte* pSource = (byte*)bitmapDataSource.Scan0;
            byte* pTarget = (byte*)bitmapDataTarget.Scan0;

            int width = bitmapDataSource.Width;
            int height = bitmapDataSource.Height;
            int sourceStride = bitmapDataSource.Stride;
            int targetStride = bitmapDataTarget.Stride;

            int hm1 = height - 1;
            int wm1 = width - 1;

            if (rotationType == Rotation4.Rotation90)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Source byte i*sourceStride+j goes to target row j, column h-1-i. The
                        // target row offset uses targetStride because the rotated rows have a
                        // different padded length.
                        pTarget[j * targetStride + hm1 - i] = pSource[i * sourceStride + j]; // src 0,0 -> target 0,h-1      src n-1,0 -> target 0,n-1
                    }
                }                                              // src 0,1 -> target 1,h-1  src n-1,1 -> target 1,n-1
            }
            else if (rotationType == Rotation4.Rotation180)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        pTarget[(hm1 - i) * targetStride + wm1 - j] = pSource[i * sourceStride + j];
                    }
                }
            }
            else if (rotationType == Rotation4.Rotation270)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        pTarget[(wm1 - j) * targetStride + i] = pSource[i * sourceStride + j];
                    }
                }
            }

            bitmapTo1Bit.UnlockBits(bitmapDataSource);
            bitmapRotated.UnlockBits(bitmapDataTarget);

            // The new image takes the source name plus the rotation, for example "_Rotation90", as
            // set when imageRotated was built.
            AddImage(imageRotated, AddImageType.Simple);
            stopWatch.Stop();

            InternalTrace.WriteLine("{0} required {1} ms", rotationType.ToString(), stopWatch.Elapsed.TotalMilliseconds);
            toolStripStatusLabelElapsed.Text = string.Format("{0:#.00} ms", stopWatch.Elapsed.TotalMilliseconds);
        }
        #endregion
    }
}
