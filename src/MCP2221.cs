/*
 * Exposes a static, handle-based managed API in which each method forwards to the matching static
 * function on Module1 and returns that result unchanged. The open methods return an IntPtr. Every
 * other per-device method turns that IntPtr back into a raw void* before forwarding it. String
 * arguments are copied into unmanaged memory for exactly one native call and freed right after it
 * returns. Public numeric fields name the status codes and byte option values that callers pass
 * into and get back from these calls.
 */
namespace mcp2221_dll_m
{
    using System;
    using System.Runtime.InteropServices;

    public class MCP2221
    {
        /// <summary>
        /// Status codes: zero means success and every failure code is negative. They fall into
        /// bands: -1 to -14 general, -101 to -107 connection, -301 to -303 raw transfer, and -401
        /// to -414 I2C/SMBus. These are static fields, not const, so they cannot serve as switch
        /// case labels and must be compared with ==.
        /// </summary>
        public static int M_E_NO_ERR = 0;
        public static int M_E_ERR_UNKOWN_ERROR = -1;
        public static int M_E_ERR_CMD_FAILED = -2;
        public static int M_E_ERR_INVALID_HANDLE = -3;
        public static int M_E_ERR_INVALID_PARAMETER = -4;
        public static int M_E_ERR_INVALID_PASS = -5;
        public static int M_E_ERR_PASSWORD_LIMIT_REACHED = -6;
        public static int M_E_ERR_NO_SUCH_INDEX = -101;
        public static int M_E_ERR_DEVICE_NOT_FOUND = -103;
        public static int M_E_ERR_INTERNAL_BUFFER_TOO_SMALL = -104;
        public static int M_E_ERR_OPEN_DEVICE_ERROR = -105;
        public static int M_E_ERR_CONNECTION_ALREADY_OPENED = -106;
        public static int M_E_ERR_CLOSE_FAILED = -107;
        public static int M_E_ERR_INVALID_SPEED = -401;
        public static int M_E_ERR_SPEED_NOT_SET = -402;
        public static int M_E_ERR_INVALID_BYTE_NUMBER = -403;
        public static int M_E_ERR_INVALID_ADDRESS = -404;
        public static int M_E_ERR_I2C_BUSY = -405;
        public static int M_E_ERR_I2C_READ_ERROR = -406;
        public static int M_E_ERR_ADDRESS_NACK = -407;
        public static int M_E_ERR_I2C_TIMEOUT = -408;
        public static int M_E_ERR_TOO_MANY_RX_BYTES = -409;
        public static int M_E_ERR_COPY_RX_DATA_FAILED = -410;
        public static int M_E_ERR_COPY_TX_DATA_FAILED = -412;
        /// <summary>
        /// -411 is listed after -412, so compare codes through the named fields rather than by
        /// their position in this list.
        /// </summary>
        public static int M_E_ERR_NO_EFFECT = -411;
        public static int M_E_ERR_INVALID_PEC = -413;
        public static int M_E_ERR_BLOCK_SIZE_MISMATCH = -414;
        public static int M_E_ERR_NULL = -10;
        public static int M_E_ERR_DESTINATION_TOO_SMALL = -11;
        public static int M_E_ERR_RAW_TX_TOO_LARGE = -301;
        public static int M_E_ERR_RAW_TX_COPYFAILED = -302;
        public static int M_E_ERR_RAW_RX_COPYFAILED = -303;
        public static int M_E_ERR_INPUT_TOO_LARGE = -12;
        public static int M_E_ERR_FLASH_WRITE_FAILED = -13;
        public static int M_E_ERR_FLASH_WRITE_PROTECTED = -7;
        public static int M_E_ERR_MALLOC = -14;
        /// <summary>
        /// From here on several byte options share a number: four GP function names use 1, and both
        /// M_NO_CHANGE and M_MCP2221_PASS_CHANGE use 0xff. A raw value therefore cannot be mapped
        /// back to a single name.
        /// </summary>
        public static byte M_FLASH_SETTINGS = 0;
        public static byte M_RUNTIME_SETTINGS = 1;
        public static byte M_NO_CHANGE = 0xff;
        /// <summary>
        /// GP function values overlap by meaning: 1 is SSPND, CLOCK_OUT, USBCFG or LED_I2C; 2 is
        /// LED_UART_RX or ADC; 3 is LED_UART_TX or DAC.
        /// </summary>
        public static byte M_MCP2221_GPFUNC_IO = 0;
        public static byte M_MCP2221_GP_SSPND = 1;
        public static byte M_MCP2221_GP_CLOCK_OUT = 1;
        public static byte M_MCP2221_GP_USBCFG = 1;
        public static byte M_MCP2221_GP_LED_I2C = 1;
        public static byte M_MCP2221_GP_LED_UART_RX = 2;
        public static byte M_MCP2221_GP_ADC = 2;
        public static byte M_MCP2221_GP_LED_UART_TX = 3;
        public static byte M_MCP2221_GP_DAC = 3;
        public static byte M_MCP2221_GP_IOC = 4;
        /// <summary>
        /// Direction is 1 for input and 0 for output. Pin value is 1 for high and 0 for low. The
        /// two pairs must not be swapped for each other.
        /// </summary>
        public static byte M_MCP2221_GPDIR_INPUT = 1;
        public static byte M_MCP2221_GPDIR_OUTPUT = 0;
        public static byte M_MCP2221_GPVAL_HIGH = 1;
        public static byte M_MCP2221_GPVAL_LOW = 0;
        /// <summary>
        /// BOTH_EDGES (3) equals POSITIVE_EDGE | NEGATIVE_EDGE (1 | 2).
        /// </summary>
        public static byte M_INTERRUPT_NONE = 0;
        public static byte M_INTERRUPT_POSITIVE_EDGE = 1;
        public static byte M_INTERRUPT_NEGATIVE_EDGE = 2;
        public static byte M_INTERRUPT_BOTH_EDGES = 3;
        public static byte M_VREF_VDD = 0;
        public static byte M_VREF_1024V = 1;
        public static byte M_VREF_2048V = 2;
        public static byte M_VREF_4096V = 3;
        /// <summary>
        /// Each USB attribute is a distinct single bit (0x80, 0x40, 0x20), so OR-ing them keeps
        /// every bit readable. For example, 0x80 | 0x20 = 0xA0.
        /// </summary>
        public static byte M_MCP2221_USB_BUS = 0x80;
        public static byte M_MCP2221_USB_SELF = 0x40;
        public static byte M_MCP2221_USB_REMOTE = 0x20;
        public static byte M_MCP2221_PASS_ENABLE = 1;
        public static byte M_MCP2221_PASS_DISABLE = 0;
        public static byte M_MCP2221_PASS_CHANGE = 0xff;

