using System.Windows.Forms;

namespace TubeControls
{
	partial class nqTextKeyboard
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.butESC = new System.Windows.Forms.Button();
			this.tbxTextDisplay = new System.Windows.Forms.TextBox();
			this.butOK = new System.Windows.Forms.Button();
			this.butLetDel = new System.Windows.Forms.Button();
			this.nqKeyButton10 = new nqKeyButton();
			this.nqKeyButton19 = new nqKeyButton();
			this.nqKeyButton9 = new nqKeyButton();
			this.nqKeyButton18 = new nqKeyButton();
			this.nqKeyButton8 = new nqKeyButton();
			this.nqKeyButton27 = new nqKeyButton();
			this.nqKeyButton26 = new nqKeyButton();
			this.nqKeyButton17 = new nqKeyButton();
			this.nqKeyButton7 = new nqKeyButton();
			this.nqKeyButton25 = new nqKeyButton();
			this.nqKeyButton16 = new nqKeyButton();
			this.nqKeyButton6 = new nqKeyButton();
			this.nqKeyButton24 = new nqKeyButton();
			this.nqKeyButton15 = new nqKeyButton();
			this.nqKeyButton5 = new nqKeyButton();
			this.nqKeyButton23 = new nqKeyButton();
			this.nqKeyButton14 = new nqKeyButton();
			this.nqKeyButton4 = new nqKeyButton();
			this.nqKeyButton22 = new nqKeyButton();
			this.nqKeyButton13 = new nqKeyButton();
			this.nqKeyButton39 = new nqKeyButton();
			this.nqKeyButton36 = new nqKeyButton();
			this.nqKeyButton33 = new nqKeyButton();
			this.nqKeyButton30 = new nqKeyButton();
			this.nqKeyButton3 = new nqKeyButton();
			this.nqKeyButton21 = new nqKeyButton();
			this.nqKeyButton38 = new nqKeyButton();
			this.nqKeyButton35 = new nqKeyButton();
			this.nqKeyButton32 = new nqKeyButton();
			this.nqKeyButton29 = new nqKeyButton();
			this.nqKeyButton12 = new nqKeyButton();
			this.nqKeyButton2 = new nqKeyButton();
			this.nqKeyButton20 = new nqKeyButton();
			this.nqKeyButton37 = new nqKeyButton();
			this.nqKeyButton34 = new nqKeyButton();
			this.nqKeyButton31 = new nqKeyButton();
			this.nqKeyButton28 = new nqKeyButton();
			this.nqKeyButton11 = new nqKeyButton();
			this.nqKeyButton1 = new nqKeyButton();
			this.tbxHint = new System.Windows.Forms.TextBox();
			this.nqKeyButtonPercent = new nqKeyButton();
			this.nqKeyButtonColon = new nqKeyButton();
			this.nqKeyButtonBackslash = new nqKeyButton();
			this.SuspendLayout();
			//
			// butESC
			//
			this.butESC.BackColor = System.Drawing.Color.Transparent;
			this.butESC.Cursor = System.Windows.Forms.Cursors.Hand;
			this.butESC.FlatAppearance.BorderSize = 0;
			this.butESC.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.butESC.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.butESC.Image = global::TubeControls.Properties.Resources.butCancel;
			this.butESC.Location = new System.Drawing.Point(610, 105);
			this.butESC.Name = "butESC";
			this.butESC.Size = new System.Drawing.Size(71, 71);
			this.butESC.TabIndex = 76;
			this.butESC.UseVisualStyleBackColor = false;
			this.butESC.Click += new System.EventHandler(this.butESC_Click);
			//
			// tbxTextDisplay
			//
			this.tbxTextDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxTextDisplay.Location = new System.Drawing.Point(10, 10);
			this.tbxTextDisplay.Name = "tbxTextDisplay";
			this.tbxTextDisplay.Size = new System.Drawing.Size(507, 24);
			this.tbxTextDisplay.TabIndex = 68;
			this.tbxTextDisplay.TextChanged += new System.EventHandler(this.tbxTextDisplay_TextChanged);
			//
			// butOK
			//
			this.butOK.BackColor = System.Drawing.Color.Transparent;
			this.butOK.Cursor = System.Windows.Forms.Cursors.Hand;
			this.butOK.FlatAppearance.BorderSize = 0;
			this.butOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.butOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.butOK.Image = global::TubeControls.Properties.Resources.button_ok;
			this.butOK.Location = new System.Drawing.Point(610, 181);
			this.butOK.Name = "butOK";
			this.butOK.Size = new System.Drawing.Size(71, 71);
			this.butOK.TabIndex = 77;
			this.butOK.UseVisualStyleBackColor = false;
			this.butOK.Click += new System.EventHandler(this.butOK_Click);
			//
			// butLetDel
			//
			this.butLetDel.BackColor = System.Drawing.Color.Transparent;
			this.butLetDel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.butLetDel.FlatAppearance.BorderSize = 0;
			this.butLetDel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.butLetDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.butLetDel.Image = global::TubeControls.Properties.Resources.butLetDel;
			this.butLetDel.Location = new System.Drawing.Point(523, 9);
			this.butLetDel.Name = "butLetDel";
			this.butLetDel.Size = new System.Drawing.Size(41, 26);
			this.butLetDel.TabIndex = 69;
			this.butLetDel.UseVisualStyleBackColor = false;
			this.butLetDel.Click += new System.EventHandler(this.butLetDel_Click);
			//
			// nqKeyButton10
			//
			this.nqKeyButton10.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton10.Location = new System.Drawing.Point(536, 95);
			this.nqKeyButton10.Name = "nqKeyButton10";
			this.nqKeyButton10.TabIndex = 80;
			this.nqKeyButton10.Text = "P";
			this.nqKeyButton10.UseVisualStyleBackColor = true;
			this.nqKeyButton10.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton19
			//
			this.nqKeyButton19.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton19.Location = new System.Drawing.Point(499, 150);
			this.nqKeyButton19.Name = "nqKeyButton19";
			this.nqKeyButton19.TabIndex = 80;
			this.nqKeyButton19.Text = "L";
			this.nqKeyButton19.UseVisualStyleBackColor = true;
			this.nqKeyButton19.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton9
			//
			this.nqKeyButton9.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton9.Location = new System.Drawing.Point(481, 95);
			this.nqKeyButton9.Name = "nqKeyButton9";
			this.nqKeyButton9.TabIndex = 80;
			this.nqKeyButton9.Text = "O";
			this.nqKeyButton9.UseVisualStyleBackColor = true;
			this.nqKeyButton9.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton18
			//
			this.nqKeyButton18.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton18.Location = new System.Drawing.Point(444, 150);
			this.nqKeyButton18.Name = "nqKeyButton18";
			this.nqKeyButton18.TabIndex = 80;
			this.nqKeyButton18.Text = "K";
			this.nqKeyButton18.UseVisualStyleBackColor = true;
			this.nqKeyButton18.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton8
			//
			this.nqKeyButton8.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton8.Location = new System.Drawing.Point(426, 95);
			this.nqKeyButton8.Name = "nqKeyButton8";
			this.nqKeyButton8.TabIndex = 80;
			this.nqKeyButton8.Text = "I";
			this.nqKeyButton8.UseVisualStyleBackColor = true;
			this.nqKeyButton8.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton27
			//
			this.nqKeyButton27.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton27.Location = new System.Drawing.Point(517, 205);
			this.nqKeyButton27.Name = "nqKeyButton27";
			this.nqKeyButton27.TabIndex = 80;
			this.nqKeyButton27.Text = "_";
			this.nqKeyButton27.UseVisualStyleBackColor = true;
			this.nqKeyButton27.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton26
			//
			this.nqKeyButton26.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton26.Location = new System.Drawing.Point(407, 205);
			this.nqKeyButton26.Name = "nqKeyButton26";
			this.nqKeyButton26.TabIndex = 80;
			this.nqKeyButton26.Text = "M";
			this.nqKeyButton26.UseVisualStyleBackColor = true;
			this.nqKeyButton26.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton17
			//
			this.nqKeyButton17.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton17.Location = new System.Drawing.Point(389, 150);
			this.nqKeyButton17.Name = "nqKeyButton17";
			this.nqKeyButton17.TabIndex = 80;
			this.nqKeyButton17.Text = "J";
			this.nqKeyButton17.UseVisualStyleBackColor = true;
			this.nqKeyButton17.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton7
			//
			this.nqKeyButton7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton7.Location = new System.Drawing.Point(371, 95);
			this.nqKeyButton7.Name = "nqKeyButton7";
			this.nqKeyButton7.TabIndex = 80;
			this.nqKeyButton7.Text = "U";
			this.nqKeyButton7.UseVisualStyleBackColor = true;
			this.nqKeyButton7.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton25
			//
			this.nqKeyButton25.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton25.Location = new System.Drawing.Point(352, 205);
			this.nqKeyButton25.Name = "nqKeyButton25";
			this.nqKeyButton25.TabIndex = 80;
			this.nqKeyButton25.Text = "N";
			this.nqKeyButton25.UseVisualStyleBackColor = true;
			this.nqKeyButton25.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton16
			//
			this.nqKeyButton16.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton16.Location = new System.Drawing.Point(334, 150);
			this.nqKeyButton16.Name = "nqKeyButton16";
			this.nqKeyButton16.TabIndex = 80;
			this.nqKeyButton16.Text = "H";
			this.nqKeyButton16.UseVisualStyleBackColor = true;
			this.nqKeyButton16.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton6
			//
			this.nqKeyButton6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton6.Location = new System.Drawing.Point(316, 95);
			this.nqKeyButton6.Name = "nqKeyButton6";
			this.nqKeyButton6.TabIndex = 80;
			this.nqKeyButton6.Text = "Y";
			this.nqKeyButton6.UseVisualStyleBackColor = true;
			this.nqKeyButton6.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton24
			//
			this.nqKeyButton24.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton24.Location = new System.Drawing.Point(297, 205);
			this.nqKeyButton24.Name = "nqKeyButton24";
			this.nqKeyButton24.TabIndex = 80;
			this.nqKeyButton24.Text = "B";
			this.nqKeyButton24.UseVisualStyleBackColor = true;
			this.nqKeyButton24.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton15
			//
			this.nqKeyButton15.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton15.Location = new System.Drawing.Point(279, 150);
			this.nqKeyButton15.Name = "nqKeyButton15";
			this.nqKeyButton15.TabIndex = 80;
			this.nqKeyButton15.Text = "G";
			this.nqKeyButton15.UseVisualStyleBackColor = true;
			this.nqKeyButton15.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton5
			//
			this.nqKeyButton5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton5.Location = new System.Drawing.Point(261, 95);
			this.nqKeyButton5.Name = "nqKeyButton5";
			this.nqKeyButton5.TabIndex = 80;
			this.nqKeyButton5.Text = "T";
			this.nqKeyButton5.UseVisualStyleBackColor = true;
			this.nqKeyButton5.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton23
			//
			this.nqKeyButton23.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton23.Location = new System.Drawing.Point(242, 205);
			this.nqKeyButton23.Name = "nqKeyButton23";
			this.nqKeyButton23.TabIndex = 80;
			this.nqKeyButton23.Text = "V";
			this.nqKeyButton23.UseVisualStyleBackColor = true;
			this.nqKeyButton23.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton14
			//
			this.nqKeyButton14.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton14.Location = new System.Drawing.Point(224, 150);
			this.nqKeyButton14.Name = "nqKeyButton14";
			this.nqKeyButton14.TabIndex = 80;
			this.nqKeyButton14.Text = "F";
			this.nqKeyButton14.UseVisualStyleBackColor = true;
			this.nqKeyButton14.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton4
			//
			this.nqKeyButton4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton4.Location = new System.Drawing.Point(206, 95);
			this.nqKeyButton4.Name = "nqKeyButton4";
			this.nqKeyButton4.TabIndex = 80;
			this.nqKeyButton4.Text = "R";
			this.nqKeyButton4.UseVisualStyleBackColor = true;
			this.nqKeyButton4.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton22
			//
			this.nqKeyButton22.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton22.Location = new System.Drawing.Point(187, 205);
			this.nqKeyButton22.Name = "nqKeyButton22";
			this.nqKeyButton22.TabIndex = 80;
			this.nqKeyButton22.Text = "C";
			this.nqKeyButton22.UseVisualStyleBackColor = true;
			this.nqKeyButton22.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton13
			//
			this.nqKeyButton13.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton13.Location = new System.Drawing.Point(169, 150);
			this.nqKeyButton13.Name = "nqKeyButton13";
			this.nqKeyButton13.TabIndex = 80;
			this.nqKeyButton13.Text = "D";
			this.nqKeyButton13.UseVisualStyleBackColor = true;
			this.nqKeyButton13.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton39
			//
			this.nqKeyButton39.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton39.Location = new System.Drawing.Point(462, 205);
			this.nqKeyButton39.Name = "nqKeyButton39";
			this.nqKeyButton39.TabIndex = 80;
			this.nqKeyButton39.Text = "-";
			this.nqKeyButton39.UseVisualStyleBackColor = true;
			this.nqKeyButton39.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton36
			//
			this.nqKeyButton36.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton36.Location = new System.Drawing.Point(452, 40);
			this.nqKeyButton36.Name = "nqKeyButton36";
			this.nqKeyButton36.TabIndex = 80;
			this.nqKeyButton36.Text = "9";
			this.nqKeyButton36.UseVisualStyleBackColor = true;
			this.nqKeyButton36.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton33
			//
			this.nqKeyButton33.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton33.Location = new System.Drawing.Point(287, 40);
			this.nqKeyButton33.Name = "nqKeyButton33";
			this.nqKeyButton33.TabIndex = 80;
			this.nqKeyButton33.Text = "6";
			this.nqKeyButton33.UseVisualStyleBackColor = true;
			this.nqKeyButton33.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton30
			//
			this.nqKeyButton30.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton30.Location = new System.Drawing.Point(122, 40);
			this.nqKeyButton30.Name = "nqKeyButton30";
			this.nqKeyButton30.TabIndex = 80;
			this.nqKeyButton30.Text = "3";
			this.nqKeyButton30.UseVisualStyleBackColor = true;
			this.nqKeyButton30.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton3
			//
			this.nqKeyButton3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton3.Location = new System.Drawing.Point(151, 95);
			this.nqKeyButton3.Name = "nqKeyButton3";
			this.nqKeyButton3.TabIndex = 80;
			this.nqKeyButton3.Text = "E";
			this.nqKeyButton3.UseVisualStyleBackColor = true;
			this.nqKeyButton3.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton21
			//
			this.nqKeyButton21.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton21.Location = new System.Drawing.Point(132, 205);
			this.nqKeyButton21.Name = "nqKeyButton21";
			this.nqKeyButton21.TabIndex = 80;
			this.nqKeyButton21.Text = "X";
			this.nqKeyButton21.UseVisualStyleBackColor = true;
			this.nqKeyButton21.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton38
			//
			this.nqKeyButton38.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton38.Location = new System.Drawing.Point(562, 40);
			this.nqKeyButton38.Name = "nqKeyButton38";
			this.nqKeyButton38.TabIndex = 80;
			this.nqKeyButton38.Text = ".";
			this.nqKeyButton38.UseVisualStyleBackColor = true;
			this.nqKeyButton38.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton35
			//
			this.nqKeyButton35.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton35.Location = new System.Drawing.Point(397, 40);
			this.nqKeyButton35.Name = "nqKeyButton35";
			this.nqKeyButton35.TabIndex = 80;
			this.nqKeyButton35.Text = "8";
			this.nqKeyButton35.UseVisualStyleBackColor = true;
			this.nqKeyButton35.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton32
			//
			this.nqKeyButton32.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton32.Location = new System.Drawing.Point(232, 40);
			this.nqKeyButton32.Name = "nqKeyButton32";
			this.nqKeyButton32.TabIndex = 80;
			this.nqKeyButton32.Text = "5";
			this.nqKeyButton32.UseVisualStyleBackColor = true;
			this.nqKeyButton32.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton29
			//
			this.nqKeyButton29.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton29.Location = new System.Drawing.Point(67, 40);
			this.nqKeyButton29.Name = "nqKeyButton29";
			this.nqKeyButton29.TabIndex = 80;
			this.nqKeyButton29.Text = "2";
			this.nqKeyButton29.UseVisualStyleBackColor = true;
			this.nqKeyButton29.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton12
			//
			this.nqKeyButton12.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton12.Location = new System.Drawing.Point(114, 150);
			this.nqKeyButton12.Name = "nqKeyButton12";
			this.nqKeyButton12.TabIndex = 80;
			this.nqKeyButton12.Text = "S";
			this.nqKeyButton12.UseVisualStyleBackColor = true;
			this.nqKeyButton12.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton2
			//
			this.nqKeyButton2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton2.Location = new System.Drawing.Point(96, 95);
			this.nqKeyButton2.Name = "nqKeyButton2";
			this.nqKeyButton2.TabIndex = 80;
			this.nqKeyButton2.Text = "W";
			this.nqKeyButton2.UseVisualStyleBackColor = true;
			this.nqKeyButton2.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton20
			//
			this.nqKeyButton20.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton20.Location = new System.Drawing.Point(77, 205);
			this.nqKeyButton20.Name = "nqKeyButton20";
			this.nqKeyButton20.TabIndex = 79;
			this.nqKeyButton20.Text = "Z";
			this.nqKeyButton20.UseVisualStyleBackColor = true;
			this.nqKeyButton20.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton37
			//
			this.nqKeyButton37.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton37.Location = new System.Drawing.Point(507, 40);
			this.nqKeyButton37.Name = "nqKeyButton37";
			this.nqKeyButton37.TabIndex = 79;
			this.nqKeyButton37.Text = "0";
			this.nqKeyButton37.UseVisualStyleBackColor = true;
			this.nqKeyButton37.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton34
			//
			this.nqKeyButton34.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton34.Location = new System.Drawing.Point(342, 40);
			this.nqKeyButton34.Name = "nqKeyButton34";
			this.nqKeyButton34.TabIndex = 79;
			this.nqKeyButton34.Text = "7";
			this.nqKeyButton34.UseVisualStyleBackColor = true;
			this.nqKeyButton34.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton31
			//
			this.nqKeyButton31.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton31.Location = new System.Drawing.Point(177, 40);
			this.nqKeyButton31.Name = "nqKeyButton31";
			this.nqKeyButton31.TabIndex = 79;
			this.nqKeyButton31.Text = "4";
			this.nqKeyButton31.UseVisualStyleBackColor = true;
			this.nqKeyButton31.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton28
			//
			this.nqKeyButton28.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton28.Location = new System.Drawing.Point(12, 40);
			this.nqKeyButton28.Name = "nqKeyButton28";
			this.nqKeyButton28.TabIndex = 79;
			this.nqKeyButton28.Text = "1";
			this.nqKeyButton28.UseVisualStyleBackColor = true;
			this.nqKeyButton28.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton11
			//
			this.nqKeyButton11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton11.Location = new System.Drawing.Point(59, 150);
			this.nqKeyButton11.Name = "nqKeyButton11";
			this.nqKeyButton11.TabIndex = 79;
			this.nqKeyButton11.Text = "A";
			this.nqKeyButton11.UseVisualStyleBackColor = true;
			this.nqKeyButton11.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButton1
			//
			this.nqKeyButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButton1.Location = new System.Drawing.Point(41, 95);
			this.nqKeyButton1.Name = "nqKeyButton1";
			this.nqKeyButton1.TabIndex = 79;
			this.nqKeyButton1.Text = "Q";
			this.nqKeyButton1.UseVisualStyleBackColor = true;
			this.nqKeyButton1.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// tbxHint
			//
			this.tbxHint.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxHint.Location = new System.Drawing.Point(10, 10);
			this.tbxHint.Name = "tbxHint";
			this.tbxHint.Size = new System.Drawing.Size(115, 24);
			this.tbxHint.TabIndex = 68;
			this.tbxHint.Text = "HINT:";
			this.tbxHint.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbxHint.Visible = false;
			//
			// nqKeyButtonPercent
			//
			this.nqKeyButtonPercent.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButtonPercent.Location = new System.Drawing.Point(22, 205);
			this.nqKeyButtonPercent.Name = "nqKeyButtonPercent";
			this.nqKeyButtonPercent.TabIndex = 81;
			this.nqKeyButtonPercent.Text = "%";
			this.nqKeyButtonPercent.UseVisualStyleBackColor = true;
			this.nqKeyButtonPercent.Visible = false;
			this.nqKeyButtonPercent.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButtonColon
			//
			this.nqKeyButtonColon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButtonColon.Location = new System.Drawing.Point(616, 40);
			this.nqKeyButtonColon.Name = "nqKeyButtonColon";
			this.nqKeyButtonColon.TabIndex = 82;
			this.nqKeyButtonColon.Text = ":";
			this.nqKeyButtonColon.UseVisualStyleBackColor = true;
			this.nqKeyButtonColon.Visible = false;
			this.nqKeyButtonColon.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqKeyButtonBackslash
			//
			this.nqKeyButtonBackslash.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.nqKeyButtonBackslash.Location = new System.Drawing.Point(554, 150);
			this.nqKeyButtonBackslash.Name = "nqKeyButtonBackslash";
			this.nqKeyButtonBackslash.TabIndex = 83;
			this.nqKeyButtonBackslash.Text = "\\";
			this.nqKeyButtonBackslash.UseVisualStyleBackColor = true;
			this.nqKeyButtonBackslash.Visible = false;
			this.nqKeyButtonBackslash.Click += new System.EventHandler(this.nqKeyButton_Click);
			//
			// nqTextKeyboard
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(215)))), ((int)(((byte)(222)))), ((int)(((byte)(227)))));
			this.ClientSize = new System.Drawing.Size(692, 297);
			this.Controls.Add(this.nqKeyButtonBackslash);
			this.Controls.Add(this.nqKeyButtonColon);
			this.Controls.Add(this.nqKeyButtonPercent);
			this.Controls.Add(this.nqKeyButton10);
			this.Controls.Add(this.nqKeyButton19);
			this.Controls.Add(this.nqKeyButton9);
			this.Controls.Add(this.nqKeyButton18);
			this.Controls.Add(this.nqKeyButton8);
			this.Controls.Add(this.nqKeyButton27);
			this.Controls.Add(this.nqKeyButton26);
			this.Controls.Add(this.nqKeyButton17);
			this.Controls.Add(this.nqKeyButton7);
			this.Controls.Add(this.nqKeyButton25);
			this.Controls.Add(this.nqKeyButton16);
			this.Controls.Add(this.nqKeyButton6);
			this.Controls.Add(this.nqKeyButton24);
			this.Controls.Add(this.nqKeyButton15);
			this.Controls.Add(this.nqKeyButton5);
			this.Controls.Add(this.nqKeyButton23);
			this.Controls.Add(this.nqKeyButton14);
			this.Controls.Add(this.nqKeyButton4);
			this.Controls.Add(this.nqKeyButton22);
			this.Controls.Add(this.nqKeyButton13);
			this.Controls.Add(this.nqKeyButton39);
			this.Controls.Add(this.nqKeyButton36);
			this.Controls.Add(this.nqKeyButton33);
			this.Controls.Add(this.nqKeyButton30);
			this.Controls.Add(this.nqKeyButton3);
			this.Controls.Add(this.nqKeyButton21);
			this.Controls.Add(this.nqKeyButton38);
			this.Controls.Add(this.nqKeyButton35);
			this.Controls.Add(this.nqKeyButton32);
			this.Controls.Add(this.nqKeyButton29);
			this.Controls.Add(this.nqKeyButton12);
			this.Controls.Add(this.nqKeyButton2);
			this.Controls.Add(this.nqKeyButton20);
			this.Controls.Add(this.nqKeyButton37);
			this.Controls.Add(this.nqKeyButton34);
			this.Controls.Add(this.nqKeyButton31);
			this.Controls.Add(this.nqKeyButton28);
			this.Controls.Add(this.nqKeyButton11);
			this.Controls.Add(this.nqKeyButton1);
			this.Controls.Add(this.tbxHint);
			this.Controls.Add(this.tbxTextDisplay);
			this.Controls.Add(this.butESC);
			this.Controls.Add(this.butOK);
			this.Controls.Add(this.butLetDel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "nqTextKeyboard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.nqTextKeyboard_Load);
			this.TextChanged += new System.EventHandler(this.nqTextKeyboard_TextChanged);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.ComponentModel.IContainer components = null;
		internal System.Windows.Forms.Button butESC;
		internal System.Windows.Forms.Button butOK;
		internal System.Windows.Forms.Button butLetDel;
		private System.Windows.Forms.TextBox tbxTextDisplay;
		private nqKeyButton nqKeyButton1;
		private nqKeyButton nqKeyButton2;
		private nqKeyButton nqKeyButton3;
		private nqKeyButton nqKeyButton4;
		private nqKeyButton nqKeyButton5;
		private nqKeyButton nqKeyButton6;
		private nqKeyButton nqKeyButton7;
		private nqKeyButton nqKeyButton8;
		private nqKeyButton nqKeyButton9;
		private nqKeyButton nqKeyButton10;
		private nqKeyButton nqKeyButton11;
		private nqKeyButton nqKeyButton12;
		private nqKeyButton nqKeyButton13;
		private nqKeyButton nqKeyButton14;
		private nqKeyButton nqKeyButton15;
		private nqKeyButton nqKeyButton16;
		private nqKeyButton nqKeyButton17;
		private nqKeyButton nqKeyButton18;
		private nqKeyButton nqKeyButton19;
		private nqKeyButton nqKeyButton20;
		private nqKeyButton nqKeyButton21;
		private nqKeyButton nqKeyButton22;
		private nqKeyButton nqKeyButton23; 
		private nqKeyButton nqKeyButton24; 
		private nqKeyButton nqKeyButton25; 
		private nqKeyButton nqKeyButton26; 
		private nqKeyButton nqKeyButton27; 
		private nqKeyButton nqKeyButton28; 
		private nqKeyButton nqKeyButton29; 
		private nqKeyButton nqKeyButton30; 
		private nqKeyButton nqKeyButton31; 
		private nqKeyButton nqKeyButton32; 
		private nqKeyButton nqKeyButton33; 
		private nqKeyButton nqKeyButton34; 
		private nqKeyButton nqKeyButton35; 
		private nqKeyButton nqKeyButton36; 
		private nqKeyButton nqKeyButton37; 
		private nqKeyButton nqKeyButton38; 
		private nqKeyButton nqKeyButton39;
		public TextBox tbxHint;
		private nqKeyButton nqKeyButtonPercent;
		private nqKeyButton nqKeyButtonColon;
		private nqKeyButton nqKeyButtonBackslash;
	}
}
