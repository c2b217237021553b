/*
 * Fills and reads back the main form's fields for a factory setup report. It loads the serials of
 * connected cameras and their stored FFC values into text boxes numbered by camera. It gathers
 * form fields into dictionaries keyed by label caption, which SaveReport hands to
 * TS_CalibrationReport. It also runs a checklist that highlights empty editable fields. The
 * dictionary builders read only the current text of controls, so a report holds whatever was last
 * typed or loaded. btnFinalize_Click runs the closing sequence: network check, stop the service,
 * cleanup, SaveProject, SaveReport, and the backup only when both saves succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using mv.impact.acquire;
using Brilato.Licensing;
using TubeContracts.Enums.Extensions;

namespace TS_Factory_Settings
{
	public partial class frmMainForm : Form
	{
		
		/// <summary>
		/// Makes two passes over the same serial list. The first writes each serial and camera
		/// model into controls named by a 1-based index, so the second serial (i = 1) goes to
		/// "tbCamera2SN" and "tbCamModelCam2". The second pass fills the Normal and
		/// ReflectiveBright FFC values for the same index. Controls are looked up by name string,
		/// so renaming a designer control changes which field receives the value.
		/// </summary>
		private void LoadFFCData()
		{
			//Load cameras first
			List<string> camsSN = TS_Cameras.GetSN_AllMatrixVisionCamerasConnected();

			TextBox tbCamSN, tbModel;
			// cams always holds i + 1. After the first loop it equals the number of serials, and
			// it stays 0 when no camera is found.
			int cams = 0;

			for(int i = 0; i < camsSN.Count; i++)
			{
				cams = i + 1;
				tbCamSN = Methods_WinHandle.GetControlByName("tbCamera" + cams.ToString() + "SN", this) as TextBox;

				// A serial box that is not found by name is skipped, and the camera count and FFC
				// passes still run.
				if(tbCamSN != null)
				{
					tbCamSN.Text = camsSN[i];			
				}

				tbModel = Methods_WinHandle.GetControlByName("tbCamModelCam" + cams.ToString(), this) as TextBox;
				// The model is written only when the lookup returns a non-empty string, so
				// otherwise the box keeps its earlier text.
				if(_Methods.GetCameraModel(camsSN[i]) != "")
				{
					tbModel.Text = _Methods.GetCameraModel(camsSN[i]);
				}
			}

			// With three serials, cams ends at 3 and the camera count box shows "3".
			cbCameraCount.Text = cams.ToString();

			for(int i = 0; i < camsSN.Count; i++)
			{
				cams = i + 1;

				#region NOrmal FFC Data

				// An empty path means no Normal data was found for this serial. The gain and timer
				// boxes then keep their previous contents rather than being reset.
				string FFCDataPath = _Methods.GetFFCLocation(camsSN[i], "Normal");
				if(FFCDataPath != "")
				{
					Dictionary<string, string> FFCData = _Methods.FFC_Data(FFCDataPath);
					TextBox tbGain = Methods_WinHandle.GetControlByName("tbAnalogGainNormalCam" + cams.ToString(), this) as TextBox;
					// A missing key writes "-", which tells a value absent from the FFC data apart
					// from a field that was never loaded.
					if(FFCData.ContainsKey("AnalogGain"))
						tbGain.Text = FFCData["AnalogGain"];
					else
						tbGain.Text = "-";

					tbGain = Methods_WinHandle.GetControlByName("tbDigitalGainNormalCam" + cams.ToString(), this) as TextBox;
					if(FFCData.ContainsKey("DigitalGain"))
						tbGain.Text = FFCData["DigitalGain"];
					else
						tbGain.Text = "-";

					tbGain = Methods_WinHandle.GetControlByName("tbTimerDelayNormalCam" + cams.ToString(), this) as TextBox;
					if(FFCData.ContainsKey("TimerDelay"))
						tbGain.Text = FFCData["TimerDelay"].ToString();
					else
						tbGain.Text = "-";
				}

				#endregion

				#region RD Bright FFC Data

				// Same steps for the ReflectiveBright mode, using the "RefBr" control names.
				FFCDataPath = _Methods.GetFFCLocation(camsSN[i], "ReflectiveBright");

				if(FFCDataPath != "")
				{
					Dictionary<string, string> FFCData = _Methods.FFC_Data(FFCDataPath);
					TextBox tbGain = Methods_WinHandle.GetControlByName("tbAnalogGainRefBrCam" + cams.ToString(), this) as TextBox;
					if(FFCData.ContainsKey("AnalogGain"))
						tbGain.Text = FFCData["AnalogGain"];
					else
						tbGain.Text = "-";

					tbGain = Methods_WinHandle.GetControlByName("tbDigitalGainRefBrCam" + cams.ToString(), this) as TextBox;
					if(FFCData.ContainsKey("DigitalGain"))
						tbGain.Text = FFCData["DigitalGain"];
					else
						tbGain.Text = "-";
					
					tbGain = Methods_WinHandle.GetControlByName("tbRedRefBrCam" + cams.ToString(), this) as TextBox;

					tbGain = Methods_WinHandle.GetControlByName("tbTimerDelayRefBrCam" + cams.ToString(), this) as TextBox;
					if(FFCData.ContainsKey("TimerDelay"))
						tbGain.Text = FFCData["TimerDelay"].ToString();
					else
						tbGain.Text = "-";
				}

				#endregion
			}

		}

		/// <summary>
		/// Resets every control returned by AllControlsOnAForm according to its type. Text boxes
		/// are emptied, lists lose their items and check boxes are unchecked.
		/// </summary>
		private void ClearAllFields()
		{
			foreach(Control ctrl in Methods_WinHandle.AllControlsOnAForm(this))
			{
				if(ctrl is TextBox || ctrl is RichTextBox)
				{
					ctrl.Text = "";
				}else if(ctrl is ComboBox)
				{
					// Only editable combo boxes get their text cleared, so DropDownList combos
					// keep their current selection.
					if((ctrl as ComboBox).DropDownStyle != ComboBoxStyle.DropDownList)
					{
						ctrl.Text = "";
					}
				}else if(ctrl is CheckedListBox)
				{
					(ctrl as CheckedListBox).Items.Clear();
				}else if(ctrl is ListBox)
				{
					(ctrl as ListBox).Items.Clear();
				}else if(ctrl is CheckBox)
				{
					(ctrl as CheckBox).Checked = false;
				}
			}
			// Sets the edge-tolerance combo back to its first item. This needs at least one item
			// in the list, or setting index 0 throws.
			this.CB_EdgeTolerant.SelectedIndex = 0;
		}

		private void btnLoadFromRENLATIXConfig_Click(object sender, EventArgs e)
		{
			// Returns early only when both the serial and the project number are shorter than 4
			// characters. One long enough value is enough to go on.
			if(tbTS_SN.Text.Length < 4 && tbProjectNumber.Text.Length < 4)
			{
				Methods_WinHandle.msgBoxExclamation("Check SN and Project number!");
				return;
			}
			if(MessageBox.Show("Load data from RENLATIXConfig?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// The storage service is reloaded before b_LoadTubeScanSettings runs. The success
				// message depends only on that method's boolean result.
				ReloadStorageService();
				if(b_LoadTubeScanSettings())
				{
					Methods_WinHandle.msgBoxSuccesfully("Data was loaded from RENLATIXConfig!");
				}
				else
				{
					Methods_WinHandle.msgBoxExclamation("Data was not loaded from RENLATIXConfig!");
				}
			}
		}

		/// <summary>
		/// Copies the text of an input control into a CheckedListBox. Nothing is added when the
		/// text has fewer than 2 characters, when the target is not a CheckedListBox, or when an
		/// equal string is already listed, so duplicates are ignored.
		/// </summary>
		private void v_AddItemToListBox(Control inputCtrl, Control outputCtrl)
		{
			string text = inputCtrl.Text;
			if(text != "" && text.Length > 1 && outputCtrl is CheckedListBox && !(outputCtrl as CheckedListBox).Items.Contains(text))
			{
				(outputCtrl as CheckedListBox).Items.Add(text);
			}
		}

		/// <summary>
		/// Adds the typed license to the tested-licenses list.
		/// </summary>
		private void button10_Click(object sender, EventArgs e)
		{
			v_AddItemToListBox(cbLicensesTested, chkListLicensesTested);
		}

		/// <summary>
		/// Adds the typed component to the tested-attachments list.
		/// </summary>
		private void button9_Click(object sender, EventArgs e)
		{
			v_AddItemToListBox(cbComponentsTested, chkListAttachmentsTested);
		}

		/// <summary>
		/// Fills each software version box from its own query and then requests the remote-access
		/// ID. It is rerun from btTSUpgrade_Click to refresh the shown versions.
		/// </summary>
		private void LoadSoftwareInformation()
		{
			tbMatroxLibVersion.Text = _Methods.GetMatroxLibVersion();
			tbFrameworkVersion.Text = Methods_Software.GetFrameworkVersion();
			tbMV.Text = Methods_Software.GetMatrixVisionVersion();
			tbIDS.Text = Methods_Software.GetIDSVersion();
			TB_NVIDIA.Text = Methods_Software.GetNVIDIAVersion();
			TB_APCVersion.Text = Methods_Software.GetAPCVersion();
			TB_VC_RedistVersion.Text = Methods_Software.GetVCRedisVersion();
			tbTSVersion.Text = Methods_Software.GetTubeScanVersion();
			GetTeamViewerID();
		}

		private void btTSUpgrade_Click(object sender, EventArgs e)
		{
			LoadSoftwareInformation();
		}

		private void tbTSVersion_TextChanged(object sender, EventArgs e)
		{

		}

		private void installTubeScanToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_Methods.InstallTubeScan();
		}

		/// <summary>
		/// Reloads after confirmation without clearing first. A mode with no FFC path found keeps
		/// the values already shown.
		/// </summary>
		private void btnReloadFFC_Click(object sender, EventArgs e)
		{
			if(MessageBox.Show("Reload FFC Data?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				LoadFFCData();
			}
		}
		
		private void btnSaveToPDF_Click(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// Keeps a single About window. Application.OpenForms is searched by form Name, and an open
		/// instance is selected instead of a second one being created.
		/// </summary>
		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(Application.OpenForms["frmAbout"] == null)
			{
				frmAbout About = new frmAbout();
				About.Show(this);
			}else
			{
				Application.OpenForms["frmAbout"].Select();
			}
		}

		private void createBackupToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Builds the project section of the report, using label captions as keys. The collection
		/// initializer calls Add, so two labels with the same caption would throw
		/// ArgumentException.
		/// </summary>
		public Dictionary<string, string> dProjectMainInformation()
		{
			return new Dictionary<string, string>
			{
				{label1.Text, tbProjectNumber.Text},
				{label2.Text, tbCustomer.Text},
				{label3.Text, cbTS_Type.Text},
				{label21.Text, tbTS_SN.Text},
				{label4.Text, cbResolution.Text},
				{label101.Text, tbEditor.Text},
				{label80.Text, TB_SharpnessControlledBy.Text},
				{label79.Text, tbVisualControlBy.Text},
				{label96.Text, tbInspectionControlledBy.Text},
				{label115.Text, tbFOV.Text},
				{"SubSampling Horizontal:", tbSubSamplingHorizontal.Text},
				{"SubSampling Vertical:", tbSubSamplingVertical.Text},
				{"Edge Tolerant:", CB_EdgeTolerant.Text},
			};
		}

		/// <summary>
		/// Builds the hardware section. RAM modules, drives and graphics cards are expanded into
		/// indexed entries only when their combo holds more than one item.
		/// </summary>
		public Dictionary<string,string> dHardwareInformation()
		{
			Dictionary <string, string> dInformation = new Dictionary<string, string>();
			dInformation.Add(label9.Text, tbPCModel.Text);
			dInformation.Add(label10.Text, tbPCServiceTag.Text);
			dInformation.Add(label11.Text, tbPC_PNR.Text);
			dInformation.Add(label103.Text, tbCPU.Text);
			dInformation.Add(label12.Text, tbPCRam.Text);
			// With 0 or 1 RAM items no per-module entries are added. With 2 items the keys are
			// "[0]" and "[1]", whose values are the item strings.
			if(CB_RAM_FullInformation.Items.Count > 1)
			{
				for(int i = 0; i<CB_RAM_FullInformation.Items.Count; i++)
				{
					dInformation.Add("[" + i.ToString() + "]", CB_RAM_FullInformation.Items[i].ToString());
				}
			}
			dInformation.Add(label94.Text, tbBIOSVersion.Text);

			// With more than one drive the keys become "[0]" plus label114's caption, "[1]" plus
			// the caption, and so on. Otherwise a single entry holds the combo text, which can be
			// typed text rather than an item.
			if(cbHDD.Items.Count > 1)
			{
				for(int i = 0; i < cbHDD.Items.Count; i++)
				{
					dInformation.Add("[" + i.ToString() + "]" + label114.Text, cbHDD.Items[i].ToString());
				}
			}else
			{
				dInformation.Add(label114.Text, cbHDD.Text);
			}

			// Graphics cards follow the same rule as the drives, keyed on label14's caption.
			if(cbPC_GraphicCard.Items.Count > 1)
			{
				for(int i = 0; i < cbPC_GraphicCard.Items.Count; i++)
				{
					dInformation.Add("[" + i.ToString() + "]" + label14.Text, cbPC_GraphicCard.Items[i].ToString());
				}
			}else
			{
				dInformation.Add(label14.Text, cbPC_GraphicCard.Text);
			}

			dInformation.Add(label13.Text, tbPC_Additional.Text);
			dInformation.Add(label106.Text, tbWindowsVersion.Text);

			// Peripheral entries use fixed literal keys instead of label captions, so changing the
			// designer text does not change these report keys.
			dInformation.Add("Touch SN:", tbTouchSN.Text);
			dInformation.Add("Touch Model:", TB_MonitorTouchMonitorModel.Text);
			dInformation.Add("T-Nr.:", tbTouchTNr.Text);
			dInformation.Add("Monitor 1 SN:", tbMonitor21SN.Text);
			dInformation.Add("Monitor 1 ANr.:", tbMonitor21ANr.Text);
			dInformation.Add("Monitor 1 Model:", TB_MonitorMonitor1Model.Text);
			dInformation.Add("Monitor 2 SN:", tbMonitor32SN.Text);
			dInformation.Add("Monitor 2 ANr:", tbMonitor32ANr.Text);
			dInformation.Add("Monitor 2 Model:", TB_MonitorMonitor2Model.Text);

			dInformation.Add("NAS Model:", TB_NASModel.Text);
			dInformation.Add("NAS SN:", TB_NASSN.Text);
			dInformation.Add("NAS N-Nr.:", TB_NASNNr.Text);
			dInformation.Add("UPS Model:", TB_UPSModel.Text);
			dInformation.Add("UPS SN:", TB_UPSSN.Text);
			dInformation.Add("UPS N-Nr.:", TB_UPSUNr.Text);

			dInformation.Add("MIL USB Dongle:", TB_USB_Dongle_SN.Text);

			return dInformation;
		}

		/// <summary>
		/// Builds the software section from the version boxes filled by LoadSoftwareInformation and
		/// from the controller fields.
		/// </summary>
		public Dictionary<string, string> dSoftwareInformation()
		{
			return new Dictionary<string, string>
			{
				{label22.Text, tbTSVersion.Text },
				{label137.Text, TB_ControllerVersion.Text},
				{label138.Text, TB_ControllerFirmware.Text},
				{label140.Text, TB_RelaisCount.Text},
				{label25.Text, tbMV.Text},
				{label26.Text, tbTeamViewerID.Text },
				{label5.Text, tbMatroxLibVersion.Text},
				{label116.Text, tbIDS.Text},
				{label117.Text, tbFrameworkVersion.Text},
				{label73.Text, TB_VC_RedistVersion.Text},
				{label113.Text, TB_NVIDIA.Text},
				{label24.Text, TB_APCVersion.Text}
			};
		}

		/// <summary>
		/// Builds the license section from the loaded license when one exists. It falls back to the
		/// list-view license entries when there is no license or when it produced no entries.
		/// </summary>
		public Dictionary<string,string> dLicenses()
		{
			Dictionary<string, string> dInformation = new Dictionary<string, string> { };

			if(m_CurrentLicense != null)
			{
				foreach(Licenses lic in m_CurrentLicense.Licenses)
				{
					DateTime date = m_CurrentLicense.GetValidity(lic);

					// A validity of DateTime.MaxValue is written with an empty value, while
					// DateTime.MinValue omits the license entirely.
					if(date == DateTime.MaxValue)
					{
						dInformation.Add(lic.GetDescription(), "");
						continue;
					}else if(date == DateTime.MinValue)
					{
						continue;
					}
					dInformation.Add(lic.GetDescription(), date.ToString());
				}
			}
			// The fallback also runs when every license of m_CurrentLicense had MinValue validity.
			// The two sources key entries differently: description versus ToString.
			if(m_CurrentLicense == null || dInformation.Count == 0)
			{
				foreach(var item in AllListViewLicenses)
				{
					// In the fallback, NewExpiry int.MinValue skips the entry, int.MaxValue gives
					// an empty value, and any other value shows NewExpiryDate.
					if(item.NewExpiry != int.MinValue)
					{
						if(item.NewExpiry == int.MaxValue)
						{
							dInformation.Add(item.License.ToString(), "");
						}else
						{
							dInformation.Add(item.License.ToString(), item.NewExpiryDate.ToString());
						}			
					}
				}
			}

			return dInformation;
		}

		/// <summary>
		/// Joins the checked items of each tested list into one comma-separated string, keyed by
		/// the group box captions, and adds the error text.
		/// </summary>
		public Dictionary<string, string> dFinalCheck()
		{
			Dictionary<string, string> dInformation = new Dictionary<string, string>();
			string sLic = "";
			string sAtt = "";
			int i = 0;

			foreach(var item in chkListLicensesTested.CheckedItems)
			{
				sLic += item.ToString();
				i++;
				// The separator is added only while items remain. Checked items A, B and C give i
				// = 1 and 2 below 3, so the result is "A, B, C". No checked items gives "".
				if(i < chkListLicensesTested.CheckedItems.Count)
				{
					sLic += ", ";
				}
			}
			i = 0;
			foreach(var item in chkListAttachmentsTested.CheckedItems)
			{
				sAtt += item.ToString();
				i++;
				if(i < chkListAttachmentsTested.CheckedItems.Count)
				{
					sAtt += ", ";
				}
			}

			dInformation.Add(groupLicensesTested.Text, sLic);
			dInformation.Add(groupComponentsTested.Text, sAtt);
			dInformation.Add(label95.Text, tbTS_Errors.Text);

			return dInformation;
		}

		public Dictionary<string, string> dGlobalOffsets()
		{
			return new Dictionary<string, string>
			{
				{"Global Offset Normal:", tbGlobalOffsetNormal.Text},
				{"Global Offset Reflective:", tbGlobalOffsetReflective.Text},
				{"Global Offset Reflective Bright:", tbGlobalOffsetRefBr.Text},
			};
		}

		public Dictionary<string, string> dEncoderOffsets()
		{
			return new Dictionary<string, string>
			{
				{"Encoder Offset Normal:", tbEncoderOffsetNormal.Text},
				{"Encoder Offset Reflective:", tbEncoderOffsetReflective.Text},
				{"Encoder Offset Reflective Bright:", tbEncoderOffsetReflectiveBright.Text},
			};
		}

		public Dictionary<string, string> dCompFactors()
		{
			return new Dictionary<string, string>
			{
				{"Compensation Factor Normal:", tbCompFactorNormal.Text},
				{"Compensation Factor Reflective:", tbCompFactorReflective.Text},
				{"Compensation Factor Reflective Bright:", tbCompFactorReflectiveBright.Text},
			};
		}

		/// <summary>
		/// Puts both AOI coordinates into one value, for example X "100" and Y "20" give "100/20".
		/// </summary>
		public Dictionary<string, string> dAOI()
		{
			return new Dictionary<string, string>
			{
				{"AOI (X/Y) Normal:", tbAOINormalX.Text + "/" +  tbAOINormalY.Text},
			};
		}

		/// <summary>
		/// Builds camera 1's section. Keys reuse shared label captions with colons removed and a
		/// mode suffix added, so a caption "Offset:" would become "Offset (Normal):". Only camera 1
		/// includes the label50 "(Normal)" entry.
		/// </summary>
		public Dictionary<string, string> dCamInfo1()
		{
			return new Dictionary<string, string>
			{
				{label29.Text , tbCamera1SN.Text },
				{label30.Text , tbCamModelCam1.Text },
				{label23.Text , TB_FirmwareCam1.Text },
				{label104.Text, cbLensCam1.Text },
				{label105.Text, cbExtRingCam1.Text },
				{label50.Text.Replace(":","") + " (Normal):", tbFDNormalCam1.Text},
				{label58.Text.Replace(":","") + " (Normal):", tbOffsetCam1Normal.Text},
				{label58.Text.Replace(":","") + " (Reflective Bright):", tbOffsetCam1RefBr.Text},
				{label6.Text.Replace(":","") + " (Normal):", tbAnalogGainNormalCam1.Text},
				{label6.Text.Replace(":","") + " (Reflective Bright):", tbAnalogGainRefBrCam1.Text},
				{label7.Text.Replace(":","") + " (Normal):", tbDigitalGainNormalCam1.Text},
				{label7.Text.Replace(":","") + " (Reflective Bright):", tbDigitalGainRefBrCam1.Text},
				{label28.Text.Replace(":","") + " (Normal):", tbTimerDelayNormalCam1.Text},
				{label28.Text.Replace(":","") + " (Reflective Bright):", tbTimerDelayRefBrCam1.Text},
				{label61.Text.Replace(":","") + " (Left):", tbPaddingLeftCam1.Text},
				{label61.Text.Replace(":","") + " (Right):", tbPaddingRightCam1.Text},
				{label59.Text, tbStripeOffsetCam1.Text},
				
			};
		}

		/// <summary>
		/// Same keys as camera 1 except the label50 entry, read from the camera 2 controls.
		/// </summary>
		public Dictionary<string, string> dCamInfo2()
		{
			return new Dictionary<string, string>
			{
				{label29.Text , tbCamera2SN.Text },
				{label30.Text , tbCamModelCam2.Text },
				{label23.Text , TB_FirmwareCam2.Text },
				{label104.Text, cbLensCam2.Text },
				{label105.Text, cbExtRingCam2.Text },
				{label58.Text.Replace(":","") + " (Normal):", tbOffsetCam2Normal.Text},
				{label58.Text.Replace(":","") + " (Reflective Bright):", tbOffsetCam2RefBr.Text},
				{label6.Text.Replace(":","") + " (Normal):", tbAnalogGainNormalCam2.Text},
				{label6.Text.Replace(":","") + " (Reflective Bright):", tbAnalogGainRefBrCam2.Text},
				{label7.Text.Replace(":","") + " (Normal):", tbDigitalGainNormalCam2.Text},
				{label7.Text.Replace(":","") + " (Reflective Bright):", tbDigitalGainRefBrCam2.Text},
				{label28.Text.Replace(":","") + " (Normal):", tbTimerDelayNormalCam2.Text},
				{label28.Text.Replace(":","") + " (Reflective Bright):", tbTimerDelayRefBrCam2.Text},
				{label61.Text.Replace(":","") + " (Left):", tbPaddingLeftCam2.Text},
				{label61.Text.Replace(":","") + " (Right):", tbPaddingRightCam2.Text},
				{label59.Text, tbStripeOffsetCam2.Text},
			};
		}

		/// <summary>
		/// Same keys as camera 2, read from the camera 3 controls.
		/// </summary>
		public Dictionary<string, string> dCamInfo3()
		{
			return new Dictionary<string, string>
			{
				{label29.Text , tbCamera3SN.Text },
				{label30.Text , tbCamModelCam3.Text },
				{label23.Text , TB_FirmwareCam3.Text },
				{label104.Text, cbLensCam3.Text },
				{label105.Text, cbExtRingCam3.Text },
				{label58.Text.Replace(":","") + " (Normal):", tbOffsetCam3Normal.Text},
				{label58.Text.Replace(":","") + " (Reflective Bright):", tbOffsetCam3RefBr.Text},
				{label6.Text.Replace(":","") + " (Normal):", tbAnalogGainNormalCam3.Text},
				{label6.Text.Replace(":","") + " (Reflective Bright):", tbAnalogGainRefBrCam3.Text},
				{label7.Text.Replace(":","") + " (Normal):", tbDigitalGainNormalCam3.Text},
				{label7.Text.Replace(":","") + " (Reflective Bright):", tbDigitalGainRefBrCam3.Text},
				{label28.Text.Replace(":","") + " (Normal):", tbTimerDelayNormalCam3.Text},
				{label28.Text.Replace(":","") + " (Reflective Bright):", tbTimerDelayRefBrCam3.Text},
				{label61.Text.Replace(":","") + " (Left):", tbPaddingLeftCam3.Text},
				{label61.Text.Replace(":","") + " (Right):", tbPaddingRightCam3.Text},
				{label59.Text, tbStripeOffsetCam3.Text},
			};
		}

		public string ProjectComments()
		{
			return tbComments.Text;
		}

		private void btnCreateCalibrationReport_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Asks for a target file and writes the full report through TS_CalibrationReport. It
		/// returns true only after a successful write. Cancelling the dialog, a short serial or any
		/// exception returns false.
		/// </summary>
		private bool SaveReport(string file="")
		{
			try
			{
				// An empty or whitespace argument falls back to DefaultReportFile. Its directory
				// and file name seed the dialog.
				if(string.IsNullOrWhiteSpace(file))
				{
					file = DefaultReportFile;                
				}
			
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.InitialDirectory = Path.GetDirectoryName(file);
				// The serial check runs before the dialog opens, so a serial shorter than 2
				// characters never prompts for a file.
				if(tbTS_SN.Text.Length < 2)
				{
					Methods_WinHandle.msgBoxExclamation("Wrong Serial Number! Project was not saved to file");
					return false;
				}
				sfd.FileName = Path.GetFileName(file);
				sfd.Filter = "TubeScan Project (*.txt)|*.txt";

				if(sfd.ShowDialog() == DialogResult.OK)
				{
					TS_CalibrationReport AutoSaveProject = new TS_CalibrationReport();
					// All dictionary builders run here, inside the try. A duplicate key from any
					// of them is caught below and reported as a save failure.
					AutoSaveProject.CreateReport(dProjectMainInformation(),
						dHardwareInformation(),
						dSoftwareInformation(),
						dLicenses(),
						dFinalCheck(),
						dGlobalOffsets(),
						dEncoderOffsets(),
						dCompFactors(),
						dAOI(),
						dCamInfo1(),
						dCamInfo2(),
						dCamInfo3(),
						m_FactoryDataHandler.GetTestData() + Environment.NewLine + "Source Trigger: " + cbSourceTrigger.Text + ";",
						ProjectComments(),
						sfd.FileName);

					Methods_WinHandle.msgBoxSuccesfully("Data was saved to file!");
					return true;
				}
			}
			catch 
			{
				Methods_WinHandle.msgBoxExclamation("Cannot save this project to file!");
			}
			return false;
		}
		
		private void btnFinalize_Click(object sender, EventArgs e)
		{
			// A missing network only warns, and the user may continue without it.
			if(!Methods_Software.NetworkIsConnected())
			{
				if(MessageBox.Show("Connection to network failed. Continue anyway?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk)
								 == DialogResult.No)
				{
					Methods_WinHandle.msgBoxExclamation("Finalization canceled!");
					return;
				}
			}		
			
			if(MessageBox.Show("Finalize and create backup?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// Sends "exit" only when the service is running, so an already stopped service
				// goes straight to cleanup.
				if(m_FactoryService.Running)  { m_FactoryService.ExecuteCommand("exit"); }
				// The exit command is sent once; afterwards this loop only waits and asks again,
				// with a 1 second pause, until the service reports it is no longer running or the
				// user declines to retry. The backup must not start while it runs.
				while(m_FactoryService.Running)
				{
					if(MessageBox.Show("TubeScan needs to be stopped before creating backup. Retry?", "", MessageBoxButtons.YesNo) == DialogResult.No)
					{
						Methods_WinHandle.msgBoxExclamation("Finalization canceled!");
						return;
					}
					Thread.Sleep(1000);
				}
				// Cleanup runs before saving, so the saved project and report are written after
				// v_CleanupSystem has run.
				v_CleanupSystem();
				// The && short-circuits: when SaveProject fails, no report dialog is shown. The
				// backup is created only when both calls return true.
				if(SaveProject() && SaveReport(""))
				{
					CreateProjectBackup();
				}else
				{
					Methods_WinHandle.msgBoxExclamation("Project or Report not saved! Finalization canceled!");
				}	
			}
		}

		/// <summary>
		/// Confirms every close, including the one from the Exit menu. Answering No sets Cancel and
		/// keeps the form open.
		/// </summary>
		private void frmMainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(MessageBox.Show("Do you really want to close this application? All unsaved data will be lost!", "", MessageBoxButtons.YesNo) == DialogResult.No)
			{
				e.Cancel = true;
			}
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Returns the controls the checklist must verify. It starts from all form controls and
		/// drops those that cannot or need not be filled in.
		/// </summary>
		private List<Control> ControlsToCheck()
		{
			List<Control> AllControls = Methods_WinHandle.AllControlsOnAForm(this);
			List<Control> ControlListToRemove = new List<Control>();
					
			// Removals are made while iterating a separate copy, because removing from AllControls
			// while enumerating it would throw InvalidOperationException.
			foreach(Control ctrl in AllControls)
			{
				ControlListToRemove.Add(ctrl);
			}

			foreach(Control ctrl in ControlListToRemove)
			{
				if(ctrl is ComboBox && ((ComboBox)ctrl).DropDownStyle == ComboBoxStyle.DropDownList)
				{
					AllControls.Remove(ctrl);
				}

				// Visible is also false when a parent is hidden, so controls on tab pages not
				// currently shown can drop out here as well.
				if(ctrl.Enabled == false || ctrl.Visible == false)
				{
					AllControls.Remove(ctrl);
				}

				if(ctrl is TextBox && (ctrl as TextBox).ReadOnly)
				{
					AllControls.Remove(ctrl);
				}

				// Check boxes whose name contains "cbLic" are excluded from the checklist.
				if(ctrl is CheckBox)
				{
					if(ctrl.Name.Contains("cbLic"))
					{
						AllControls.Remove(ctrl);
					}
				}
			}
			// The edge-tolerance combo is appended after filtering, so it is checked even when it
			// is a DropDownList.
			AllControls.Add(this.CB_EdgeTolerant);

			return AllControls;
		}

		/// <summary>
		/// Adds every unchecked check box, empty text box and empty combo box to NotCompleted and
		/// returns false if any was found. Each visited control's background is first reset to its
		/// normal color, so only current gaps get highlighted afterwards. The result is computed
		/// over the list from ControlsToCheck.
		/// </summary>
		private bool ChecklistOnTabCompleted(string TPage)
		{
			List<Control> controlList = ControlsToCheck();

			bool tabcompleted = true;

			if(controlList != null)
			{
				for(int i = 0; i < controlList.Count; i++)
				{
					if(controlList[i] is CheckBox)
					{
						CheckBox temp = controlList[i] as CheckBox;

						if(!temp.Checked)
						{
							NotCompleted.Add(temp);
							tabcompleted = false;
						}
						temp.BackColor = System.Drawing.Color.WhiteSmoke;
					}
					else
					{
						if(controlList[i] is TextBox)
						{
							TextBox tb = controlList[i] as TextBox;

							if(tb.Text == "")
							{
								NotCompleted.Add(tb);
								tabcompleted = false;
							}
							tb.BackColor = System.Drawing.SystemColors.Window;
						}
						else
						{
							if(controlList[i] is ComboBox)
							{
								ComboBox cb = controlList[i] as ComboBox;
								// The four combos that only feed list additions are exempt, since
								// they are meant to be empty after use.
								if(controlList[i] != cbLicensesTested && controlList[i] != cbComponentsTested && controlList[i] != cbAttachementsListMech
									&& controlList[i] != cbAttachementsListEl)
								{
									if(cb.Text == "")
									{
										NotCompleted.Add(cb);
										tabcompleted = false;
									}
									cb.BackColor = System.Windows.Forms.Control.DefaultBackColor;
									cb.BackColor = System.Drawing.SystemColors.Window;
								}
							}
						}
					}
				}
				return tabcompleted;
			}

			return tabcompleted;
		}
		
		/// <summary>
		/// Clears NotCompleted, runs the checklist for each tab name, then paints every collected
		/// control light pink. Painting comes after all checks, so the color resets done inside the
		/// checks cannot undo the highlight.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			if(NotCompleted != null)
			{
				NotCompleted.Clear();
			}
			ChecklistOnTabCompleted("tabProjectInformation");
			ChecklistOnTabCompleted("tabHardwareInformation");
			ChecklistOnTabCompleted("tabSoftwareInformation");
			ChecklistOnTabCompleted("tabTubeScanCalibration");
			ChecklistOnTabCompleted("tabVisualControl");
			ChecklistOnTabCompleted("tabtFinalCheck");

			foreach(Control ctrl in NotCompleted)
			{
				ctrl.BackColor = Color.LightPink;
			}
		}

		public static void CreateNewProject()
		{

		}

		/// <summary>
		/// Shows the release history file from the current working directory in a read-only,
		/// scrollable text box on a form built at runtime. If the file is absent, the method
		/// returns without showing anything.
		/// </summary>
		private void releaseHistoryToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string file = "TSReleaseHistory.txt";
			string content = "No file found!";

			if(!System.IO.File.Exists(System.Environment.CurrentDirectory + @"\" + file))
			{
				return;
			}

			using(StreamReader r = new StreamReader(System.Environment.CurrentDirectory + @"\" + file))
			{
				content = r.ReadToEnd();
			}

			Form frmHistory = new Form();
			frmHistory.Text = "Release History";
			TextBox tbHistory = new TextBox();
			tbHistory.Text = content;
			tbHistory.ReadOnly = true;
			tbHistory.Dock = DockStyle.Fill;
			tbHistory.Multiline = true;
			tbHistory.ScrollBars = ScrollBars.Both;

			frmHistory.Controls.Add(tbHistory);
			if(Application.OpenForms["frmReleaseHistory"] == null)
			{
				frmHistory.Show(this);
			}else
			{
				Application.OpenForms["frmReleaseHistory"].Select();
			}
		}

		/// <summary>
		/// Lists each device known to DeviceManager with 1-based numbering, serial, product and
		/// firmware, one per line. An empty result is replaced by a fixed message.
		/// </summary>
		private void getConnectedCamerasInformaionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string cameras = "";

			for(int i = 0; i < DeviceManager.deviceList.Count; i++)
			{
				cameras += (i + 1).ToString() + ".";
				cameras += " SN: " + DeviceManager.deviceList[i].serial.readS();
				cameras += " Product: " + DeviceManager.deviceList[i].product.ToString();
				cameras += " Firmware: " + DeviceManager.deviceList[i].firmwareVersion.ToString() + "\n";
			}
			if(cameras == "")
			{
				cameras = "No MatrixVision cameras connected!";
			}
			MessageBox.Show(cameras);
		}

		private void toolsToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}

		private void tbPCRam_TextChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Shows the total RAM followed by each module's details under its index, for example "[0]"
		/// then the first module's text on the next line.
		/// </summary>
		private void btnGetRamInfo_Click(object sender, EventArgs e)
		{
			List<string> RamInfo = Methods_Hardware.PC_RAM.GetFullRAMInformation();
			string sInfo = "Total ram installed: " + Methods_Hardware.PC_RAM.GetAdvancedRAMInformation();
			for(int i = 0; i < RamInfo.Count; i++)
			{
				sInfo += Environment.NewLine + "[" + i.ToString() + "]" + Environment.NewLine + RamInfo[i];
			}
			MessageBox.Show(sInfo);
		}

		private void tvFPGAList_AfterSelect(object sender, TreeViewEventArgs e)
		{
		}

		private void btn_GetBiosSettings_Click(object sender, EventArgs e)
		{
			GetBiosSettings();
		}

		private void btnHideSaveToConfig_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Opens the type selection dialog at the screen position of the select button and preloads
		/// the current type. The combo text changes only when the dialog returns OK.
		/// </summary>
		private void button4_Click(object sender, EventArgs e)
		{
			frmTubeScanType frmSelectType = new frmTubeScanType();
			Point location = new Point();
			location = this.PointToScreen(btnSelectTSType.Location);
			frmSelectType.Location = location;
			frmSelectType.StartPosition = FormStartPosition.Manual;
			frmSelectType.LoadData(cbTS_Type.Text);
			
			if(frmSelectType.ShowDialog() == DialogResult.OK)
			{
				cbTS_Type.Text = frmSelectType.GetResult();
				frmSelectType.Close();
			}
		}

		/// <summary>
		/// Loads the license for one serial and lists each available license with its date only,
		/// the time part removed. An invalid license gives an empty dictionary, and a license
		/// repeated in the list would make Add throw.
		/// </summary>
		public Dictionary<string, string> GetLicenses(string SN)
		{
			Dictionary<string, string> dictLicenses = new Dictionary<string, string>();

			ILicenseService licenseService = LicenseFactory.LoadLicense(new string[] { SN }, null);
		
			if(licenseService.IsValid)
			{
				foreach(var lic in licenseService.AvailableLicenses)
				{
					Licenses licenses = lic.Item1;
					DateTime date = lic.Item2;
					dictLicenses.Add(licenses.ToString(), date.Date.ToString());
				}
			}

			return dictLicenses;
		}

		private void saveTubeScanBackUpToServerToolStripMenuItem_Click(object sender, EventArgs e)
		{

		}
	}
}
