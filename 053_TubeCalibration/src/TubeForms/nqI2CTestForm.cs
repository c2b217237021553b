/*
 * Builds the whole dialog in code, then, on each Execute, parses the typed fields as hexadecimal
 * and passes them, together with the selected operation, register and options, to the subscriber
 * of the I2COperation event, which does the access. The returned status is shown, and for read
 * operations that succeeded the value read replaces the data field. HideUeyeSpecificControls only
 * hides controls, so hidden fields keep their values and are still parsed and passed on. The owner
 * reads KeepControllerAlive once the dialog is done.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using JalbeNix.Controller.V3;

namespace TubeForms
{
    /// <summary>
    /// Test dialog for single register accesses on the controller: the values typed in are
    /// handed to <see cref="I2COperation"/>, which does the access, and its status and the value
    /// read are shown. Addresses and data are hexadecimal.
    /// </summary>
    public class nqI2CTestForm : Form
    {
        private readonly ComboBox comboBoxOperation = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox comboBoxAddressType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox comboBoxControllerRegister = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        /// <summary>
        /// Parsed as hexadecimal, so the default "40" means 0x40 (64); it is still sent when the
        /// control is hidden.
        /// </summary>
        private readonly TextBox textBoxSlaveAddress = new TextBox { Width = 160, Text = "40" };
        private readonly TextBox textBoxRegisterAddress = new TextBox { Width = 160, Text = "0" };
        private readonly TextBox textBoxData = new TextBox { Width = 160, Text = "0" };
        private readonly CheckBox checkBoxWriteDontWait = new CheckBox { Text = "Write without waiting", AutoSize = true };
        private readonly CheckBox checkBoxDisableRewrite = new CheckBox { Text = "Disable rewrite", AutoSize = true };
        private readonly CheckBox checkBoxKeepControllerAlive = new CheckBox { Text = "Keep controller alive on exit", AutoSize = true };
        private readonly Label labelResult = new Label { AutoSize = true };
        private readonly Button buttonExecute = new Button { Text = "Execute" };
        private readonly Button buttonClose = new Button { Text = "Close", DialogResult = DialogResult.OK };
        private readonly Label labelSlaveAddress = new Label { Text = "Device address", AutoSize = true };
        private readonly Label labelAddressType = new Label { Text = "Register address", AutoSize = true };

        public nqI2CTestForm()
        {
            Text = "I2C";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Enter runs Execute and Escape presses Close.
            AcceptButton = buttonExecute;
            CancelButton = buttonClose;

            comboBoxOperation.Items.AddRange(new object[] { I2COperationType.i2cRead, I2COperationType.i2cWrite, I2COperationType.i2cRegisterRead });
            // Every combo box gets a selection here, so the casts of SelectedItem in Execute never
            // see null.
            comboBoxOperation.SelectedIndex = 0;
            comboBoxAddressType.Items.AddRange(new object[] { RegisterAdressType.ratNone, RegisterAdressType.rat8Bit, RegisterAdressType.rat16Bit });
            comboBoxAddressType.SelectedIndex = 1;
            // One entry per AddressNames value; the enum needs at least one value, or setting
            // SelectedIndex to 0 below throws.
            foreach (AddressNames address in Enum.GetValues(typeof(AddressNames)))
            {
                comboBoxControllerRegister.Items.Add(address);
            }
            comboBoxControllerRegister.SelectedIndex = 0;

            // With two columns and AddRow adding controls in pairs, each call fills exactly one
            // row, label left and input right.
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            AddRow(table, new Label { Text = "Operation", AutoSize = true }, comboBoxOperation);
            AddRow(table, labelSlaveAddress, textBoxSlaveAddress);
            AddRow(table, labelAddressType, comboBoxAddressType);
            AddRow(table, new Label { Text = "Register", AutoSize = true }, textBoxRegisterAddress);
            AddRow(table, new Label { Text = "Controller register", AutoSize = true }, comboBoxControllerRegister);
            AddRow(table, new Label { Text = "Data", AutoSize = true }, textBoxData);
            AddRow(table, checkBoxWriteDontWait, checkBoxDisableRewrite);
            AddRow(table, checkBoxKeepControllerAlive, labelResult);
            AddRow(table, buttonExecute, buttonClose);
            Controls.Add(table);

            buttonExecute.Click += (s, e) => Execute();
        }

        /// <summary>
        /// Does one register access; readWriteData carries the value to write or receives the
        /// value read. The return value is the status of the access (0: done).
        /// </summary>
        public event I2COperation I2COperation;

        /// <summary>
        /// The controller is to stay running when the calibration tool closes.
        /// </summary>
        public bool KeepControllerAlive => checkBoxKeepControllerAlive.Checked;

        /// <summary>
        /// Hides what only the uEye cameras' own I2C bus knows: the device address, the register
        /// address width and the bus options.
        /// </summary>
        public void HideUeyeSpecificControls()
        {
            labelSlaveAddress.Visible = textBoxSlaveAddress.Visible = false;
            labelAddressType.Visible = comboBoxAddressType.Visible = false;
            checkBoxWriteDontWait.Visible = checkBoxDisableRewrite.Visible = false;
        }

        private static void AddRow(TableLayoutPanel table, Control left, Control right)
        {
            table.Controls.Add(left);
            table.Controls.Add(right);
        }

        private void Execute()
        {
            // Each field must be plain hex without a prefix: "1F" gives 31, "0x1F" fails. The
            // device address must fit a byte (up to FF) and the data a ushort (up to FFFF). Any
            // failure stops here, before the event is raised.
            if (!byte.TryParse(textBoxSlaveAddress.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte slaveAddress)
                || !int.TryParse(textBoxRegisterAddress.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int registerAddress)
                || !ushort.TryParse(textBoxData.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort data))
            {
                labelResult.Text = "Invalid input";
                return;
            }

            var operation = (I2COperationType)comboBoxOperation.SelectedItem;
            // Without a subscriber no access happens and the result is -1. The data goes in by
            // ref: it carries the value to write and comes back holding the value read.
            int result = I2COperation == null ? -1 : I2COperation(operation, (AddressNames)comboBoxControllerRegister.SelectedItem,
                (RegisterAdressType)comboBoxAddressType.SelectedItem, checkBoxWriteDontWait.Checked, slaveAddress, registerAddress,
                checkBoxDisableRewrite.Checked, ref data);

            // Only reads with status 0 overwrite the field, as four hex digits (0x2A becomes
            // "002A"), which parses back to the same value for a following write.
            if (operation != I2COperationType.i2cWrite && result == 0)
            {
                textBoxData.Text = data.ToString("X4");
            }
            // The status is shown after every attempt, writes included.
            labelResult.Text = "Result: " + result;
        }
    }
}