        /// <summary>
        /// Private and empty so the class cannot be instantiated; every member is static.
        /// </summary>
        private MCP2221()
        {
        }

        /// <summary>
        /// The native pointer from Module1 is cast straight to IntPtr with no check in this
        /// wrapper, so the caller must inspect it before passing it on.
        /// </summary>
        unsafe public static IntPtr M_Mcp2221_OpenByIndex(uint vid, uint pid, uint index)
        {
            return (IntPtr) Module1.Mcp2221_OpenByIndex(vid, pid, index);
        }

        unsafe public static IntPtr M_Mcp2221_OpenBySN(uint vid, uint pid, string serialNo)
        {
            char* t;
            // StringToHGlobalAuto allocates unmanaged memory and copies the string in the
            // platform's default character width. A null serialNo yields a null pointer, and
            // freeing that pointer later does nothing.
            t = (char*) Marshal.StringToHGlobalAuto(serialNo).ToPointer();
            void* voidPtr = Module1.Mcp2221_OpenBySN(vid, pid, t);
            // Freed only after the native call returns, so the buffer is valid for the whole call
            // but not afterwards. Nothing may keep using this pointer once OpenBySN has returned.
            Marshal.FreeHGlobal(new IntPtr((void*) t));
            return (IntPtr) voidPtr;
        }

        unsafe public static int M_Mcp2221_Close(IntPtr handle)
        {
            // The IntPtr from an open method is turned back into the raw pointer that Module1
            // expects. The same conversion starts every per-device method below.
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_Close(handle2);
        }

        unsafe public static int M_Mcp2221_Reset(IntPtr handle)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_Reset(handle2);
        }

        /// <summary>
        /// Takes no handle and forwards a single call with no arguments.
        /// </summary>
        public static int M_Mcp2221_CloseAll()
        {
            return Module1.Mcp2221_CloseAll();
        }

