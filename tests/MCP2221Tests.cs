/*
 * Runs xUnit tests that drive the MCP2221 API against two devices with VID 0x4D8 and PID 0xDD and
 * assert the error code of each call. Calls are usually ordered so that one call sets up the state
 * the next assertion expects. The helper Open asserts that index 0 opens. xUnit calls Dispose
 * after each test, and closing every handle there lets the next test open index 0 again.
 */
namespace mcp2221_dll_m.Tests
{
    using System;
    using Xunit;
    using static mcp2221_dll_m.MCP2221;

    /// <summary>
    /// The stand-in's two devices are shared by every test: each test closes its handles, undoes
    /// the flash changes it can, and only the permanent-lock test writes to the second device.
    /// </summary>
    public class MCP2221Tests : IDisposable
    {
        /// <summary>
        /// A failed open returns -1 as its handle, not zero.
        /// </summary>
        private static readonly IntPtr Invalid = new IntPtr(-1);

        /// <summary>
        /// Without this, a handle left open by one test would make the next test's Open fail with
        /// connection already opened.
        /// </summary>
        public void Dispose()
        {
            M_Mcp2221_CloseAll();
        }

        /// <summary>
        /// Asserting here makes a test stop at the open itself rather than fail later with an
        /// invalid handle; pid 0xDE is used where a test has moved the device to that product ID.
        /// </summary>
        private static IntPtr Open(uint pid = 0xDD)
        {
            IntPtr handle = M_Mcp2221_OpenByIndex(0x4D8, pid, 0);
            Assert.NotEqual(Invalid, handle);
            return handle;
        }

        [Fact]
        public void OpenByIndexReportsErrors()
        {
            Assert.NotEqual(IntPtr.Zero, Open());
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_GetLastError());
            // Index 0 is still held by the handle opened above, so the second open of the same
            // device must be refused.
            Assert.Equal(Invalid, M_Mcp2221_OpenByIndex(0x4D8, 0xDD, 0));
            Assert.Equal(M_E_ERR_CONNECTION_ALREADY_OPENED, M_Mcp2221_GetLastError());
            // With two matching devices the valid indexes are 0 and 1, so 2 is one past the end.
            Assert.Equal(Invalid, M_Mcp2221_OpenByIndex(0x4D8, 0xDD, 2));
            Assert.Equal(M_E_ERR_NO_SUCH_INDEX, M_Mcp2221_GetLastError());
            // No device enumerates with PID 0xDE, which gives a different code than an index out
            // of range.
            Assert.Equal(Invalid, M_Mcp2221_OpenByIndex(0x4D8, 0xDE, 0));
            Assert.Equal(M_E_ERR_DEVICE_NOT_FOUND, M_Mcp2221_GetLastError());
        }

