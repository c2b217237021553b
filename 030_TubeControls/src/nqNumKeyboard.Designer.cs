namespace TubeControls
{
    partial class nqNumKeyboard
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
            this.butMinus = new System.Windows.Forms.Button();
            this.butESC = new System.Windows.Forms.Button();
            this.txbTextDisplay = new System.Windows.Forms.TextBox();
            this.butOK = new System.Windows.Forms.Button();
            this.butDecPoint = new System.Windows.Forms.Button();
            this.butLet0 = new System.Windows.Forms.Button();
            this.butLet9 = new System.Windows.Forms.Button();
            this.butLet8 = new System.Windows.Forms.Button();
            this.butLet7 = new System.Windows.Forms.Button();
            this.butLet6 = new System.Windows.Forms.Button();
            this.butLetDel = new System.Windows.Forms.Button();
            this.butLet5 = new System.Windows.Forms.Button();
            this.butLet4 = new System.Windows.Forms.Button();
            this.butLet3 = new System.Windows.Forms.Button();
            this.butLet2 = new System.Windows.Forms.Button();
            this.butLet1 = new System.Windows.Forms.Button();
            this.butDown = new nqKeyButtonSmall();
            this.butUp = new nqKeyButtonSmall();
            this.SuspendLayout();
            // 
            // butMinus
            // 
            this.butMinus.BackColor = System.Drawing.Color.Transparent;
            this.butMinus.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butMinus.FlatAppearance.BorderSize = 0;
            this.butMinus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butMinus.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butMinus.Image = global::TubeControls.Properties.Resources.but_minus;
            this.butMinus.Location = new System.Drawing.Point(110, 200);
            this.butMinus.Name = "butMinus";
            this.butMinus.Size = new System.Drawing.Size(41, 41);
            this.butMinus.TabIndex = 78;
            this.butMinus.UseVisualStyleBackColor = false;
            this.butMinus.Click += new System.EventHandler(this.butMinus_Click);
            // 
            // butESC
            // 
            this.butESC.BackColor = System.Drawing.Color.Transparent;
            this.butESC.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butESC.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butESC.FlatAppearance.BorderSize = 0;
            this.butESC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butESC.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butESC.Image = global::TubeControls.Properties.Resources.butCancel;
            this.butESC.Location = new System.Drawing.Point(170, 94);
            this.butESC.Name = "butESC";
            this.butESC.Size = new System.Drawing.Size(71, 71);
            this.butESC.TabIndex = 76;
            this.butESC.UseVisualStyleBackColor = false;
            this.butESC.Click += new System.EventHandler(this.butESC_Click);
            // 
            // txbTextDisplay
            // 
            this.txbTextDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txbTextDisplay.HideSelection = false;
            this.txbTextDisplay.Location = new System.Drawing.Point(10, 10);
            this.txbTextDisplay.Name = "txbTextDisplay";
            this.txbTextDisplay.Size = new System.Drawing.Size(140, 24);
            this.txbTextDisplay.TabIndex = 68;
            this.txbTextDisplay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // butOK
            // 
            this.butOK.BackColor = System.Drawing.Color.Transparent;
            this.butOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.FlatAppearance.BorderSize = 0;
            this.butOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butOK.Image = global::TubeControls.Properties.Resources.button_ok;
            this.butOK.Location = new System.Drawing.Point(170, 170);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(71, 71);
            this.butOK.TabIndex = 77;
            this.butOK.UseVisualStyleBackColor = false;
            this.butOK.MouseClick += new System.Windows.Forms.MouseEventHandler(this.butOK_MouseClick);
            // 
            // butDecPoint
            // 
            this.butDecPoint.BackColor = System.Drawing.Color.Transparent;
            this.butDecPoint.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butDecPoint.FlatAppearance.BorderSize = 0;
            this.butDecPoint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butDecPoint.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butDecPoint.Image = global::TubeControls.Properties.Resources.butLetPoint;
            this.butDecPoint.Location = new System.Drawing.Point(60, 200);
            this.butDecPoint.Name = "butDecPoint";
            this.butDecPoint.Size = new System.Drawing.Size(41, 41);
            this.butDecPoint.TabIndex = 75;
            this.butDecPoint.UseVisualStyleBackColor = false;
            this.butDecPoint.Click += new System.EventHandler(this.butDecPoint_Click);
            // 
            // butLet0
            // 
            this.butLet0.BackColor = System.Drawing.Color.Transparent;
            this.butLet0.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet0.FlatAppearance.BorderSize = 0;
            this.butLet0.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet0.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet0.Image = global::TubeControls.Properties.Resources.but0;
            this.butLet0.Location = new System.Drawing.Point(10, 200);
            this.butLet0.Name = "butLet0";
            this.butLet0.Size = new System.Drawing.Size(41, 41);
            this.butLet0.TabIndex = 74;
            this.butLet0.UseVisualStyleBackColor = false;
            this.butLet0.Click += new System.EventHandler(this.butLet0_Click);
            // 
            // butLet9
            // 
            this.butLet9.BackColor = System.Drawing.Color.Transparent;
            this.butLet9.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet9.FlatAppearance.BorderSize = 0;
            this.butLet9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet9.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet9.Image = global::TubeControls.Properties.Resources.but9;
            this.butLet9.Location = new System.Drawing.Point(110, 150);
            this.butLet9.Name = "butLet9";
            this.butLet9.Size = new System.Drawing.Size(41, 41);
            this.butLet9.TabIndex = 73;
            this.butLet9.UseVisualStyleBackColor = false;
            this.butLet9.Click += new System.EventHandler(this.butLet9_Click);
            // 
            // butLet8
            // 
            this.butLet8.BackColor = System.Drawing.Color.Transparent;
            this.butLet8.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet8.FlatAppearance.BorderSize = 0;
            this.butLet8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet8.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet8.Image = global::TubeControls.Properties.Resources.but8;
            this.butLet8.Location = new System.Drawing.Point(60, 150);
            this.butLet8.Name = "butLet8";
            this.butLet8.Size = new System.Drawing.Size(41, 41);
            this.butLet8.TabIndex = 72;
            this.butLet8.UseVisualStyleBackColor = false;
            this.butLet8.Click += new System.EventHandler(this.butLet8_Click);
            // 
            // butLet7
            // 
            this.butLet7.BackColor = System.Drawing.Color.Transparent;
            this.butLet7.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet7.FlatAppearance.BorderSize = 0;
            this.butLet7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet7.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet7.Image = global::TubeControls.Properties.Resources.but7;
            this.butLet7.Location = new System.Drawing.Point(10, 150);
            this.butLet7.Name = "butLet7";
            this.butLet7.Size = new System.Drawing.Size(41, 41);
            this.butLet7.TabIndex = 71;
            this.butLet7.UseVisualStyleBackColor = false;
            this.butLet7.Click += new System.EventHandler(this.butLet7_Click);
            // 
            // butLet6
            // 
            this.butLet6.BackColor = System.Drawing.Color.Transparent;
            this.butLet6.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet6.FlatAppearance.BorderSize = 0;
            this.butLet6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet6.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet6.Image = global::TubeControls.Properties.Resources.but6;
            this.butLet6.Location = new System.Drawing.Point(110, 100);
            this.butLet6.Name = "butLet6";
            this.butLet6.Size = new System.Drawing.Size(41, 41);
            this.butLet6.TabIndex = 70;
            this.butLet6.UseVisualStyleBackColor = false;
            this.butLet6.Click += new System.EventHandler(this.butLet6_Click);
            // 
            // butLetDel
            // 
            this.butLetDel.BackColor = System.Drawing.Color.Transparent;
            this.butLetDel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLetDel.FlatAppearance.BorderSize = 0;
            this.butLetDel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLetDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLetDel.Image = global::TubeControls.Properties.Resources.butLetDel;
            this.butLetDel.Location = new System.Drawing.Point(170, 10);
            this.butLetDel.Name = "butLetDel";
            this.butLetDel.Size = new System.Drawing.Size(41, 26);
            this.butLetDel.TabIndex = 69;
            this.butLetDel.UseVisualStyleBackColor = false;
            this.butLetDel.Click += new System.EventHandler(this.butLetDel_Click);
            // 
            // butLet5
            // 
            this.butLet5.BackColor = System.Drawing.Color.Transparent;
            this.butLet5.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet5.FlatAppearance.BorderSize = 0;
            this.butLet5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet5.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet5.Image = global::TubeControls.Properties.Resources.but5;
            this.butLet5.Location = new System.Drawing.Point(60, 100);
            this.butLet5.Name = "butLet5";
            this.butLet5.Size = new System.Drawing.Size(41, 41);
            this.butLet5.TabIndex = 67;
            this.butLet5.UseVisualStyleBackColor = false;
            this.butLet5.Click += new System.EventHandler(this.butLet5_Click);
            // 
            // butLet4
            // 
            this.butLet4.BackColor = System.Drawing.Color.Transparent;
            this.butLet4.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet4.FlatAppearance.BorderSize = 0;
            this.butLet4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet4.Image = global::TubeControls.Properties.Resources.but4;
            this.butLet4.Location = new System.Drawing.Point(10, 100);
            this.butLet4.Name = "butLet4";
            this.butLet4.Size = new System.Drawing.Size(41, 41);
            this.butLet4.TabIndex = 66;
            this.butLet4.UseVisualStyleBackColor = false;
            this.butLet4.Click += new System.EventHandler(this.butLet4_Click);
            // 
            // butLet3
            // 
            this.butLet3.BackColor = System.Drawing.Color.Transparent;
            this.butLet3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet3.FlatAppearance.BorderSize = 0;
            this.butLet3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet3.Image = global::TubeControls.Properties.Resources.but3;
            this.butLet3.Location = new System.Drawing.Point(110, 50);
            this.butLet3.Name = "butLet3";
            this.butLet3.Size = new System.Drawing.Size(41, 41);
            this.butLet3.TabIndex = 65;
            this.butLet3.UseVisualStyleBackColor = false;
            this.butLet3.Click += new System.EventHandler(this.butLet3_Click);
            // 
            // butLet2
            // 
            this.butLet2.BackColor = System.Drawing.Color.Transparent;
            this.butLet2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet2.FlatAppearance.BorderSize = 0;
            this.butLet2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet2.Image = global::TubeControls.Properties.Resources.but2;
            this.butLet2.Location = new System.Drawing.Point(60, 50);
            this.butLet2.Name = "butLet2";
            this.butLet2.Size = new System.Drawing.Size(41, 41);
            this.butLet2.TabIndex = 64;
            this.butLet2.UseVisualStyleBackColor = false;
            this.butLet2.Click += new System.EventHandler(this.butLet2_Click);
            // 
            // butLet1
            // 
            this.butLet1.BackColor = System.Drawing.Color.Transparent;
            this.butLet1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.butLet1.FlatAppearance.BorderSize = 0;
            this.butLet1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.butLet1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butLet1.Image = global::TubeControls.Properties.Resources.but1;
            this.butLet1.Location = new System.Drawing.Point(10, 50);
            this.butLet1.Name = "butLet1";
            this.butLet1.Size = new System.Drawing.Size(41, 41);
            this.butLet1.TabIndex = 63;
            this.butLet1.UseVisualStyleBackColor = false;
            this.butLet1.Click += new System.EventHandler(this.butLet1_Click);
            // 
            // butDown
            // 
            this.butDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.butDown.Location = new System.Drawing.Point(204, 51);
            this.butDown.Name = "butDown";
            this.butDown.TabIndex = 79;
            this.butDown.Text = "▼";
            this.butDown.UseVisualStyleBackColor = true;
            this.butDown.Click += new System.EventHandler(this.butDown_Click);
            // 
            // butUp
            // 
            this.butUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.butUp.Location = new System.Drawing.Point(158, 51);
            this.butUp.Name = "butUp";
            this.butUp.TabIndex = 79;
            this.butUp.Text = "▲";
            this.butUp.UseVisualStyleBackColor = true;
            this.butUp.Click += new System.EventHandler(this.butUp_Click);
            // 
            // nqNumKeyboard
            // 
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(222)))), ((int)(((byte)(227)))));
            this.CancelButton = this.butESC;
            this.ClientSize = new System.Drawing.Size(255, 255);
            this.Controls.Add(this.butDown);
            this.Controls.Add(this.butUp);
            this.Controls.Add(this.txbTextDisplay);
            this.Controls.Add(this.butMinus);
            this.Controls.Add(this.butESC);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.butDecPoint);
            this.Controls.Add(this.butLet0);
            this.Controls.Add(this.butLet9);
            this.Controls.Add(this.butLet8);
            this.Controls.Add(this.butLet7);
            this.Controls.Add(this.butLet6);
            this.Controls.Add(this.butLetDel);
            this.Controls.Add(this.butLet5);
            this.Controls.Add(this.butLet4);
            this.Controls.Add(this.butLet3);
            this.Controls.Add(this.butLet2);
            this.Controls.Add(this.butLet1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "nqNumKeyboard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NumKeyboard";
            this.TopMost = true;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.nqNumKeyboard_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.nqNumKeyboard_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.nqNumKeyboard_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.Button butMinus;
        internal System.Windows.Forms.Button butESC;
        internal System.Windows.Forms.Button butOK;
        internal System.Windows.Forms.Button butDecPoint;
        internal System.Windows.Forms.Button butLet0;
        internal System.Windows.Forms.Button butLet9;
        internal System.Windows.Forms.Button butLet8;
        internal System.Windows.Forms.Button butLet7;
        internal System.Windows.Forms.Button butLet6;
        internal System.Windows.Forms.Button butLetDel;
        internal System.Windows.Forms.Button butLet5;
        internal System.Windows.Forms.Button butLet4;
        internal System.Windows.Forms.Button butLet3;
        internal System.Windows.Forms.Button butLet2;
        internal System.Windows.Forms.Button butLet1;
        /// <summary>
        /// Display AKA textbox
        /// </summary>
        public System.Windows.Forms.TextBox txbTextDisplay;
        private nqKeyButtonSmall butUp;
        private nqKeyButtonSmall butDown;
    }
}
