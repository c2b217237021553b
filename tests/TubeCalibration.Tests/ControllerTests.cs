/*
 * Tests the controller-facing parts: the I2C test form, which parses its hex text boxes into a
 * call of its I2COperation event and shows what the handler returns; the upload handler; and
 * parsing hex files into firmware images. In the upload test a host and a controller socket
 * manager talk over the two ring buffers, each side's Slip reading one buffer and writing the
 * other. The test plays the controller by answering each request with an offset. Pump is the only
 * thing that moves messages, so each reply is only seen after the matching side is pumped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalbeNix.Controller.V3;
using JalbeNix.Controller.V4;
using TubeForms;
using Xunit;

namespace TubeCalibration.Tests
{
    /// <summary>
    /// The controller side: the I2C test dialog, the binary upload and firmware images.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Walks the control tree depth first, each control before its children, so the index-based
        /// lookups below depend on the form's control order.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void I2CDialogHandsTheHexValuesToTheOperationAndShowsTheValueRead()
        {
            using (var form = new nqI2CTestForm())
            {
                var calls = new List<string>();
                // The handler records its arguments in hex, replies 0xBEEF through the ref
                // parameter and returns 0, which the form shows as "Result: 0".
                form.I2COperation += (I2COperationType op, AddressNames v3, RegisterAdressType type, bool dontWait, byte slave, int register, bool noRewrite, ref ushort data) =>
                {
                    calls.Add($"{op} {type} {slave:X2} {register:X4} {data:X4}");
                    data = 0xBEEF;
                    return 0;
                };
                // The asserted call fixes the order: box 0 is the slave address, box 1 the
                // register and box 2 the data, which also receives the read value.
                var boxes = All(form).OfType<TextBox>().ToList();
                boxes[0].Text = "4A";
                boxes[1].Text = "12F";
                boxes[2].Text = "7";
                // The second combo box sets the register width; the first keeps its default, which
                // the asserted call shows as i2cRead.
                All(form).OfType<ComboBox>().ElementAt(1).SelectedItem = RegisterAdressType.rat16Bit;
                // Button.PerformClick only raises Click when the button can be selected, which
                // needs a visible form.
                form.Show();

                All(form).OfType<Button>().Single(b => b.Text == "Execute").PerformClick();

                // "12F" arrives as register 0x012F and "7" as data 7; the returned 0xBEEF replaces
                // the data text as uppercase "BEEF".
                Assert.Equal(new[] { "i2cRead rat16Bit 4A 012F 0007" }, calls);
                Assert.Equal("BEEF", boxes[2].Text);
                Assert.Contains(All(form).OfType<Label>(), l => l.Text == "Result: 0");
            }
        }

        /// <summary>
        /// One 255-byte buffer per direction: the host writes m_ToController and reads m_ToHost,
        /// the controller the other way round.
        /// </summary>
        private readonly RingBuffer m_ToController = new RingBuffer(255);
        private readonly RingBuffer m_ToHost = new RingBuffer(255);

        /// <summary>
        /// Polls Receive a fixed 400 times and collects each non-null socket with its payload, so
        /// one call can return none, one or several messages.
        /// </summary>
        private static List<(LinkLayerSocket socket, byte[] data)> Pump(LinkLayerSocketManager side)
        {
            var got = new List<(LinkLayerSocket, byte[])>();
            for (int i = 0; i < 400; i++)
            {
                var s = side.Receive(out var payload);
                if (s != null)
                {
                    got.Add((s, payload));
                }
            }
            return got;
        }

        [Fact]
        public void UploadSendsBlocksFromTheOffsetTheControllerReportsUntilDone()
        {
            var host = new LinkLayerSocketManager(new Slip(m_ToHost.HasByte, m_ToController.AppendByte));
            var controller = new LinkLayerSocketManager(new Slip(m_ToController.HasByte, m_ToHost.AppendByte));
            var upload = new UploadHandler(host, 3);
            // Pumping controller, host, controller lets any messages exchanged when the handler is
            // created go to the controller and back, so the later Single() sees only upload
            // requests.
            Pump(controller);
            Pump(host);
            Pump(controller);
            // 300 bytes cycling through 1 to 100: more than the 240 bytes of one block, so the
            // upload needs two blocks.
            var image = Enumerable.Range(0, 300).Select(i => (byte)(i % 100 + 1)).ToArray();
            var blocks = new List<byte[]>();

            upload.StartUpload(image);
            // Traced: the first request carries no data and is answered with 0, the host then
            // sends bytes 0–239 and is answered with 240, then bytes 240–299, answered with 300,
            // which ends the upload.
            foreach (var offset in new[] { 0, 240, 300 })
            {
                var (socket, request) = Pump(controller).Single();
                if (request[0] == 1)
                {
                    blocks.Add(request);
                }
                // The offset goes back as a little-endian 32-bit value, so 300 is sent as 2C 01 00
                // 00.
                socket.Send(new[] { (byte)offset, (byte)(offset >> 8), (byte)0, (byte)0 });
                Pump(host).ForEach(r => upload.Received(r.data));
            }

            Assert.Equal(UploadResult.Success, upload.State);
            // A block request is the type byte 1 followed by data: 241 is 1 + 240 bytes and 61 is
            // 1 + the remaining 60.
            Assert.Equal(new[] { 241, 61 }, blocks.Select(b => b.Length));
            // With the type bytes stripped, the joined blocks must equal the image, so each block
            // starts exactly at the offset the controller reported.
            Assert.Equal(image, blocks.SelectMany(b => b.Skip(1)));
        }

        [Fact]
        public void HexImageKeepsThreeOfFourBytesAndRejectsBadChecksums()
        {
            // GetTempFileName creates an empty file, and finally deletes it even when an assert
            // fails.
            var file = Path.GetTempFileName();
            try
            {
                // One data record with 8 bytes at address 0, then the end-of-file record; E3 is
                // the valid checksum, since the bytes sum to 0x1D and 0x100 − 0x1D = 0xE3.
                File.WriteAllLines(file, new[] { ":080000000102030004050600E3", ":00000001FF" });
                // With the last argument 4 every fourth byte (the zeros at positions 3 and 7) is
                // dropped, so 8 data bytes give 6.
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, HexRecord.CreateImageFromHex(file, 0, 4));

                File.WriteAllLines(file, new[] { ":080000000102030004050600E4" });
                // Only the checksum changes to E4, and the whole parse returns null rather than a
                // partial image.
                Assert.Null(HexRecord.CreateImageFromHex(file, 0, 4));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void HexFileWithoutExtendedAddressStartsAtZeroAfterAFileWithOne()
        {
            var file = Path.GetTempFileName();
            try
            {
                // Base 0x10000: the data lies beyond the programmable range.
                File.WriteAllLines(file, new[] { ":020000040001F9", ":080000000102030004050600E3" });
                // The type 04 record sets the upper address word to 0x0001, so the data sits at
                // 0x10000; the image still has 6 bytes, all zero.
                Assert.Equal(new byte[6], HexRecord.CreateImageFromHex(file, 0, 4));

                // A file without a type 04 record must start again at base zero, so the base from
                // the previous parse must not carry over between calls.
                File.WriteAllLines(file, new[] { ":080000000102030004050600E3" });
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, HexRecord.CreateImageFromHex(file, 0, 4));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
