/*
 * Dialog that asks whether to upgrade incompatible settings. After designer initialisation it
 * fills its texts from a CompatibilityInfo. The upgrade button returns OK and cancel returns
 * Cancel, which CompatibilityUpdate maps to Required or Rejected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;

namespace TubeUpdate
{
	internal class IncompatibleForm : Form
	{
		private IContainer components;
		private Label labelIncompatibility;
		private Button buttonUpgrade;
		private Label labelBackup;
		private Button buttonCancel;
		private Label labelVersion;

		internal IncompatibleForm(CompatibilityInfo info)
		{
			InitializeComponent();

			SetInfoTexts(info);
		}

		private void SetInfoTexts(CompatibilityInfo info)
		{
			// The resource-supplied title is a format string: {0} receives the settings version
			// and {1} the running TubeScan version.
			string text = this.Text;
			text = string.Format(text, info.VersionCurrent, nqTubeScanVersion.TubeScanVersion);
			this.Text = text;

			// Loading a job and checking the current settings show different messages, and only
			// the first relabels the cancel button.
			if (info.LoadingArticle)
			{
				labelIncompatibility.Text = TubeResources.UserMessages.SETTINGS_LOADED_INCOMPATIBLE;
				buttonCancel.Text = "CANCEL - RETURN TO TUBESCAN";
			}
			else
			{
				labelIncompatibility.Text = TubeResources.UserMessages.SETTINGS_CURRENT_INCOMPATIBLE;
			}
			labelVersion.Text = string.Format(TubeResources.UserMessages.SETTINGS_UPDATE_VERSION, info.VersionCurrent, nqTubeScanVersion.TubeScanVersion);
			labelBackup.Text = TubeResources.UserMessages.SETTINGS_UPDATE_BACKUP;
		}

		private void TubeUpdateForm_Shown( object sender, EventArgs e )
		{
			// Runs on first display, after SetInfoTexts has formatted the title, and appends the
			// config directory in brackets.
			this.Text = this.Text + string.Format("     [{0}]", Directories.PathConfig);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(IncompatibleForm));
			this.labelIncompatibility = new Label();
			this.buttonUpgrade = new Button();
			this.labelBackup = new Label();
			this.buttonCancel = new Button();
			this.labelVersion = new Label();
			this.SuspendLayout();
			// 
			// labelIncompatibility
			// 
			resources.ApplyResources(this.labelIncompatibility, "labelIncompatibility");
			this.labelIncompatibility.Name = "labelIncompatibility";
			// 
			// buttonUpgrade
			// 
			resources.ApplyResources(this.buttonUpgrade, "buttonUpgrade");
			this.buttonUpgrade.BackColor = SystemColors.Control;
			this.buttonUpgrade.DialogResult = DialogResult.OK;
			this.buttonUpgrade.Name = "buttonUpgrade";
			this.buttonUpgrade.UseVisualStyleBackColor = false;
			// 
			// labelBackup
			// 
			resources.ApplyResources(this.labelBackup, "labelBackup");
			this.labelBackup.ForeColor = Color.Firebrick;
			this.labelBackup.Name = "labelBackup";
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.BackColor = SystemColors.Control;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = false;
			// 
			// labelVersion
			// 
			resources.ApplyResources(this.labelVersion, "labelVersion");
			this.labelVersion.Name = "labelVersion";
			// 
			// IncompatibleForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelBackup);
			this.Controls.Add(this.buttonUpgrade);
			this.Controls.Add(this.labelIncompatibility);
			this.Name = "IncompatibleForm";
			this.Shown += new EventHandler(this.TubeUpdateForm_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