        /// <summary>
        /// Follows the same allocate, call, free order as M_Mcp2221_OpenBySN. The status is held in
        /// num so the buffer can be freed before the status is returned.
        /// </summary>
        unsafe public static int M_Mcp2221_SetManufacturerDescriptor(IntPtr handle, string manufacturerString)
        {
            char* t;
            void* handle2 = handle.ToPointer();
            t = (char*) Marshal.StringToHGlobalAuto(manufacturerString).ToPointer();
            int num = Module1.Mcp2221_SetManufacturerDescriptor(handle2, t);
            Marshal.FreeHGlobal(new IntPtr((void*) t));
            return num;
        }

        /// <summary>
        /// Same string handling as the manufacturer descriptor: Auto encoding, and the buffer is
        /// freed after the call.
        /// </summary>
        unsafe public static int M_Mcp2221_SetProductDescriptor(IntPtr handle, string productString)
        {
            char* t;
            void* handle2 = handle.ToPointer();
            t = (char*) Marshal.StringToHGlobalAuto(productString).ToPointer();
            int num = Module1.Mcp2221_SetProductDescriptor(handle2, t);
            Marshal.FreeHGlobal(new IntPtr((void*) t));
            return num;
        }

        /// <summary>
        /// Same string handling again; the returned status is Module1's, unchanged.
        /// </summary>
        unsafe public static int M_Mcp2221_SetSerialNumberDescriptor(IntPtr handle, string serialNumber)
        {
            char* t;
            void* handle2 = handle.ToPointer();
            t = (char*) Marshal.StringToHGlobalAuto(serialNumber).ToPointer();
            int num = Module1.Mcp2221_SetSerialNumberDescriptor(handle2, t);
            Marshal.FreeHGlobal(new IntPtr((void*) t));
            return num;
        }

