/*
 * Sends and receives I2C traffic through the camera driver's I2C interface control, addressed to
 * one fixed device address. Writes are handed to a DelayedWriter, which invokes DirectWrite.
 * DirectWrite and both Read overloads set the shared interface properties and call the driver
 * inside m_Lock, which is also exposed as SyncObject so callers can hold it across several
 * operations. Failed writes are retried, counted in the factory data and reported to the camera,
 * and one specific final failure ends in an exception.
 */
using System;
using System.Linq;
using System.Threading;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using NLog;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace JalbeNix.MV.BlueFox;

public class I2C : II2C, II2CWriter
{
    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Looked up from the service registry on each access; the constructor uses it for the bus
    /// speed.
    /// </summary>
    private static IHardwareSettings HardwareSettings => ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

    private object m_Lock = new object();
    private readonly DelayedWriter m_DelayedWriter;
    private readonly byte m_I2cDeviceAddress;
    /// <summary>
    /// May be null; DirectWrite then skips counting I2C errors.
    /// </summary>
    IFactoryService m_FactoryService = ServiceExtensions.Services[ServiceType.Factory] as IFactoryService;

    public object SyncObject => m_Lock;

    public mvI2cInterfaceControl I2cControl { get; private set; }

    public IAcquisitionDevice Camera { get; private set; }

    /// <summary>
    /// You don't know as far as I can see; this implementation can send endless but based on empirical observation with i2c cameras it worked even without this separation.
    /// </summary>
    public int MaxPackageLen => 32;
    
    public I2C(IAcquisitionDevice camera, byte i2cDeviceAddress)
    {
        m_I2cDeviceAddress = i2cDeviceAddress;
        Camera = camera;
        // The device must be the BlueFox Camera type, since its Device is needed to build the
        // interface control.
        I2cControl = new mvI2cInterfaceControl((camera as Camera).Device);
        //"kHz_50" sind möglich
        string frequencyText = $"kHz_{HardwareSettings.I2CFrequencyKHz}";
        // The speed is written as an enum text built from the configured frequency, e.g. 50 gives
        // "kHz_50".
        I2cControl.mvI2cInterfaceSpeed.writeS(frequencyText);
   
        m_DelayedWriter = new DelayedWriter(DirectWrite);
    }

    public void Write(byte[] data)
    {
        m_DelayedWriter.Write(data);
    }

    /// <summary>
    /// Reset and ConfigureGPIOForI2C do nothing for this device.
    /// </summary>
    public void Reset()
    {
    }

    public void ConfigureGPIOForI2C()
    {
    }

