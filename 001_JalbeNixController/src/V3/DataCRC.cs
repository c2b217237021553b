/*
 * Bit 8 enables transfer and bits 0–7 carry a CRC; the mask is 0x1FF.
 */
namespace JalbeNix.Controller.V3
{
    public enum DataCRC
    {
		DataTransferEnabled = 1 << 8,
        DataCRC = (1 << 8) - 1,
        DataCRCMask = DataTransferEnabled | DataCRC,
    }
}
