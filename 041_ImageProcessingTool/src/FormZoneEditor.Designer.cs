namespace ImageProcessingTool
{
	partial class FormZoneEditor
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormZoneEditor));
			this.trackBarContourThreshold = new System.Windows.Forms.TrackBar();
			this.labelBoundaryThreshold = new System.Windows.Forms.Label();
			this.panelBoundaryThreshold = new System.Windows.Forms.Panel();
			this.textBoxContourThreshold = new System.Windows.Forms.TextBox();
			this.checkBoxCheckContourPixel = new System.Windows.Forms.CheckBox();
			this.comboBoxKernelSize = new System.Windows.Forms.ComboBox();
			this.labelKernelSize = new System.Windows.Forms.Label();
			this.groupBoxPostProcess = new System.Windows.Forms.GroupBox();
			this.buttonPostProcessRun = new System.Windows.Forms.Button();
			this.panelEdgeDrawing = new System.Windows.Forms.Panel();
			this.comboBoxEraserSize = new System.Windows.Forms.ComboBox();
			this.labelEraserSize = new System.Windows.Forms.Label();
			this.groupBoxComponent = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBoxMinSize = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxEvalMode = new System.Windows.Forms.ComboBox();
			this.checkBoxInverted = new System.Windows.Forms.CheckBox();
			this.panelSettings = new System.Windows.Forms.Panel();
			this.comboBoxAutoDistance = new System.Windows.Forms.ComboBox();
			this.labelAutoFind = new System.Windows.Forms.Label();
			this.buttonShowSettings = new System.Windows.Forms.Button();
			this.panelZoneSelect = new System.Windows.Forms.Panel();
			this.pbArrowUpZoneType = new System.Windows.Forms.PictureBox();
			this.pbArrowDownZoneType = new System.Windows.Forms.PictureBox();
			this.buttonZoneTypeMatrix = new System.Windows.Forms.Button();
			this.buttonZoneTypeSecondary = new System.Windows.Forms.Button();
			this.buttonZoneTypeMask = new System.Windows.Forms.Button();
			this.buttonZoneTypeSelect = new System.Windows.Forms.Button();
			this.panelToolSelect = new System.Windows.Forms.Panel();
			this.pbArrowDownDrawingMode = new System.Windows.Forms.PictureBox();
			this.pbArrowUpDrawingMode = new System.Windows.Forms.PictureBox();
			this.buttonToolContour = new System.Windows.Forms.Button();
			this.buttonToolPen = new System.Windows.Forms.Button();
			this.buttonToolEraser = new System.Windows.Forms.Button();
			this.buttonToolRectangle = new System.Windows.Forms.Button();
			this.buttonToolEllipse = new System.Windows.Forms.Button();
			this.buttonToolPolygon = new System.Windows.Forms.Button();
			this.buttonToolSelect = new System.Windows.Forms.Button();
			this.buttonUndo = new System.Windows.Forms.Button();
			this.buttonRedo = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.zoneEditingControl1 = new ImageUI.WpfControls.ZoneEditingControl();
			this.checkBox_MoveAllShapes = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.trackBarContourThreshold)).BeginInit();
			this.panelBoundaryThreshold.SuspendLayout();
			this.groupBoxPostProcess.SuspendLayout();
			this.panelEdgeDrawing.SuspendLayout();
			this.groupBoxComponent.SuspendLayout();
			this.panelSettings.SuspendLayout();
			this.panelZoneSelect.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbArrowUpZoneType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbArrowDownZoneType)).BeginInit();
			this.panelToolSelect.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbArrowDownDrawingMode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbArrowUpDrawingMode)).BeginInit();
			this.SuspendLayout();
			// 
			// trackBarContourThreshold
			// 
			this.trackBarContourThreshold.LargeChange = 3;
			this.trackBarContourThreshold.Location = new System.Drawing.Point(10, 33);
			this.trackBarContourThreshold.Maximum = 180;
			this.trackBarContourThreshold.Minimum = 10;
			this.trackBarContourThreshold.Name = "trackBarContourThreshold";
			this.trackBarContourThreshold.Size = new System.Drawing.Size(255, 45);
			this.trackBarContourThreshold.TabIndex = 1;
			this.trackBarContourThreshold.Value = 40;
			this.trackBarContourThreshold.Scroll += new System.EventHandler(this.trackBarContourThreshold_Scroll);
			this.trackBarContourThreshold.ValueChanged += new System.EventHandler(this.trackBarContourThreshold_ValueChanged);
			this.trackBarContourThreshold.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trackBarContourThreshold_MouseUp);
			// 
			// labelBoundaryThreshold
			// 
			this.labelBoundaryThreshold.AutoSize = true;
			this.labelBoundaryThreshold.Location = new System.Drawing.Point(17, 9);
			this.labelBoundaryThreshold.Name = "labelBoundaryThreshold";
			this.labelBoundaryThreshold.Size = new System.Drawing.Size(102, 13);
			this.labelBoundaryThreshold.TabIndex = 2;
			this.labelBoundaryThreshold.Text = "Boundary Threshold";
			// 
			// panelBoundaryThreshold
			// 
			this.panelBoundaryThreshold.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.panelBoundaryThreshold.Controls.Add(this.textBoxContourThreshold);
			this.panelBoundaryThreshold.Controls.Add(this.labelBoundaryThreshold);
			this.panelBoundaryThreshold.Controls.Add(this.trackBarContourThreshold);
			this.panelBoundaryThreshold.Location = new System.Drawing.Point(361, 629);
			this.panelBoundaryThreshold.Name = "panelBoundaryThreshold";
			this.panelBoundaryThreshold.Size = new System.Drawing.Size(282, 87);
			this.panelBoundaryThreshold.TabIndex = 3;
			// 
			// textBoxContourThreshold
			// 
			this.textBoxContourThreshold.Location = new System.Drawing.Point(207, 11);
			this.textBoxContourThreshold.Name = "textBoxContourThreshold";
			this.textBoxContourThreshold.Size = new System.Drawing.Size(50, 20);
			this.textBoxContourThreshold.TabIndex = 3;
			this.textBoxContourThreshold.TextChanged += new System.EventHandler(this.textBoxContourThreshold_TextChanged);
			// 
			// checkBoxCheckContourPixel
			// 
			this.checkBoxCheckContourPixel.AutoSize = true;
			this.checkBoxCheckContourPixel.Location = new System.Drawing.Point(24, 180);
			this.checkBoxCheckContourPixel.Name = "checkBoxCheckContourPixel";
			this.checkBoxCheckContourPixel.Size = new System.Drawing.Size(130, 17);
			this.checkBoxCheckContourPixel.TabIndex = 4;
			this.checkBoxCheckContourPixel.Text = "Check Boundary Pixel";
			this.checkBoxCheckContourPixel.UseVisualStyleBackColor = true;
			this.checkBoxCheckContourPixel.Visible = false;
			this.checkBoxCheckContourPixel.CheckedChanged += new System.EventHandler(this.checkBoxCheckContourPixel_CheckedChanged);
			// 
			// comboBoxKernelSize
			// 
			this.comboBoxKernelSize.FormattingEnabled = true;
			this.comboBoxKernelSize.Items.AddRange(new object[] {
			"3",
			"5",
			"7",
			"9",
			"11",
			"13",
			"15",
			"17",
			"19",
			"21",
			"23",
			"25"});
			this.comboBoxKernelSize.Location = new System.Drawing.Point(95, 19);
			this.comboBoxKernelSize.Name = "comboBoxKernelSize";
			this.comboBoxKernelSize.Size = new System.Drawing.Size(41, 21);
			this.comboBoxKernelSize.TabIndex = 5;
			this.comboBoxKernelSize.Text = "11";
			this.comboBoxKernelSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxKernelSize_SelectedIndexChanged);
			// 
			// labelKernelSize
			// 
			this.labelKernelSize.AutoSize = true;
			this.labelKernelSize.Location = new System.Drawing.Point(13, 22);
			this.labelKernelSize.Name = "labelKernelSize";
			this.labelKernelSize.Size = new System.Drawing.Size(60, 13);
			this.labelKernelSize.TabIndex = 6;
			this.labelKernelSize.Text = "Kernel Size";
			// 
			// groupBoxPostProcess
			// 
			this.groupBoxPostProcess.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.groupBoxPostProcess.Controls.Add(this.buttonPostProcessRun);
			this.groupBoxPostProcess.Controls.Add(this.labelKernelSize);
			this.groupBoxPostProcess.Controls.Add(this.comboBoxKernelSize);
			this.groupBoxPostProcess.Location = new System.Drawing.Point(24, 204);
			this.groupBoxPostProcess.Name = "groupBoxPostProcess";
			this.groupBoxPostProcess.Size = new System.Drawing.Size(165, 87);
			this.groupBoxPostProcess.TabIndex = 8;
			this.groupBoxPostProcess.TabStop = false;
			this.groupBoxPostProcess.Text = "Post-Process";
			// 
			// buttonPostProcessRun
			// 
			this.buttonPostProcessRun.Location = new System.Drawing.Point(37, 54);
			this.buttonPostProcessRun.Name = "buttonPostProcessRun";
			this.buttonPostProcessRun.Size = new System.Drawing.Size(90, 24);
			this.buttonPostProcessRun.TabIndex = 7;
			this.buttonPostProcessRun.Text = "Run";
			this.buttonPostProcessRun.UseVisualStyleBackColor = true;
			this.buttonPostProcessRun.Click += new System.EventHandler(this.buttonPostProcessRun_Click);
			// 
			// panelEdgeDrawing
			// 
			this.panelEdgeDrawing.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.panelEdgeDrawing.Controls.Add(this.checkBox_MoveAllShapes);
			this.panelEdgeDrawing.Controls.Add(this.comboBoxEraserSize);
			this.panelEdgeDrawing.Controls.Add(this.labelEraserSize);
			this.panelEdgeDrawing.Location = new System.Drawing.Point(211, 629);
			this.panelEdgeDrawing.Name = "panelEdgeDrawing";
			this.panelEdgeDrawing.Size = new System.Drawing.Size(144, 87);
			this.panelEdgeDrawing.TabIndex = 11;
			// 
			// comboBoxEraserSize
			// 
			this.comboBoxEraserSize.FormattingEnabled = true;
			this.comboBoxEraserSize.Items.AddRange(new object[] {
			"1",
			"2",
			"3",
			"4",
			"5",
			"6",
			"7",
			"8",
			"9",
			"10",
			"12",
			"15",
			"18",
			"20",
			"25",
			"30",
			"40",
			"50"});
			this.comboBoxEraserSize.Location = new System.Drawing.Point(89, 30);
			this.comboBoxEraserSize.Name = "comboBoxEraserSize";
			this.comboBoxEraserSize.Size = new System.Drawing.Size(45, 21);
			this.comboBoxEraserSize.TabIndex = 13;
			this.comboBoxEraserSize.Text = "8";
			this.comboBoxEraserSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxEraserSize_SelectedIndexChanged);
			// 
			// labelEraserSize
			// 
			this.labelEraserSize.AutoSize = true;
			this.labelEraserSize.Location = new System.Drawing.Point(58, 33);
			this.labelEraserSize.Name = "labelEraserSize";
			this.labelEraserSize.Size = new System.Drawing.Size(27, 13);
			this.labelEraserSize.TabIndex = 12;
			this.labelEraserSize.Text = "Size";
			// 
			// groupBoxComponent
			// 
			this.groupBoxComponent.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.groupBoxComponent.Controls.Add(this.label2);
			this.groupBoxComponent.Controls.Add(this.comboBoxMinSize);
			this.groupBoxComponent.Controls.Add(this.label1);
			this.groupBoxComponent.Controls.Add(this.comboBoxEvalMode);
			this.groupBoxComponent.Location = new System.Drawing.Point(24, 26);
			this.groupBoxComponent.Name = "groupBoxComponent";
			this.groupBoxComponent.Size = new System.Drawing.Size(165, 87);
			this.groupBoxComponent.TabIndex = 9;
			this.groupBoxComponent.TabStop = false;
			this.groupBoxComponent.Text = "Pre-Process";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(14, 51);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(71, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Minimum Size";
			// 
			// comboBoxMinSize
			// 
			this.comboBoxMinSize.FormattingEnabled = true;
			this.comboBoxMinSize.Items.AddRange(new object[] {
			"10",
			"20",
			"30",
			"40",
			"50",
			"60",
			"70",
			"80",
			"90",
			"100",
			"120",
			"150",
			"180",
			"200"});
			this.comboBoxMinSize.Location = new System.Drawing.Point(109, 48);
			this.comboBoxMinSize.Name = "comboBoxMinSize";
			this.comboBoxMinSize.Size = new System.Drawing.Size(48, 21);
			this.comboBoxMinSize.TabIndex = 7;
			this.comboBoxMinSize.Text = "50";
			this.comboBoxMinSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxMinSize_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 6;
			this.label1.Text = "Evaluation Mode";
			// 
			// comboBoxEvalMode
			// 
			this.comboBoxEvalMode.FormattingEnabled = true;
			this.comboBoxEvalMode.Items.AddRange(new object[] {
			"OR",
			"AND"});
			this.comboBoxEvalMode.Location = new System.Drawing.Point(108, 19);
			this.comboBoxEvalMode.Name = "comboBoxEvalMode";
			this.comboBoxEvalMode.Size = new System.Drawing.Size(48, 21);
			this.comboBoxEvalMode.TabIndex = 5;
			this.comboBoxEvalMode.Text = "OR";
			this.comboBoxEvalMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxEvalMode_SelectedIndexChanged);
			// 
			// checkBoxInverted
			// 
			this.checkBoxInverted.AutoSize = true;
			this.checkBoxInverted.Location = new System.Drawing.Point(24, 156);
			this.checkBoxInverted.Name = "checkBoxInverted";
			this.checkBoxInverted.Size = new System.Drawing.Size(65, 17);
			this.checkBoxInverted.TabIndex = 12;
			this.checkBoxInverted.Text = "Inverted";
			this.checkBoxInverted.UseVisualStyleBackColor = true;
			this.checkBoxInverted.CheckedChanged += new System.EventHandler(this.checkBoxInverted_CheckedChanged);
			// 
			// panelSettings
			// 
			this.panelSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.panelSettings.Controls.Add(this.comboBoxAutoDistance);
			this.panelSettings.Controls.Add(this.labelAutoFind);
			this.panelSettings.Controls.Add(this.groupBoxComponent);
			this.panelSettings.Controls.Add(this.checkBoxInverted);
			this.panelSettings.Controls.Add(this.checkBoxCheckContourPixel);
			this.panelSettings.Controls.Add(this.groupBoxPostProcess);
			this.panelSettings.Location = new System.Drawing.Point(766, 301);
			this.panelSettings.Name = "panelSettings";
			this.panelSettings.Size = new System.Drawing.Size(233, 315);
			this.panelSettings.TabIndex = 13;
			this.panelSettings.Visible = false;
			// 
			// comboBoxAutoDistance
			// 
			this.comboBoxAutoDistance.FormattingEnabled = true;
			this.comboBoxAutoDistance.Items.AddRange(new object[] {
			"0",
			"1",
			"2",
			"3",
			"4",
			"5",
			"6",
			"7",
			"8",
			"9",
			"10",
			"12",
			"15",
			"18",
			"20",
			"25",
			"30",
			"40",
			"50"});
			this.comboBoxAutoDistance.Location = new System.Drawing.Point(144, 122);
			this.comboBoxAutoDistance.Name = "comboBoxAutoDistance";
			this.comboBoxAutoDistance.Size = new System.Drawing.Size(45, 21);
			this.comboBoxAutoDistance.TabIndex = 18;
			this.comboBoxAutoDistance.Text = "10";
			// 
			// labelAutoFind
			// 
			this.labelAutoFind.Location = new System.Drawing.Point(23, 120);
			this.labelAutoFind.Name = "labelAutoFind";
			this.labelAutoFind.Size = new System.Drawing.Size(101, 33);
			this.labelAutoFind.TabIndex = 17;
			this.labelAutoFind.Text = "Contour Line Auto-Distance";
			// 
			// buttonShowSettings
			// 
			this.buttonShowSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonShowSettings.Location = new System.Drawing.Point(999, 586);
			this.buttonShowSettings.Name = "buttonShowSettings";
			this.buttonShowSettings.Size = new System.Drawing.Size(12, 31);
			this.buttonShowSettings.TabIndex = 14;
			this.buttonShowSettings.Text = "<";
			this.buttonShowSettings.UseVisualStyleBackColor = true;
			this.buttonShowSettings.Click += new System.EventHandler(this.buttonShowSettings_Click);
			// 
			// panelZoneSelect
			// 
			this.panelZoneSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.panelZoneSelect.BackColor = System.Drawing.Color.White;
			this.panelZoneSelect.Controls.Add(this.pbArrowUpZoneType);
			this.panelZoneSelect.Controls.Add(this.pbArrowDownZoneType);
			this.panelZoneSelect.Controls.Add(this.buttonZoneTypeMatrix);
			this.panelZoneSelect.Controls.Add(this.buttonZoneTypeSecondary);
			this.panelZoneSelect.Controls.Add(this.buttonZoneTypeMask);
			this.panelZoneSelect.Controls.Add(this.buttonZoneTypeSelect);
			this.panelZoneSelect.Location = new System.Drawing.Point(20, 384);
			this.panelZoneSelect.Name = "panelZoneSelect";
			this.panelZoneSelect.Size = new System.Drawing.Size(87, 332);
			this.panelZoneSelect.TabIndex = 15;
			// 
			// pbArrowUpZoneType
			// 
			this.pbArrowUpZoneType.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.pbArrowUpZoneType.BackColor = System.Drawing.Color.Transparent;
			this.pbArrowUpZoneType.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbArrowUpZoneType.BackgroundImage")));
			this.pbArrowUpZoneType.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbArrowUpZoneType.Location = new System.Drawing.Point(8, 241);
			this.pbArrowUpZoneType.Name = "pbArrowUpZoneType";
			this.pbArrowUpZoneType.Size = new System.Drawing.Size(71, 8);
			this.pbArrowUpZoneType.TabIndex = 27;
			this.pbArrowUpZoneType.TabStop = false;
			// 
			// pbArrowDownZoneType
			// 
			this.pbArrowDownZoneType.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.pbArrowDownZoneType.BackColor = System.Drawing.Color.Transparent;
			this.pbArrowDownZoneType.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbArrowDownZoneType.BackgroundImage")));
			this.pbArrowDownZoneType.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbArrowDownZoneType.Location = new System.Drawing.Point(8, 241);
			this.pbArrowDownZoneType.Name = "pbArrowDownZoneType";
			this.pbArrowDownZoneType.Size = new System.Drawing.Size(71, 8);
			this.pbArrowDownZoneType.TabIndex = 26;
			this.pbArrowDownZoneType.TabStop = false;
			// 
			// buttonZoneTypeMatrix
			// 
			this.buttonZoneTypeMatrix.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonZoneTypeMatrix.BackColor = System.Drawing.Color.Transparent;
			this.buttonZoneTypeMatrix.FlatAppearance.BorderSize = 0;
			this.buttonZoneTypeMatrix.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonZoneTypeMatrix.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonZoneTypeMatrix.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonZoneTypeMatrix.Location = new System.Drawing.Point(8, 8);
			this.buttonZoneTypeMatrix.Name = "buttonZoneTypeMatrix";
			this.buttonZoneTypeMatrix.Size = new System.Drawing.Size(71, 71);
			this.buttonZoneTypeMatrix.TabIndex = 19;
			this.buttonZoneTypeMatrix.Text = "Matrix";
			this.buttonZoneTypeMatrix.UseVisualStyleBackColor = false;
			this.buttonZoneTypeMatrix.Click += new System.EventHandler(this.buttonZoneType_Click);
			// 
			// buttonZoneTypeSecondary
			// 
			this.buttonZoneTypeSecondary.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonZoneTypeSecondary.BackColor = System.Drawing.Color.Transparent;
			this.buttonZoneTypeSecondary.FlatAppearance.BorderSize = 0;
			this.buttonZoneTypeSecondary.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonZoneTypeSecondary.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonZoneTypeSecondary.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonZoneTypeSecondary.Location = new System.Drawing.Point(8, 87);
			this.buttonZoneTypeSecondary.Name = "buttonZoneTypeSecondary";
			this.buttonZoneTypeSecondary.Size = new System.Drawing.Size(71, 71);
			this.buttonZoneTypeSecondary.TabIndex = 18;
			this.buttonZoneTypeSecondary.Text = "Secondary";
			this.buttonZoneTypeSecondary.UseVisualStyleBackColor = false;
			this.buttonZoneTypeSecondary.Click += new System.EventHandler(this.buttonZoneType_Click);
			// 
			// buttonZoneTypeMask
			// 
			this.buttonZoneTypeMask.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonZoneTypeMask.BackColor = System.Drawing.Color.Transparent;
			this.buttonZoneTypeMask.FlatAppearance.BorderSize = 0;
			this.buttonZoneTypeMask.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonZoneTypeMask.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonZoneTypeMask.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonZoneTypeMask.Location = new System.Drawing.Point(8, 166);
			this.buttonZoneTypeMask.Name = "buttonZoneTypeMask";
			this.buttonZoneTypeMask.Size = new System.Drawing.Size(71, 71);
			this.buttonZoneTypeMask.TabIndex = 17;
			this.buttonZoneTypeMask.Text = "Mask";
			this.buttonZoneTypeMask.UseVisualStyleBackColor = false;
			this.buttonZoneTypeMask.Click += new System.EventHandler(this.buttonZoneType_Click);
			// 
			// buttonZoneTypeSelect
			// 
			this.buttonZoneTypeSelect.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonZoneTypeSelect.BackColor = System.Drawing.Color.Transparent;
			this.buttonZoneTypeSelect.FlatAppearance.BorderSize = 0;
			this.buttonZoneTypeSelect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonZoneTypeSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonZoneTypeSelect.Location = new System.Drawing.Point(8, 253);
			this.buttonZoneTypeSelect.Name = "buttonZoneTypeSelect";
			this.buttonZoneTypeSelect.Size = new System.Drawing.Size(71, 71);
			this.buttonZoneTypeSelect.TabIndex = 16;
			this.buttonZoneTypeSelect.Text = "(auto)";
			this.buttonZoneTypeSelect.UseVisualStyleBackColor = false;
			// 
			// panelToolSelect
			// 
			this.panelToolSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.panelToolSelect.BackColor = System.Drawing.Color.White;
			this.panelToolSelect.Controls.Add(this.pbArrowDownDrawingMode);
			this.panelToolSelect.Controls.Add(this.pbArrowUpDrawingMode);
			this.panelToolSelect.Controls.Add(this.buttonToolContour);
			this.panelToolSelect.Controls.Add(this.buttonToolPen);
			this.panelToolSelect.Controls.Add(this.buttonToolEraser);
			this.panelToolSelect.Controls.Add(this.buttonToolRectangle);
			this.panelToolSelect.Controls.Add(this.buttonToolEllipse);
			this.panelToolSelect.Controls.Add(this.buttonToolPolygon);
			this.panelToolSelect.Controls.Add(this.buttonToolSelect);
			this.panelToolSelect.Location = new System.Drawing.Point(106, 147);
			this.panelToolSelect.Name = "panelToolSelect";
			this.panelToolSelect.Size = new System.Drawing.Size(87, 569);
			this.panelToolSelect.TabIndex = 22;
			// 
			// pbArrowDownDrawingMode
			// 
			this.pbArrowDownDrawingMode.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.pbArrowDownDrawingMode.BackColor = System.Drawing.Color.Transparent;
			this.pbArrowDownDrawingMode.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbArrowDownDrawingMode.BackgroundImage")));
			this.pbArrowDownDrawingMode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbArrowDownDrawingMode.Location = new System.Drawing.Point(8, 478);
			this.pbArrowDownDrawingMode.Name = "pbArrowDownDrawingMode";
			this.pbArrowDownDrawingMode.Size = new System.Drawing.Size(71, 8);
			this.pbArrowDownDrawingMode.TabIndex = 25;
			this.pbArrowDownDrawingMode.TabStop = false;
			// 
			// pbArrowUpDrawingMode
			// 
			this.pbArrowUpDrawingMode.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.pbArrowUpDrawingMode.BackColor = System.Drawing.Color.Transparent;
			this.pbArrowUpDrawingMode.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbArrowUpDrawingMode.BackgroundImage")));
			this.pbArrowUpDrawingMode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbArrowUpDrawingMode.Location = new System.Drawing.Point(8, 478);
			this.pbArrowUpDrawingMode.Name = "pbArrowUpDrawingMode";
			this.pbArrowUpDrawingMode.Size = new System.Drawing.Size(71, 8);
			this.pbArrowUpDrawingMode.TabIndex = 24;
			this.pbArrowUpDrawingMode.TabStop = false;
			// 
			// buttonToolContour
			// 
			this.buttonToolContour.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.buttonToolContour.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolContour.FlatAppearance.BorderSize = 0;
			this.buttonToolContour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolContour.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolContour.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonToolContour.Location = new System.Drawing.Point(8, 8);
			this.buttonToolContour.Name = "buttonToolContour";
			this.buttonToolContour.Size = new System.Drawing.Size(71, 71);
			this.buttonToolContour.TabIndex = 23;
			this.buttonToolContour.Text = "Contour";
			this.buttonToolContour.UseVisualStyleBackColor = false;
			this.buttonToolContour.Click += new System.EventHandler(this.buttonToolContour_Click);
			// 
			// buttonToolPen
			// 
			this.buttonToolPen.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.buttonToolPen.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolPen.FlatAppearance.BorderSize = 0;
			this.buttonToolPen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolPen.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolPen.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonToolPen.Location = new System.Drawing.Point(8, 87);
			this.buttonToolPen.Name = "buttonToolPen";
			this.buttonToolPen.Size = new System.Drawing.Size(71, 71);
			this.buttonToolPen.TabIndex = 21;
			this.buttonToolPen.Text = "Pen";
			this.buttonToolPen.UseVisualStyleBackColor = false;
			this.buttonToolPen.Click += new System.EventHandler(this.buttonToolPen_Click);
			// 
			// buttonToolEraser
			// 
			this.buttonToolEraser.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.buttonToolEraser.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolEraser.FlatAppearance.BorderSize = 0;
			this.buttonToolEraser.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolEraser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolEraser.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonToolEraser.Location = new System.Drawing.Point(8, 166);
			this.buttonToolEraser.Name = "buttonToolEraser";
			this.buttonToolEraser.Size = new System.Drawing.Size(71, 71);
			this.buttonToolEraser.TabIndex = 20;
			this.buttonToolEraser.Text = "Eraser";
			this.buttonToolEraser.UseVisualStyleBackColor = false;
			this.buttonToolEraser.Click += new System.EventHandler(this.buttonToolEraser_Click);
			// 
			// buttonToolRectangle
			// 
			this.buttonToolRectangle.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.buttonToolRectangle.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolRectangle.FlatAppearance.BorderSize = 0;
			this.buttonToolRectangle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolRectangle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolRectangle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonToolRectangle.Location = new System.Drawing.Point(8, 245);
			this.buttonToolRectangle.Name = "buttonToolRectangle";
			this.buttonToolRectangle.Size = new System.Drawing.Size(71, 71);
			this.buttonToolRectangle.TabIndex = 19;
			this.buttonToolRectangle.Text = "Rectangle";
			this.buttonToolRectangle.UseVisualStyleBackColor = false;
			this.buttonToolRectangle.Click += new System.EventHandler(this.buttonToolRectangle_Click);
			// 
			// buttonToolEllipse
			// 
			this.buttonToolEllipse.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.buttonToolEllipse.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolEllipse.FlatAppearance.BorderSize = 0;
			this.buttonToolEllipse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolEllipse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolEllipse.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonToolEllipse.Location = new System.Drawing.Point(8, 324);
			this.buttonToolEllipse.Name = "buttonToolEllipse";
			this.buttonToolEllipse.Size = new System.Drawing.Size(71, 71);
			this.buttonToolEllipse.TabIndex = 18;
			this.buttonToolEllipse.Text = "Ellipse";
			this.buttonToolEllipse.UseVisualStyleBackColor = false;
			this.buttonToolEllipse.Click += new System.EventHandler(this.buttonToolEllipse_Click);
			// 
			// buttonToolPolygon
			// 
			this.buttonToolPolygon.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.buttonToolPolygon.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolPolygon.FlatAppearance.BorderSize = 0;
			this.buttonToolPolygon.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolPolygon.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolPolygon.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonToolPolygon.Location = new System.Drawing.Point(8, 403);
			this.buttonToolPolygon.Name = "buttonToolPolygon";
			this.buttonToolPolygon.Size = new System.Drawing.Size(71, 71);
			this.buttonToolPolygon.TabIndex = 17;
			this.buttonToolPolygon.Text = "Polygon";
			this.buttonToolPolygon.UseVisualStyleBackColor = false;
			this.buttonToolPolygon.Click += new System.EventHandler(this.buttonToolPolygon_Click);
			// 
			// buttonToolSelect
			// 
			this.buttonToolSelect.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonToolSelect.BackColor = System.Drawing.Color.Transparent;
			this.buttonToolSelect.FlatAppearance.BorderSize = 0;
			this.buttonToolSelect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonToolSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonToolSelect.Location = new System.Drawing.Point(8, 490);
			this.buttonToolSelect.Name = "buttonToolSelect";
			this.buttonToolSelect.Size = new System.Drawing.Size(71, 71);
			this.buttonToolSelect.TabIndex = 16;
			this.buttonToolSelect.Text = "(auto)";
			this.buttonToolSelect.UseVisualStyleBackColor = false;
			// 
			// buttonUndo
			// 
			this.buttonUndo.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonUndo.BackColor = System.Drawing.Color.White;
			this.buttonUndo.FlatAppearance.BorderSize = 0;
			this.buttonUndo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonUndo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonUndo.Location = new System.Drawing.Point(651, 635);
			this.buttonUndo.Name = "buttonUndo";
			this.buttonUndo.Size = new System.Drawing.Size(71, 71);
			this.buttonUndo.TabIndex = 23;
			this.buttonUndo.Text = "Undo";
			this.buttonUndo.UseVisualStyleBackColor = false;
			this.buttonUndo.Click += new System.EventHandler(this.buttonUndo_Click);
			// 
			// buttonRedo
			// 
			this.buttonRedo.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonRedo.BackColor = System.Drawing.Color.White;
			this.buttonRedo.FlatAppearance.BorderSize = 0;
			this.buttonRedo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonRedo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonRedo.Location = new System.Drawing.Point(738, 635);
			this.buttonRedo.Name = "buttonRedo";
			this.buttonRedo.Size = new System.Drawing.Size(71, 71);
			this.buttonRedo.TabIndex = 24;
			this.buttonRedo.Text = "Redo";
			this.buttonRedo.UseVisualStyleBackColor = false;
			this.buttonRedo.Click += new System.EventHandler(this.buttonRedo_Click);
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonOk.BackColor = System.Drawing.Color.White;
			this.buttonOk.FlatAppearance.BorderSize = 0;
			this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonOk.Location = new System.Drawing.Point(928, 635);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(71, 71);
			this.buttonOk.TabIndex = 26;
			this.buttonOk.Text = "Ok";
			this.buttonOk.UseVisualStyleBackColor = false;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonCancel.BackColor = System.Drawing.Color.White;
			this.buttonCancel.FlatAppearance.BorderSize = 0;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonCancel.Location = new System.Drawing.Point(841, 635);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(71, 71);
			this.buttonCancel.TabIndex = 25;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = false;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// label3
			// 
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label3.Location = new System.Drawing.Point(13, 719);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(985, 10);
			this.label3.TabIndex = 27;
			this.label3.Text = "label3";
			this.label3.Visible = false;
			// 
			// elementHost1
			// 
			this.elementHost1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.elementHost1.Location = new System.Drawing.Point(12, 12);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(987, 604);
			this.elementHost1.TabIndex = 0;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.Child = this.zoneEditingControl1;
			// 
			// checkBox_MoveAllShapes
			// 
			this.checkBox_MoveAllShapes.AutoSize = true;
			this.checkBox_MoveAllShapes.Location = new System.Drawing.Point(28, 62);
			this.checkBox_MoveAllShapes.Name = "checkBox_MoveAllShapes";
			this.checkBox_MoveAllShapes.Size = new System.Drawing.Size(106, 17);
			this.checkBox_MoveAllShapes.TabIndex = 4;
			this.checkBox_MoveAllShapes.Text = "Move All Shapes";
			this.checkBox_MoveAllShapes.UseVisualStyleBackColor = true;
			this.checkBox_MoveAllShapes.CheckedChanged += new System.EventHandler(this.checkBox_MoveAllShapes_CheckedChanged);
			// 
			// FormZoneEditor
			// 
			this.ClientSize = new System.Drawing.Size(1008, 730);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonRedo);
			this.Controls.Add(this.buttonUndo);
			this.Controls.Add(this.panelToolSelect);
			this.Controls.Add(this.panelZoneSelect);
			this.Controls.Add(this.buttonShowSettings);
			this.Controls.Add(this.panelSettings);
			this.Controls.Add(this.panelEdgeDrawing);
			this.Controls.Add(this.panelBoundaryThreshold);
			this.Controls.Add(this.elementHost1);
			this.Name = "FormZoneEditor";
			this.Text = "Contour Editor";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormContourEditor_FormClosed);
			this.Load += new System.EventHandler(this.FormContourEditor_Load);
			this.Shown += new System.EventHandler(this.FormContourEditor_Shown);
			((System.ComponentModel.ISupportInitialize)(this.trackBarContourThreshold)).EndInit();
			this.panelBoundaryThreshold.ResumeLayout(false);
			this.panelBoundaryThreshold.PerformLayout();
			this.groupBoxPostProcess.ResumeLayout(false);
			this.groupBoxPostProcess.PerformLayout();
			this.panelEdgeDrawing.ResumeLayout(false);
			this.panelEdgeDrawing.PerformLayout();
			this.groupBoxComponent.ResumeLayout(false);
			this.groupBoxComponent.PerformLayout();
			this.panelSettings.ResumeLayout(false);
			this.panelSettings.PerformLayout();
			this.panelZoneSelect.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbArrowUpZoneType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbArrowDownZoneType)).EndInit();
			this.panelToolSelect.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbArrowDownDrawingMode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbArrowUpDrawingMode)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Integration.ElementHost elementHost1;
		private ImageUI.WpfControls.ZoneEditingControl zoneEditingControl1;
		private System.Windows.Forms.TrackBar trackBarContourThreshold;
		private System.Windows.Forms.Label labelBoundaryThreshold;
		private System.Windows.Forms.Panel panelBoundaryThreshold;
		private System.Windows.Forms.CheckBox checkBoxCheckContourPixel;
		private System.Windows.Forms.ComboBox comboBoxKernelSize;
		private System.Windows.Forms.Label labelKernelSize;
		private System.Windows.Forms.TextBox textBoxContourThreshold;
		private System.Windows.Forms.GroupBox groupBoxPostProcess;
		private System.Windows.Forms.Button buttonPostProcessRun;
		private System.Windows.Forms.Panel panelEdgeDrawing;
		private System.Windows.Forms.GroupBox groupBoxComponent;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxMinSize;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxEvalMode;
		private System.Windows.Forms.CheckBox checkBoxInverted;
		private System.Windows.Forms.ComboBox comboBoxEraserSize;
		private System.Windows.Forms.Label labelEraserSize;
		private System.Windows.Forms.Panel panelSettings;
		private System.Windows.Forms.Button buttonShowSettings;
		private System.Windows.Forms.Panel panelZoneSelect;
		private System.Windows.Forms.Button buttonZoneTypeSelect;
		private System.Windows.Forms.Button buttonZoneTypeSecondary;
		private System.Windows.Forms.Button buttonZoneTypeMask;
		private System.Windows.Forms.Button buttonZoneTypeMatrix;
		private System.Windows.Forms.Panel panelToolSelect;
		private System.Windows.Forms.Button buttonToolPen;
		private System.Windows.Forms.Button buttonToolEraser;
		private System.Windows.Forms.Button buttonToolRectangle;
		private System.Windows.Forms.Button buttonToolEllipse;
		private System.Windows.Forms.Button buttonToolPolygon;
		private System.Windows.Forms.Button buttonToolSelect;
		private System.Windows.Forms.Button buttonUndo;
		private System.Windows.Forms.Button buttonRedo;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ComboBox comboBoxAutoDistance;
		private System.Windows.Forms.Label labelAutoFind;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonToolContour;
		private System.Windows.Forms.PictureBox pbArrowDownZoneType;
		private System.Windows.Forms.PictureBox pbArrowUpZoneType;
		private System.Windows.Forms.PictureBox pbArrowUpDrawingMode;
		private System.Windows.Forms.PictureBox pbArrowDownDrawingMode;
		private System.Windows.Forms.CheckBox checkBox_MoveAllShapes;
	}
}
