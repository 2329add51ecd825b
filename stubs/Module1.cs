// Stand-in for Module1, the MCP2221's native driver, and for the USB bus behind it: two MCP2221
// devices at factory settings, kept in memory, each with one I2C slave that acknowledges at 7-bit
// address 0x50. It holds only the members that src/MCP2221.cs calls.
namespace mcp2221_dll_m
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using static MCP2221;

    unsafe public static class Module1
    {
        private class Device
        {
            public uint Vid = 0x4D8;
            public uint Pid = 0xDD;
            public string Serial;
            public bool SnEnum = true;
            public string Manufacturer;
            public string Product;
            public byte PowerAttributes;
            public uint CurrentReq;
            public byte[] Pins = new byte[5];
            /// <summary>
            /// The settings chosen by whichToSet: interrupt edge, clock duty cycle, clock divider,
            /// DAC reference, ADC reference and DAC value, in that order.
            /// </summary>
            public byte[] Flash = new byte[6];
            public byte[] Runtime;
            public string Password;
            public bool Locked;
            public uint BusVid;
            public uint BusPid;
            public string BusSerial;
            public uint Speed;
            public bool Busy;
            public byte Timeout;
            public byte Retries;
            public string Sent;
            public int WrongTries;

            public Device(string serial)
            {
                Serial = serial;
                Restart();
            }

            public void Restart()
            {
                BusVid = Vid;
                BusPid = Pid;
                BusSerial = SnEnum ? Serial : null;
                Runtime = (byte[]) Flash.Clone();
                Speed = 0;
                Busy = false;
                Sent = null;
                WrongTries = 0;
            }
        }

        private static Device[] bus = { new Device("0000000001"), new Device("0000000002") };
        private static Dictionary<IntPtr, Device> open = new Dictionary<IntPtr, Device>();
        private static long lastHandle;
        private static int lastError;

        private static void* Open(Device device)
        {
            if (lastError != M_E_NO_ERR)
            {
                return (void*) (-1);
            }
            open.Add(new IntPtr(++lastHandle), device);
            return (void*) lastHandle;
        }

        public static void* Mcp2221_OpenByIndex(uint vid, uint pid, uint index)
        {
            Device[] found = Array.FindAll(bus, d => d.BusVid == vid && d.BusPid == pid);
            Device device = index < found.Length ? found[index] : null;
            lastError = found.Length == 0 ? M_E_ERR_DEVICE_NOT_FOUND
                : device == null ? M_E_ERR_NO_SUCH_INDEX
                : open.ContainsValue(device) ? M_E_ERR_CONNECTION_ALREADY_OPENED : M_E_NO_ERR;
            return Open(device);
        }

        public static void* Mcp2221_OpenBySN(uint vid, uint pid, char* serialNo)
        {
            string serial = Marshal.PtrToStringAuto((IntPtr) serialNo);
            Device device = Array.Find(bus, d => d.BusVid == vid && d.BusPid == pid && d.BusSerial == serial);
            lastError = serial == null ? M_E_ERR_NULL
                : device == null || open.ContainsValue(device) ? M_E_ERR_DEVICE_NOT_FOUND : M_E_NO_ERR;
            return Open(device);
        }

        public static int Mcp2221_GetLastError()
        {
            return lastError;
        }

        public static int Mcp2221_Close(void* handle)
        {
            return open.Remove((IntPtr) handle) ? M_E_NO_ERR : M_E_ERR_INVALID_HANDLE;
        }

        public static int Mcp2221_CloseAll()
        {
            open.Clear();
            return M_E_NO_ERR;
        }

        public static int Mcp2221_Reset(void* handle)
        {
            if (!open.Remove((IntPtr) handle, out Device device))
            {
                return M_E_ERR_INVALID_HANDLE;
            }
            device.Restart();
            return M_E_NO_ERR;
        }

        private static int Run(void* handle, Func<Device, int> job)
        {
            return open.TryGetValue((IntPtr) handle, out Device device) ? job(device) : M_E_ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Checks the handle, then returns check when it is a failure, then for a flash write the
        /// protection, with password (or else the one last sent) standing for the device's.
        /// </summary>
        private static int Write(void* handle, int check, bool toFlash, Action<Device> write, string password = null)
        {
            return Run(handle, d =>
            {
                int num = check != M_E_NO_ERR ? check : toFlash ? Protection(d, password ?? d.Sent) : M_E_NO_ERR;
                if (num == M_E_NO_ERR)
                {
                    write(d);
                }
                return num;
            });
        }

        private static int Protection(Device device, string password)
        {
            if (device.Locked)
            {
                return M_E_ERR_FLASH_WRITE_PROTECTED;
            }
            if (device.Password == null)
            {
                return M_E_NO_ERR;
            }
            if (device.WrongTries >= 3)
            {
                return M_E_ERR_PASSWORD_LIMIT_REACHED;
            }
            if (password == device.Password)
            {
                return M_E_NO_ERR;
            }
            device.WrongTries++;
            return M_E_ERR_FLASH_WRITE_PROTECTED;
        }

        private static int Descriptor(void* handle, char* text, Action<Device, string> keep)
        {
            string value = Marshal.PtrToStringAuto((IntPtr) text);
            int check = value == null ? M_E_ERR_NULL : value.Length > 30 ? M_E_ERR_INPUT_TOO_LARGE : M_E_NO_ERR;
            return Write(handle, check, true, d => keep(d, value));
        }

        public static int Mcp2221_SetManufacturerDescriptor(void* handle, char* manufacturerString)
        {
            return Descriptor(handle, manufacturerString, (d, value) => d.Manufacturer = value);
        }

        public static int Mcp2221_SetProductDescriptor(void* handle, char* productString)
        {
            return Descriptor(handle, productString, (d, value) => d.Product = value);
        }

        public static int Mcp2221_SetSerialNumberDescriptor(void* handle, char* serialNumber)
        {
            return Descriptor(handle, serialNumber, (d, value) => d.Serial = value);
        }

        private static int Valid(bool valid)
        {
            return valid ? M_E_NO_ERR : M_E_ERR_INVALID_PARAMETER;
        }

        public static int Mcp2221_SetVidPid(void* handle, uint vid, uint pid)
        {
            return Write(handle, Valid(vid <= 0xFFFF && pid <= 0xFFFF), true, d =>
            {
                d.Vid = vid;
                d.Pid = pid;
            });
        }

        public static int Mcp2221_SetUsbPowerAttributes(void* handle, byte powerAttributes, uint currentReq)
        {
            return Write(handle, Valid(currentReq <= 500), true, d =>
            {
                d.PowerAttributes = (byte) (powerAttributes & (M_MCP2221_USB_SELF | M_MCP2221_USB_REMOTE) | M_MCP2221_USB_BUS);
                d.CurrentReq = currentReq & ~1u;
            });
        }

        public static int Mcp2221_SetSerialNumberEnumerationEnable(void* handle, byte snEnumEnabled)
        {
            return Write(handle, M_E_NO_ERR, true, d => d.SnEnum = snEnumEnabled != 0);
        }

        public static int Mcp2221_SetInitialPinValues(void* handle, byte ledUrxInitVal, byte ledUtxInitVal, byte ledI2cInitVal, byte sspndInitVal, byte usbCfgInitVal)
        {
            byte[] values = { ledUrxInitVal, ledUtxInitVal, ledI2cInitVal, sspndInitVal, usbCfgInitVal };
            return Write(handle, Valid(Array.TrueForAll(values, v => v <= M_MCP2221_GPVAL_HIGH || v == M_NO_CHANGE)), true, d =>
            {
                for (int i = 0; i < values.Length; i++)
                {
                    d.Pins[i] = values[i] == M_NO_CHANGE ? d.Pins[i] : values[i];
                }
            });
        }

        /// <summary>
        /// Keeps values from index first of the flash settings for M_FLASH_SETTINGS, and of the
        /// runtime settings, which are never protected, for any other whichToSet.
        /// </summary>
        private static int Setting(void* handle, byte whichToSet, bool valid, int first, params byte[] values)
        {
            bool toFlash = whichToSet == M_FLASH_SETTINGS;
            return Write(handle, Valid(valid), toFlash, d => values.CopyTo(toFlash ? d.Flash : d.Runtime, first));
        }

        public static int Mcp2221_SetInterruptEdgeSetting(void* handle, byte whichToSet, byte interruptPinMode)
        {
            return Setting(handle, whichToSet, interruptPinMode <= M_INTERRUPT_BOTH_EDGES, 0, interruptPinMode);
        }

        public static int Mcp2221_SetClockSettings(void* handle, byte whichToSet, byte dutyCycle, byte clockDivider)
        {
            return Setting(handle, whichToSet, dutyCycle <= 3 && clockDivider >= 1 && clockDivider <= 7, 1, dutyCycle, clockDivider);
        }

        public static int Mcp2221_SetDacVref(void* handle, byte whichToSet, byte dacVref)
        {
            return Setting(handle, whichToSet, dacVref <= M_VREF_4096V, 3, dacVref);
        }

        public static int Mcp2221_SetAdcVref(void* handle, byte whichToSet, byte adcVref)
        {
            return Setting(handle, whichToSet, adcVref <= M_VREF_4096V, 4, adcVref);
        }

        public static int Mcp2221_SetDacValue(void* handle, byte whichToSet, byte dacValue)
        {
            return Setting(handle, whichToSet, dacValue <= 31, 5, dacValue);
        }

        /// <summary>
        /// No edge ever reaches the stand-in's pins, so the flag it clears is always clear.
        /// </summary>
        public static int Mcp2221_ClearInterruptPinFlag(void* handle)
        {
            return Run(handle, d => M_E_NO_ERR);
        }

        public static int Mcp2221_SetSpeed(void* handle, uint speed)
        {
            return Run(handle, d =>
            {
                if (speed < 46875 || speed > 500000)
                {
                    return M_E_ERR_INVALID_SPEED;
                }
                if (d.Busy)
                {
                    return M_E_ERR_SPEED_NOT_SET;
                }
                d.Speed = speed;
                return M_E_NO_ERR;
            });
        }

        public static int Mcp2221_SetAdvancedCommParams(void* handle, byte timeout, byte maxRetries)
        {
            return Write(handle, M_E_NO_ERR, false, d =>
            {
                d.Timeout = timeout;
                d.Retries = maxRetries;
            });
        }

        public static int Mcp2221_I2cCancelCurrentTransfer(void* handle)
        {
            return Run(handle, d =>
            {
                int num = d.Busy ? M_E_NO_ERR : M_E_ERR_NO_EFFECT;
                d.Busy = false;
                return num;
            });
        }

        /// <summary>
        /// Addresses the slave; an 8-bit address carries the R/W bit below the 7-bit one. Only
        /// 0x50 acknowledges; a missing acknowledge leaves the I2C engine busy.
        /// </summary>
        private static int Smbus(void* handle, byte slaveAddress, byte use7bitAddress)
        {
            return Run(handle, d =>
            {
                if (d.Busy)
                {
                    return M_E_ERR_I2C_BUSY;
                }
                if (use7bitAddress > 0 && slaveAddress > 0x7F)
                {
                    return M_E_ERR_INVALID_ADDRESS;
                }
                d.Speed = d.Speed == 0 ? 100000 : d.Speed;
                d.Busy = (use7bitAddress > 0 ? slaveAddress : slaveAddress >> 1) != 0x50;
                return d.Busy ? M_E_ERR_ADDRESS_NACK : M_E_NO_ERR;
            });
        }

        /// <summary>
        /// usePec, command and data are ignored here, so the result depends only on the address;
        /// the real MCP2221 sends the command and data bytes to the slave, plus a PEC byte when
        /// asked.
        /// </summary>
        public static int Mcp2221_SmbusWriteByte(void* handle, byte slaveAddress, byte use7bitAddress, byte usePec, byte command, byte data)
        {
            return Smbus(handle, slaveAddress, use7bitAddress);
        }

        /// <summary>
        /// data and usePec are likewise dropped here, while the real call puts the data byte on the
        /// bus.
        /// </summary>
        public static int Mcp2221_SmbusSendByte(void* handle, byte slaveAddress, byte use7bitAddress, byte usePec, byte data)
        {
            return Smbus(handle, slaveAddress, use7bitAddress);
        }

        public static int Mcp2221_SendPassword(void* handle, sbyte* password)
        {
            string value = Marshal.PtrToStringAnsi((IntPtr) password);
            int check = value == null ? M_E_ERR_NULL : value.Length != 8 ? M_E_ERR_INVALID_PASS : M_E_NO_ERR;
            return Write(handle, check, false, d => d.Sent = value);
        }

        public static int Mcp2221_SetSecuritySetting(void* handle, byte securitySetting, sbyte* currentPassword, sbyte* newPassword)
        {
            string current = Marshal.PtrToStringAnsi((IntPtr) currentPassword);
            string value = Marshal.PtrToStringAnsi((IntPtr) newPassword);
            bool disable = securitySetting == M_MCP2221_PASS_DISABLE;
            int check = !disable && securitySetting != M_MCP2221_PASS_ENABLE && securitySetting != M_MCP2221_PASS_CHANGE ? M_E_ERR_INVALID_PARAMETER
                : current == null || value == null ? M_E_ERR_NULL
                : !disable && value.Length != 8 ? M_E_ERR_INVALID_PASS : M_E_NO_ERR;
            return Write(handle, check, true, d => d.Password = disable ? null : value, current);
        }

        public static int Mcp2221_SetPermanentLock(void* handle)
        {
            return Write(handle, M_E_NO_ERR, true, d => d.Locked = true);
        }
    }
}
