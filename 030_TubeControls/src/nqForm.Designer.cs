using System;
using System.Windows.Forms;

namespace TubeControls
{
    partial class nqForm
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Button btnOkClose;
        public System.Windows.Forms.Button btnCancelClose;



        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOkClose = new System.Windows.Forms.Button();
            this.btnCancelClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnOkClose
            // 
            this.btnOkClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOkClose.FlatAppearance.BorderSize = 0;
            this.btnOkClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOkClose.Image = global::TubeControls.Properties.Resources.button_ok;
            this.btnOkClose.Location = new System.Drawing.Point(185, 165);
            this.btnOkClose.Name = "btnOkClose";
            this.btnOkClose.Size = new System.Drawing.Size(71, 71);
            this.btnOkClose.TabIndex = 71;
            this.btnOkClose.UseVisualStyleBackColor = true;
            this.btnOkClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCancelClose
            // 
            this.btnCancelClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancelClose.FlatAppearance.BorderSize = 0;
            this.btnCancelClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancelClose.Image = global::TubeControls.Properties.Resources.butCancel;
            this.btnCancelClose.Location = new System.Drawing.Point(109, 165);
            this.btnCancelClose.Name = "btnCancelClose";
            this.btnCancelClose.Size = new System.Drawing.Size(71, 71);
            this.btnCancelClose.TabIndex = 71;
            this.btnCancelClose.UseVisualStyleBackColor = true;
            this.btnCancelClose.Visible = false;
            this.btnCancelClose.Click += new System.EventHandler(this.btnCancelClose_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.btnCancelClose);
            this.Controls.Add(this.btnOkClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "nqForm";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
