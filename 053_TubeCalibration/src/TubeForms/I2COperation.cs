/*
 * Declares the callback shape for one I2C transfer and the enums that choose the transfer kind and
 * the register-address width. The 16-bit data value is passed by ref, so it can go in and come
 * back out.
 */
using System;
using JalbeNix.Controller.V3;

namespace TubeForms
{
    public delegate int I2COperation(
        I2COperationType operationType,
        AddressNames v3Address,
        RegisterAdressType registerAdressType,
        bool writeDontWait,
        byte slaveDeviceAdress,
        int slaveRegisterAdress,
        bool disableRewrite,
        ref UInt16 readWriteData
        );

    public enum I2COperationType : int
    {
        i2cRead,
        i2cWrite,
        i2cRegisterRead
    }

    public enum RegisterAdressType : int
    {
        ratNone,
        rat8Bit,
        rat16Bit
    }
}
