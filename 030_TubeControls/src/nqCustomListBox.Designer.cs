using System.Windows.Forms;
using System.Drawing;

namespace TubeControls
{
    partial class nqCustomListBox
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TubeControls.nqVScrollBar vScrollBar;
        private TubeControls.nqTouchListBoxEx listBox;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Applikationsgenerierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBox = new TubeControls.nqTouchListBoxEx();
            this.vScrollBar = new TubeControls.nqVScrollBar();
            this.SuspendLayout();
            // 
            // listBox
            // 
            this.listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                | AnchorStyles.Left | AnchorStyles.Right;
            this.listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBox.FormattingEnabled = true;
            this.listBox.Location = new System.Drawing.Point(0, 0);
            this.listBox.Name = "listBox";
            this.listBox.SelectedIndexWithOffset = -1;
            this.listBox.Size = new System.Drawing.Size(102, 200);
            this.listBox.TabIndex = 2;
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
                | AnchorStyles.Right)));
            this.vScrollBar.Location = new System.Drawing.Point(101, -1);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(49, 202);
            this.vScrollBar.TabIndex = 1;
            // 
            // nqCustomListBox
            // 
            this.Controls.Add(this.listBox);
            this.Controls.Add(this.vScrollBar);
            this.Name = "nqCustomListBox";
            this.Size = new System.Drawing.Size(150, 200);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