        [Fact]
        public void OpenBySerialNumber()
        {
            Assert.NotEqual(Invalid, M_Mcp2221_OpenBySN(0x4D8, 0xDD, "0000000002"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_GetLastError());
            // A second open of an already opened device by serial number is expected to report
            // device not found, not connection already opened as with the index.
            Assert.Equal(Invalid, M_Mcp2221_OpenBySN(0x4D8, 0xDD, "0000000002"));
            Assert.Equal(M_E_ERR_DEVICE_NOT_FOUND, M_Mcp2221_GetLastError());
            Assert.Equal(Invalid, M_Mcp2221_OpenBySN(0x4D8, 0xDD, null));
            Assert.Equal(M_E_ERR_NULL, M_Mcp2221_GetLastError());
        }

        [Fact]
        public void CloseOneAndAll()
        {
            IntPtr first = Open();
            IntPtr second = M_Mcp2221_OpenByIndex(0x4D8, 0xDD, 1);
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Close(first));
            // A handle stays invalid once closed, both for a second Close and for any other call
            // on it.
            Assert.Equal(M_E_ERR_INVALID_HANDLE, M_Mcp2221_Close(first));
            Assert.Equal(M_E_ERR_INVALID_HANDLE, M_Mcp2221_SetSpeed(first, 100000));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_CloseAll());
            // CloseAll invalidates the handle to the second device too, so Reset can no longer
            // reach it; the final Open shows index 0 is free again.
            Assert.Equal(M_E_ERR_INVALID_HANDLE, M_Mcp2221_Reset(second));
            Open();
        }

        [Fact]
        public void ResetEnumeratesFlashIdentity()
        {
            IntPtr handle = Open();
            // New VID, PID and serial number go to flash and are not used on the bus until the
            // device re-enumerates.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetVidPid(handle, 0x4D8, 0xDE));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSerialNumberDescriptor(handle, "0000000009"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Close(handle));
            // Closing alone does not re-enumerate, so the device is still found under PID 0xDD.
            handle = Open();
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
            // Reset re-enumerates the device and ends the handle, so closing it afterwards fails.
            Assert.Equal(M_E_ERR_INVALID_HANDLE, M_Mcp2221_Close(handle));
            handle = M_Mcp2221_OpenBySN(0x4D8, 0xDE, "0000000009");
            Assert.NotEqual(Invalid, handle);
            // With serial enumeration turned off, the reset below makes the device unreachable by
            // its serial number while it can still be opened by index.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSerialNumberEnumerationEnable(handle, 0));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
            Assert.Equal(Invalid, M_Mcp2221_OpenBySN(0x4D8, 0xDE, "0000000009"));

            // Puts back PID 0xDD, serial number "0000000001" and serial enumeration so the other
            // tests find the device as before.
            handle = Open(0xDE);
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetVidPid(handle, 0x4D8, 0xDD));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSerialNumberDescriptor(handle, "0000000001"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSerialNumberEnumerationEnable(handle, 1));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
            Assert.NotEqual(Invalid, M_Mcp2221_OpenBySN(0x4D8, 0xDD, "0000000001"));
        }

        [Fact]
        public void WriteDescriptors()
        {
            IntPtr handle = Open();
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetManufacturerDescriptor(handle, "Maker"));
            // 30 characters is the longest descriptor accepted and 31 the first length refused.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetProductDescriptor(handle, new string('p', 30)));
            Assert.Equal(M_E_ERR_INPUT_TOO_LARGE, M_Mcp2221_SetProductDescriptor(handle, new string('p', 31)));
            Assert.Equal(M_E_ERR_NULL, M_Mcp2221_SetManufacturerDescriptor(handle, null));
            // Writes back the serial number the other tests open the device by.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSerialNumberDescriptor(handle, "0000000001"));
        }

        [Fact]
        public void SetUsbPowerAttributes()
        {
            IntPtr handle = Open();
            // 500 is the largest current request accepted; 501 is the first value refused.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetUsbPowerAttributes(handle, (byte) (M_MCP2221_USB_BUS | M_MCP2221_USB_REMOTE), 500));
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetUsbPowerAttributes(handle, M_MCP2221_USB_BUS, 501));
            // 0x10000 is the first VID above 16 bits.
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetVidPid(handle, 0x10000, 0xDD));
        }

        [Fact]
        public void SetSpeedCommParamsAndCancel()
        {
            IntPtr handle = Open();
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSpeed(handle, 400000));
            // 46874 is one below the lowest speed accepted.
            Assert.Equal(M_E_ERR_INVALID_SPEED, M_Mcp2221_SetSpeed(handle, 46874));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetAdvancedCommParams(handle, 100, 3));
            // Nothing is in progress yet, so cancelling is expected to have no effect.
            Assert.Equal(M_E_ERR_NO_EFFECT, M_Mcp2221_I2cCancelCurrentTransfer(handle));
            // No slave answers at 0x51, and the refused address leaves the I2C engine busy, which
            // the next call relies on.
            Assert.Equal(M_E_ERR_ADDRESS_NACK, M_Mcp2221_SmbusSendByte(handle, 0x51, 1, 0, 0));
            // The speed cannot change while the engine is busy; only the cancel that follows frees
            // it.
            Assert.Equal(M_E_ERR_SPEED_NOT_SET, M_Mcp2221_SetSpeed(handle, 100000));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_I2cCancelCurrentTransfer(handle));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSpeed(handle, 100000));
        }

        [Fact]
        public void SmbusWritesReachTheSlave()
        {
            IntPtr handle = Open();
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SmbusWriteByte(handle, 0x50, 1, 0, 0x10, 0x2A));
            // With 8-bit addressing, 0xA0 carries 7-bit address 0x50 shifted left by one, so the
            // slave answers.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SmbusSendByte(handle, 0xA0, 0, 1, 0x2A));
            // As a 7-bit address 0xA0 is above 0x7F and is refused before anything is sent.
            Assert.Equal(M_E_ERR_INVALID_ADDRESS, M_Mcp2221_SmbusSendByte(handle, 0xA0, 1, 0, 0x2A));
            // As an 8-bit address 0x50 means 7-bit address 0x28, which does not answer and leaves
            // the engine busy.
            Assert.Equal(M_E_ERR_ADDRESS_NACK, M_Mcp2221_SmbusWriteByte(handle, 0x50, 0, 0, 0x10, 0x2A));
            Assert.Equal(M_E_ERR_I2C_BUSY, M_Mcp2221_SmbusWriteByte(handle, 0x50, 1, 0, 0x10, 0x2A));
            // Reset clears the busy engine but ends the handle, so the last write goes through a
            // freshly opened one.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SmbusSendByte(Open(), 0x50, 1, 0, 0x2A));
        }

        [Fact]
        public void SetPinsAndInterrupt()
        {
            IntPtr handle = Open();
            // M_NO_CHANGE keeps the current value of that one pin while the other four are set.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetInitialPinValues(handle, 1, 0, M_NO_CHANGE, 1, 0));
            // The test expects 2 to be refused as an initial pin value.
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetInitialPinValues(handle, 0, 0, 2, 0, 0));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetInterruptEdgeSetting(handle, M_FLASH_SETTINGS, M_INTERRUPT_BOTH_EDGES));
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetInterruptEdgeSetting(handle, M_RUNTIME_SETTINGS, 4));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_ClearInterruptPinFlag(handle));
        }

        [Fact]
        public void SetClockDacAndAdc()
        {
            IntPtr handle = Open();
            // Each setting is checked at its largest accepted value, once for flash and once for
            // runtime settings.
            foreach (byte which in new[] { M_FLASH_SETTINGS, M_RUNTIME_SETTINGS })
            {
                Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetClockSettings(handle, which, 3, 7));
                Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetDacVref(handle, which, M_VREF_4096V));
                Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetAdcVref(handle, which, M_VREF_VDD));
                Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetDacValue(handle, which, 31));
            }
            // Each call below is one step outside an accepted range: duty cycle 4, clock divider
            // 0, reference 4 and DAC value 32.
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetClockSettings(handle, M_FLASH_SETTINGS, 4, 1));
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetClockSettings(handle, M_FLASH_SETTINGS, 0, 0));
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetDacVref(handle, M_FLASH_SETTINGS, 4));
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetAdcVref(handle, M_RUNTIME_SETTINGS, 4));
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetDacValue(handle, M_RUNTIME_SETTINGS, 32));
        }

        [Fact]
        public void PasswordProtectsFlash()
        {
            IntPtr handle = Open();
            // No password is set yet, so an empty current password is passed; a new password must
            // be 8 characters and "short" is not.
            Assert.Equal(M_E_ERR_INVALID_PASS, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_ENABLE, "", "short"));
            // 2 is not one of the security settings, so it is refused before the passwords are
            // checked.
            Assert.Equal(M_E_ERR_INVALID_PARAMETER, M_Mcp2221_SetSecuritySetting(handle, 2, "", "password"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_ENABLE, "", "password"));
            // Once protection is on, flash writes are refused until the right password has been
            // sent.
            Assert.Equal(M_E_ERR_FLASH_WRITE_PROTECTED, M_Mcp2221_SetVidPid(handle, 0x4D8, 0xDD));
            Assert.Equal(M_E_ERR_INVALID_PASS, M_Mcp2221_SendPassword(handle, "pass"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SendPassword(handle, "password"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetVidPid(handle, 0x4D8, 0xDD));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_CHANGE, "password", "changed1"));
            // After the change, the old password no longer opens the flash.
            Assert.Equal(M_E_ERR_FLASH_WRITE_PROTECTED, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_DISABLE, "password", ""));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_DISABLE, "changed1", ""));
            // Reset ends the handle, and the write through a new one shows the flash takes writes
            // again with no password sent.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetVidPid(Open(), 0x4D8, 0xDD));
        }

        [Fact]
        public void ThreeWrongPasswordsLockUntilReset()
        {
            IntPtr handle = Open();
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_ENABLE, "", "password"));
            // "wrongpwd" has the required 8 characters, so it is accepted as sent and then counted
            // wrong by each flash write.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SendPassword(handle, "wrongpwd"));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(M_E_ERR_FLASH_WRITE_PROTECTED, M_Mcp2221_SetDacValue(handle, M_FLASH_SETTINGS, 0));
            }
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SendPassword(handle, "password"));
            // After three wrong tries even the right password is refused with the limit code.
            Assert.Equal(M_E_ERR_PASSWORD_LIMIT_REACHED, M_Mcp2221_SetDacValue(handle, M_FLASH_SETTINGS, 0));
            // Runtime settings are not protected, so they still change.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetDacValue(handle, M_RUNTIME_SETTINGS, 0));
            // Reset is expected to clear the try limit, so the right password then opens the flash
            // again; the test ends by disabling protection and resetting.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
            handle = Open();
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SendPassword(handle, "password"));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetDacValue(handle, M_FLASH_SETTINGS, 0));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_DISABLE, "password", ""));
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_Reset(handle));
        }

        [Fact]
        public void PermanentLockRefusesFlashWrites()
        {
            // Uses the second device so the lock, which cannot be undone, never reaches the device
            // the other tests open by index.
            IntPtr handle = M_Mcp2221_OpenBySN(0x4D8, 0xDD, "0000000002");
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetPermanentLock(handle));
            Assert.Equal(M_E_ERR_FLASH_WRITE_PROTECTED, M_Mcp2221_SetProductDescriptor(handle, "Product"));
            // Under the permanent lock even turning the password off is refused, as are all other
            // flash writes.
            Assert.Equal(M_E_ERR_FLASH_WRITE_PROTECTED, M_Mcp2221_SetSecuritySetting(handle, M_MCP2221_PASS_DISABLE, "", ""));
            // Runtime settings are not flash writes and stay open after the lock.
            Assert.Equal(M_E_NO_ERR, M_Mcp2221_SetDacVref(handle, M_RUNTIME_SETTINGS, M_VREF_2048V));
        }
    }
}
