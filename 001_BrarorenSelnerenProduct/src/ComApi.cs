/*
 * Opens a physical link to the first attached device of the class named by T, which must be
 * exactly FT232R or CP2110. It builds the link with fixed settings, returns it as an IPhysicalLink
 * and passes the chosen device's serial out through sSerial. An empty device list or any other T
 * throws, and DeviceManager relies on that exception to learn that no device of that kind is
 * present.
 */
using LibSolviZo.Interfaces;
using System;

namespace Braroren.Selneren.Product
{
    public static class ComApi
    {
        #region Public methods
        /// <summary>
        /// InitCom
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sSerial"></param>
        /// <returns></returns>
        public static IPhysicalLink InitCom<T>(out String sSerial)
        {
            // The catch rethrows every exception, so callers receive the same failures as without
            // it; sSerial is assigned on every path that returns normally.
            try
            {
                // If it is FT232R
                if (typeof(T) == typeof(PLFT232R.FT232R))
                {
                    // When several devices are attached, only index 0 is used, so the device
                    // chosen depends on the order GetDeviceList returns.
                    var device_List_FT232R = PLFT232R.FT232R.GetDeviceList();

                    // An empty list throws instead of returning null, so callers must catch to
                    // detect that no device is attached.
                    if (device_List_FT232R.Count == 0)
                        throw new Exception("No device is connected"); 
                    

                    // We take first detected device
                    sSerial = device_List_FT232R[0].serial;

                    // Return device FT232R
                    return new PLFT232R.FT232R((ILogger)null,
                                               sSerial,
                                               115200U,
                                               8,
                                               0,
                                               0,
                                               0.5,
                                               0.5);
                }
                else if (typeof(T) == typeof(PLCP2110.CP2110))
                {
                    // Same pattern as the FT232R branch, but with 125000U instead of 115200U and
                    // no logger argument.
                    var device_List_CP2110 = PLCP2110.CP2110.GetDeviceList();
                    if (device_List_CP2110.Count == 0)
                        throw new Exception("No device is connected");

                    // We take first detected device
                    sSerial = device_List_CP2110[0].serial;

                    // Return device CP2110
                    return new PLCP2110.CP2110
                                                (sSerial,
                                                 125000U,
                                                 8,
                                                 0,
                                                 0,
                                                 0.5,
                                                 0.5);
                }
                else
                    throw new Exception("Type is not supported");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
