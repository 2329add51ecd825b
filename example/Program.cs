/*
 * Opens the first device with VID 0x4D8 and PID 0xDD, then sets the bus speed, writes one SMBus
 * byte to address 0x50, sets a runtime DAC value and closes, printing each call's result code.
 */
namespace example
{
    using System;
    using mcp2221_dll_m;

    public static class Program
    {
        public static int Main()
        {
            IntPtr handle = MCP2221.M_Mcp2221_OpenByIndex(0x4D8, 0xDD, 0);
            // The open returns a handle rather than a code, so its status is read back from the
            // last error.
            Console.WriteLine("OpenByIndex: " + MCP2221.M_Mcp2221_GetLastError());
            if (handle == new IntPtr(-1))
            {
                return 1;
            }
            Console.WriteLine("SetSpeed: " + MCP2221.M_Mcp2221_SetSpeed(handle, 100000));
            Console.WriteLine("SmbusWriteByte: " + MCP2221.M_Mcp2221_SmbusWriteByte(handle, 0x50, 1, 0, 0x00, 0x2A));
            Console.WriteLine("SetDacValue: " + MCP2221.M_Mcp2221_SetDacValue(handle, MCP2221.M_RUNTIME_SETTINGS, 16));
            Console.WriteLine("Close: " + MCP2221.M_Mcp2221_Close(handle));
            return 0;
        }
    }
}
