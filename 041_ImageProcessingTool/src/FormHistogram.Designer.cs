namespace ImageProcessingTool
{
    partial class FormHistogram
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelChannel = new System.Windows.Forms.Label();
            this.comboBoxChannels = new System.Windows.Forms.ComboBox();
            this.panelChannel = new System.Windows.Forms.Panel();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.histogramViewer1 = new ImageUI.WpfControls.HistogramViewer();
            this.labelMin = new System.Windows.Forms.Label();
            this.labelMinVal = new System.Windows.Forms.Label();
            this.labelMaxVal = new System.Windows.Forms.Label();
            this.labelMax = new System.Windows.Forms.Label();
            this.buttonToImage = new System.Windows.Forms.Button();
            this.panelChannel.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelChannel
            // 
            this.labelChannel.AutoSize = true;
            this.labelChannel.Location = new System.Drawing.Point(8, 10);
            this.labelChannel.Name = "labelChannel";
            this.labelChannel.Size = new System.Drawing.Size(46, 13);
            this.labelChannel.TabIndex = 1;
            this.labelChannel.Text = "Channel";
            // 
            // comboBoxChannels
            // 
            this.comboBoxChannels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChannels.FormattingEnabled = true;
            this.comboBoxChannels.Location = new System.Drawing.Point(63, 6);
            this.comboBoxChannels.Name = "comboBoxChannels";
            this.comboBoxChannels.Size = new System.Drawing.Size(64, 21);
            this.comboBoxChannels.TabIndex = 2;
            this.comboBoxChannels.SelectedIndexChanged += new System.EventHandler(this.comboBoxChannels_SelectedIndexChanged);
            // 
            // panelChannel
            // 
            this.panelChannel.Controls.Add(this.comboBoxChannels);
            this.panelChannel.Controls.Add(this.labelChannel);
            this.panelChannel.Location = new System.Drawing.Point(307, 173);
            this.panelChannel.Name = "panelChannel";
            this.panelChannel.Size = new System.Drawing.Size(137, 35);
            this.panelChannel.TabIndex = 3;
            this.panelChannel.Visible = false;
            // 
            // elementHost1
            // 
            this.elementHost1.Location = new System.Drawing.Point(12, 12);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(432, 152);
            this.elementHost1.TabIndex = 4;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.histogramViewer1;
            // 
            // labelMin
            // 
            this.labelMin.AutoSize = true;
            this.labelMin.Location = new System.Drawing.Point(12, 182);
            this.labelMin.Name = "labelMin";
            this.labelMin.Size = new System.Drawing.Size(23, 13);
            this.labelMin.TabIndex = 5;
            this.labelMin.Text = "min";
            // 
            // labelMinVal
            // 
            this.labelMinVal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelMinVal.Location = new System.Drawing.Point(41, 182);
            this.labelMinVal.Name = "labelMinVal";
            this.labelMinVal.Size = new System.Drawing.Size(37, 21);
            this.labelMinVal.TabIndex = 6;
            this.labelMinVal.Text = "0";
            this.labelMinVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelMaxVal
            // 
            this.labelMaxVal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelMaxVal.Location = new System.Drawing.Point(125, 183);
            this.labelMaxVal.Name = "labelMaxVal";
            this.labelMaxVal.Size = new System.Drawing.Size(37, 21);
            this.labelMaxVal.TabIndex = 8;
            this.labelMaxVal.Text = "255";
            this.labelMaxVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelMax
            // 
            this.labelMax.AutoSize = true;
            this.labelMax.Location = new System.Drawing.Point(96, 183);
            this.labelMax.Name = "labelMax";
            this.labelMax.Size = new System.Drawing.Size(26, 13);
            this.labelMax.TabIndex = 7;
            this.labelMax.Text = "max";
            // 
            // buttonToImage
            // 
            this.buttonToImage.Location = new System.Drawing.Point(190, 184);
            this.buttonToImage.Name = "buttonToImage";
            this.buttonToImage.Size = new System.Drawing.Size(80, 24);
            this.buttonToImage.TabIndex = 9;
            this.buttonToImage.Text = "To Image";
            this.buttonToImage.UseVisualStyleBackColor = true;
            this.buttonToImage.Click += new System.EventHandler(this.buttonToImage_Click);
            // 
            // FormHistogram
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(456, 228);
            this.Controls.Add(this.buttonToImage);
            this.Controls.Add(this.labelMaxVal);
            this.Controls.Add(this.labelMax);
            this.Controls.Add(this.labelMinVal);
            this.Controls.Add(this.labelMin);
            this.Controls.Add(this.elementHost1);
            this.Controls.Add(this.panelChannel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormHistogram";
            this.Text = "Histogram";
            this.Shown += new System.EventHandler(this.FormHistogram_Shown);
            this.panelChannel.ResumeLayout(false);
            this.panelChannel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelChannel;
        private System.Windows.Forms.ComboBox comboBoxChannels;
        private System.Windows.Forms.Panel panelChannel;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.Label labelMin;
        private System.Windows.Forms.Label labelMinVal;
        private System.Windows.Forms.Label labelMaxVal;
        private System.Windows.Forms.Label labelMax;
        private System.Windows.Forms.Button buttonToImage;
        private ImageUI.WpfControls.HistogramViewer histogramViewer1;
    }
}