    /// <summary>
    /// Makes up to four tries. The wait 10*i gives pauses of 0, 10 and 20 ms after the first three
    /// failures and none after the last. A driver error result or an EInvalidListID counts as a
    /// failure, and a DMR_NO_ERROR result ends the loop.
    /// </summary>
    private void DirectWrite(byte[] data)
    {
        TDMR_ERROR result = 0;
        int maxTries = 4;
        for (int i = 0; i < maxTries; i++)
        {
            try
            {
                lock (m_Lock)
                {
                    // create I2C transmission
                    I2cControl.mvI2cInterfaceDeviceAddress.write(m_I2cDeviceAddress); // object might be IDisposable
                    // All transfer properties are written again on every attempt, because both
                    // Read overloads reuse the same interface properties.
                    I2cControl.mvI2cInterfaceBytesToWrite.write(data.Length);
                    I2cControl.mvI2cInterfaceBytesToRead.write(0); // just in the write case;

                    I2cControl.mvI2cInterfaceDeviceSubAddress.write(-1); // subaddresses are not supported in this design
                    I2cControl.mvI2cInterfaceBinaryBuffer.writeBinary(data);
                    // execute I2C write
                    result = (TDMR_ERROR)I2cControl.mvI2cInterfaceWrite.call(); // object might be IDisposable
                    if (result != TDMR_ERROR.DMR_NO_ERROR)
                    {
                        if (m_FactoryService != null)
                        {
                            m_FactoryService[FactoryData.I2CErrors]++;
                        }

                        // The last failed try logs an error instead of a warning; every failed
                        // result is still passed to HandleDriverError.
                        if (i == maxTries - 1)
                        {
                            log.Error($"Error sending I2C command, giving up: {result} ({(int)result}), " +
                                      $"values ({string.Join(",", data)})");
                        }
                        else
                        {
                            log.Warn($"Error sending I2C command, try {i}: {result} ({(int)result}), " +
                                      $"values ({string.Join(",", data)})");
                            Thread.Sleep(10 * i); // sleep gets longer and longer
                        }

                        (Camera as Camera).HandleDriverError(result);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (EInvalidListID listException)
            {
                // An exception does not change result, so a try that throws keeps the result of
                // the previous try for the check after the loop.
                if (i == maxTries - 1)
                {
                    log.Error(listException, $"Error sending I2C command, giving up: {listException.errorString} ({listException.errorCode}), " +
                                           $"values ({string.Join(",", data)})");
                }
                else
                {
                    log.Warn(listException, $"Error sending I2C command, try {i}: {listException.errorString} ({listException.errorCode}), " +
                                              $"values ({string.Join(",", data)})");
                    Thread.Sleep(10 * i); // sleep gets longer and longer
                }
            }
        }

        // Only DMR_EXECUTION_FAILED as the final result is fatal: a popup is shown and the thread
        // waits 10 s if the status service exists, and then the exception is thrown. Other final
        // errors are only logged, and the method returns normally.
        if (result == TDMR_ERROR.DMR_EXECUTION_FAILED)
        {
            if (ServiceExtensions.Services[ServiceType.StatusMessage] is IStatusMessageService StatusMessageService)
            {
                StatusMessageService.PopupMessage(
                    "Camera Communication Error. Need to terminate!", null, null, null,
                    MessageButtons.Ok,
                    InteractionWindowStatus.Active, null, true);
                Thread.Sleep(1000 * 10);
            }
            throw new MVCameraException($"I2C communication failed with error '{result}'", null);
        }
    }

    /// <summary>
    /// Writes the request bytes, then reads a fixed 2 bytes as a separate call. response stays null
    /// and false is returned if either step fails or EInvalidListID is thrown.
    /// </summary>
    public bool Read(byte[] request, out byte[] response)
    {
        response = null;
        TDMR_ERROR result = 0;
        try
        {
            lock (m_Lock)
            {
                // create I2C transmission
                I2cControl.mvI2cInterfaceDeviceAddress.write(m_I2cDeviceAddress); // object might be IDisposable
                I2cControl.mvI2cInterfaceBytesToWrite.write(request.Length);
                I2cControl.mvI2cInterfaceBytesToRead.write(2);
                I2cControl.mvI2cInterfaceDeviceSubAddress.write(-1); // subaddresses are not supported in this design
                I2cControl.mvI2cInterfaceBinaryBuffer.writeBinary(request);

                // execute I2C write
                result = (TDMR_ERROR)I2cControl.mvI2cInterfaceWrite.call(); // object might be IDisposable
                if (result == TDMR_ERROR.DMR_NO_ERROR)
                {
                    // execute I2C read
                    result = (TDMR_ERROR)I2cControl.mvI2cInterfaceRead.call(); // object might be IDisposable

                    if (result == TDMR_ERROR.DMR_NO_ERROR)
                    {
                        response = I2cControl.mvI2cInterfaceBinaryBuffer.readBinary();
                        return true;
                    }

                    log.Info("Reading I2C not possible: {0} ({1})", result, (int)result);
                }
                else
                {
                    log.Info("Write before Reading I2C not possible: {0} ({1})", result, (int)result);
                }
            }
        }
        catch (EInvalidListID listException)
        {
            log.Warn(listException, "Error reading I2C: {0} ({1})", listException.errorString,
                listException.errorCode);
        }

        return false;
    }

    /// <summary>
    /// Reads len bytes, 2 by default, without a write first; BytesToWrite keeps whatever the last
    /// transfer set.
    /// </summary>
    public bool Read(out byte[] response, int len = 2)
    {
        response = null;
        TDMR_ERROR result = 0;
        try
        {
            lock (m_Lock)
            {
                // create I2C transmission
                I2cControl.mvI2cInterfaceDeviceAddress.write(m_I2cDeviceAddress); // object might be IDisposable
                I2cControl.mvI2cInterfaceBytesToRead.write(len);
                I2cControl.mvI2cInterfaceDeviceSubAddress.write(-1); // subaddresses are not supported in this design

                // execute I2C read
                result = (TDMR_ERROR)I2cControl.mvI2cInterfaceRead.call(); // object might be IDisposable

                if (result == TDMR_ERROR.DMR_NO_ERROR)
                {
                    response = I2cControl.mvI2cInterfaceBinaryBuffer.readBinary();
                    return true;
                }

                log.Info("Reading I2C not possible: {0} ({1})", result, (int)result);
            }
        }
        catch (EInvalidListID listException)
        {
            log.Warn(listException, "Error reading I2C: {0} ({1})", listException.errorString,
                listException.errorCode);
        }

        return false;
    }
}
