/*
 * I2C status flags; Browsable(false) keeps the single-bit helper members out of property grids.
 */
using System;
using System.ComponentModel;

namespace TubeContracts.Enums
{
    [Flags]
    public enum I2cStatus
    {
        [Browsable(false)]
        initial = 0,
        [Browsable(false)]
        bit0 = 1 << 0,
        [Browsable(false)]
        bit1 = 1 << 1,
        [Browsable(false)]
        bit3 = 1 << 3,
        [Browsable(false)]
        alwaysSet = 0xf0,
        I2C_OK = alwaysSet,
        /// <summary>
        /// This is 0xf0 plus bit0; the data NACK adds bit1 instead, and the timeout adds bit3.
        /// </summary>
        I2C_NACK_ON_ADDRESS = 0xf1,
        I2C_NACK_ON_DATA = 0xf2,
        I2C_TIME_OUT = 0xf8,
        NO_STATUS_AVAILABLE = 0xff
    }
}