        /// <summary>
        /// vid and pid are passed as uint with no range check in this wrapper.
        /// </summary>
        unsafe public static int M_Mcp2221_SetVidPid(IntPtr handle, uint vid, uint pid)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetVidPid(handle2, vid, pid);
        }

        /// <summary>
        /// Both arguments are forwarded without validation. The byte type of powerAttributes
        /// matches the M_MCP2221_USB_* bit fields above, so combined bits can be passed in one
        /// value.
        /// </summary>
        unsafe public static int M_Mcp2221_SetUsbPowerAttributes(IntPtr handle, byte powerAttributes, uint currentReq)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetUsbPowerAttributes(handle2, powerAttributes, currentReq);
        }

        unsafe public static int M_Mcp2221_SetSerialNumberEnumerationEnable(IntPtr handle, byte snEnumEnabled)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetSerialNumberEnumerationEnable(handle2, snEnumEnabled);
        }

        /// <summary>
        /// speed is forwarded without a range check in this wrapper.
        /// </summary>
        unsafe public static int M_Mcp2221_SetSpeed(IntPtr handle, uint speed)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetSpeed(handle2, speed);
        }

        unsafe public static int M_Mcp2221_I2cCancelCurrentTransfer(IntPtr handle)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_I2cCancelCurrentTransfer(handle2);
        }

        /// <summary>
        /// timeout and maxRetries are bytes, so each is limited to 0-255 before it reaches Module1.
        /// </summary>
        unsafe public static int M_Mcp2221_SetAdvancedCommParams(IntPtr handle, byte timeout, byte maxRetries)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetAdvancedCommParams(handle2, timeout, maxRetries);
        }

        /// <summary>
        /// All six arguments are forwarded in order. use7bitAddress and usePec are bytes rather
        /// than bools, so the caller supplies the numeric flag value directly.
        /// </summary>
        unsafe public static int M_Mcp2221_SmbusWriteByte(IntPtr handle, byte slaveAddress, byte use7bitAddress, byte usePec, byte command, byte data)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SmbusWriteByte(handle2, slaveAddress, use7bitAddress, usePec, command, data);
        }

        unsafe public static int M_Mcp2221_SmbusSendByte(IntPtr handle, byte slaveAddress, byte use7bitAddress, byte usePec, byte data)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SmbusSendByte(handle2, slaveAddress, use7bitAddress, usePec, data);
        }

        /// <summary>
        /// Five initial values are forwarded in the listed order. Swapping two same-typed byte
        /// arguments would compile but configure the wrong pin.
        /// </summary>
        unsafe public static int M_Mcp2221_SetInitialPinValues(IntPtr handle, byte ledUrxInitVal, byte ledUtxInitVal, byte ledI2cInitVal, byte sspndInitVal, byte usbCfgInitVal)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetInitialPinValues(handle2, ledUrxInitVal, ledUtxInitVal, ledI2cInitVal, sspndInitVal, usbCfgInitVal);
        }

        /// <summary>
        /// interruptPinMode has the byte type of the M_INTERRUPT_* values. whichToSet and
        /// interruptPinMode are both unchecked here.
        /// </summary>
        unsafe public static int M_Mcp2221_SetInterruptEdgeSetting(IntPtr handle, byte whichToSet, byte interruptPinMode)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetInterruptEdgeSetting(handle2, whichToSet, interruptPinMode);
        }

        unsafe public static int M_Mcp2221_ClearInterruptPinFlag(IntPtr handle)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_ClearInterruptPinFlag(handle2);
        }

        /// <summary>
        /// whichToSet, dutyCycle and clockDivider are forwarded as raw bytes with no wrapper-side
        /// validation.
        /// </summary>
        unsafe public static int M_Mcp2221_SetClockSettings(IntPtr handle, byte whichToSet, byte dutyCycle, byte clockDivider)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetClockSettings(handle2, whichToSet, dutyCycle, clockDivider);
        }

        /// <summary>
        /// dacVref has the byte type of the M_VREF_* values, 0 to 3.
        /// </summary>
        unsafe public static int M_Mcp2221_SetDacVref(IntPtr handle, byte whichToSet, byte dacVref)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetDacVref(handle2, whichToSet, dacVref);
        }

        unsafe public static int M_Mcp2221_SetAdcVref(IntPtr handle, byte whichToSet, byte adcVref)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetAdcVref(handle2, whichToSet, adcVref);
        }

        /// <summary>
        /// dacValue is a byte, so any value from 0 to 255 reaches Module1 unchanged.
        /// </summary>
        unsafe public static int M_Mcp2221_SetDacValue(IntPtr handle, byte whichToSet, byte dacValue)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetDacValue(handle2, whichToSet, dacValue);
        }

        unsafe public static int M_Mcp2221_SetSecuritySetting(IntPtr handle, byte securitySetting, string currentPassword, string newPassword)
        {
            void* handle2 = handle.ToPointer();
            // Passwords are copied with StringToHGlobalAnsi, one byte per character, unlike the
            // descriptor strings, which use the Auto variant. This matches the sbyte* parameters.
            sbyte* currentAnsi = (sbyte*) Marshal.StringToHGlobalAnsi(currentPassword).ToPointer();
            sbyte* newAnsi = (sbyte*) Marshal.StringToHGlobalAnsi(newPassword).ToPointer();
            int num = Module1.Mcp2221_SetSecuritySetting(handle2, securitySetting, currentAnsi, newAnsi);
            // Both buffers are freed only after Module1 returns, since both pointers must stay
            // valid for the whole call.
            Marshal.FreeHGlobal(new IntPtr(currentAnsi));
            Marshal.FreeHGlobal(new IntPtr(newAnsi));
            return num;
        }

        unsafe public static int M_Mcp2221_SendPassword(IntPtr handle, string password)
        {
            void* handle2 = handle.ToPointer();
            // Same ANSI copy as the security setting call; the buffer is freed once the status has
            // been captured in num.
            sbyte* passwordAnsi = (sbyte*) Marshal.StringToHGlobalAnsi(password).ToPointer();
            int num = Module1.Mcp2221_SendPassword(handle2, passwordAnsi);
            Marshal.FreeHGlobal(new IntPtr(passwordAnsi));
            return num;
        }

        unsafe public static int M_Mcp2221_SetPermanentLock(IntPtr handle)
        {
            void* handle2 = handle.ToPointer();
            return Module1.Mcp2221_SetPermanentLock(handle2);
        }

        /// <summary>
        /// Takes no handle and returns Module1's value unchanged.
        /// </summary>
        public static int M_Mcp2221_GetLastError()
        {
            return Module1.Mcp2221_GetLastError();
        }
    }
}
